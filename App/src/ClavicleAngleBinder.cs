/*
 * Each batch step, computes a rotation vector and a bend factor for the left and right clavicles
 * of the session's selected character in its selected pose. It hands all four values to the shader
 * effect as named parameters. UpdateBuffers then runs the compute effect, so PrepareBatch must run
 * first for the effect to see the current pose. Evaluate does nothing.
 */
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using SharpDX;
using SharpDX.Toolkit.Graphics;

internal sealed class ClavicleAngleBinder : ShaderEffectBase
{
    public override void PrepareBatch(int step)
    {
        base.PrepareBatch(step);
        // Both sides read the session's selection at call time, and each side writes only its own
        // fields, so the two calls can run in either order.
        rightClavicleRotation = ComputeClavicleRotation(GetSession().GetSelectedCharacter().RClavicle, GetSession().GetSelectedPose(), out rightClavicleBend);
        leftClavicleRotation = ComputeClavicleRotation(GetSession().GetSelectedCharacter().LClavicle, GetSession().GetSelectedPose(), out leftClavicleBend);
        effect.Parameters["LClavicleRotation"].SetValue(leftClavicleRotation);
        effect.Parameters["RClavicleRotation"].SetValue(rightClavicleRotation);
        effect.Parameters["LClavicleBend"].SetValue(leftClavicleBend);
        effect.Parameters["RClavicleBend"].SetValue(rightClavicleBend);
    }

    private Vector3 rightClavicleRotation;

    private Vector3 leftClavicleRotation;

    private float leftClavicleBend;

    private float rightClavicleBend;

    private Vector3 ComputeClavicleRotation(Bone3D bone, Pose3D pose, out float bend)
    {
        float preferedClavicleAngleInDegrees = GetSession().GetSelectedCharacter().GetPreferedClavicleAngleInDegrees(bone, pose);
        // The bend is the angle scaled by 1/38; for example, 19 degrees gives 0.5 and 38 degrees
        // gives 1.
        bend = preferedClavicleAngleInDegrees / 38f;
        EulerAngles123 eulerAngles = default(EulerAngles123);
        eulerAngles.RZDegrees = preferedClavicleAngleInDegrees;
        // The result is the bone's first child offset rotated about Z by the angle, so the bone
        // must have at least one child.
        return Vector3.Transform(bone.Children[0].Offset, eulerAngles.ToQuaternion());
    }

    public override void Evaluate(PoseStore[] a, double[] c)
    {
    }

    public override void UpdateBuffers()
    {
        // Runs the effect with the parameters set by the last PrepareBatch.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, 1);
    }

    public ClavicleAngleBinder(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content, IBufferProvider buffers, int capacity, bool isSkinned)
        : base(session, content, buffers, capacity, isSkinned, nameof(ClavicleAngleBinder), 1, 1f)
    {
    }
}
