/*
 * Draws a joint-limit fan for one bone and moves a diamond marker that shows the bone's twist.
 * Prepare builds a world matrix from the joint axis, the posed limit direction, the bone offset
 * and the parent space. It prepares both shapes with that matrix and then restores the cone's own
 * matrix. CreateVertices uses the limitsType that Prepare last stored to size the fan, and both
 * Render overrides draw nothing.
 */
using System;
using SharpDX;
using evveTix.SceneGraph;
using evveTix.CharacterAnimation;
using App.Views;

public sealed class JointLimitsCone : ShapePrimitive
{
    private readonly Bone3D bone;
    /// <summary>
    /// The diamond is owned by this cone and is disposed in ReleaseResources.
    /// </summary>
    private readonly DiamondPrimitive diamond;

    private JointLimits.JointLimitsType limitsType;

    public JointLimitsCone(Bone3D bone) : base(SharpDX.Direct3D11.ResourceUsage.Immutable)
    {
        this.bone = bone;

        Visible = false;
        UseLighting = true;
        this.diamond = new DiamondPrimitive();
    }

    private Vector3 GetReferenceAxis()
    {

        return new Vector3(1f, 0, 0);

    }

    public override void ApplyDefaults(Scene2 scene)
    {

        base.ApplyDefaults(scene);
        diamond.ApplyDefaults(scene);
        float length = 10;
        // Rotates the diamond 45° about Y, then scales Y by -10, which flips it and stretches it
        // to length 10. The translation is scaled by the same length, so the centre offset stays
        // proportional.
        Matrix transform = Matrix.RotationY(MathUtil.Pi*0.25f) * Matrix.Scaling(1, -length, 1);
        transform.TranslationVector = new Vector3(0, length * DiamondPrimitive.GetCenterOffset().Y, 0);
        diamond.SetWorldMatrix(transform);
        diamond.Visible = false;
        diamond.Tint = Color.Coral;

    }

    protected override void ReleaseResources()
    {
        diamond.Dispose();
        base.ReleaseResources();
    }

    public override void Render(Scene2 scene)
    {
    }

    public override void Render(Scene2 scene, Vector4 color)
    {
    }

    public override void Prepare(Scene2 scene)
    {
        Matrix worldMatrix = this.GetWorldMatrix();

        // Multiplies the inverse of the bone's local transform by the current world matrix to get
        // the parent's frame.
        Matrix invParentTransform = Matrix.Invert(bone.GetLocalTransform()) * worldMatrix;
        Vector3 limitAxis = Vector3.Transform(bone.Joint.GetDir(), bone.PoseRotation);

        // Turns the joint's rest axis onto limitAxis, the joint direction rotated by the pose.
        Matrix rotation2 = VectorAngles.RotationMatrixBetween(bone.Joint.GetAxis(), limitAxis);

        SetWorldMatrix(Matrix.RotationQuaternion(bone.Joint.GetAxisRotation()) * rotation2 * Matrix.Translation(bone.Offset) * invParentTransform);
        Tint = Color.Turquoise;
        Visible = false;
        base.Prepare(scene);

        var axis = limitAxis; axis.Normalize();
        // Prepare needs scene to be a CharacterViewport; with any other scene, viewport is null
        // and the next line throws.
        CharacterViewport viewport = scene as CharacterViewport;
        float twist = bone.GetSwingTwist(viewport.JointLimitsType).Twist;

        limitsType = viewport.JointLimitsType;

        // Puts the twist angle about the normalised limit axis between rotation2 and the
        // translation, so only the diamond turns with the twist.
        Quaternion rq = Quaternion.RotationAxis(axis, twist);
        rq.Normalize();

        diamond.SetWorldMatrix(Matrix.RotationQuaternion(bone.Joint.GetAxisRotation()) * rotation2 * Matrix.RotationQuaternion(rq) * Matrix.Translation(bone.Offset) * invParentTransform);
        diamond.Prepare(scene);
        // Restores the matrix read at the start, so the temporary joint matrix does not build up
        // over repeated Prepare calls.
        SetWorldMatrix(worldMatrix);

    }

    protected override VertexPositionNormalColorTexture[] CreateVertices()
    {

        VertexPositionNormalColorTexture[] array5;
        int m = 100;
        float len = 0.1f;
        // Holds 2*m triangles of three vertices each: 600 vertices for m = 100.
        array5 = new VertexPositionNormalColorTexture[3 * m * 2];
        // The step is in degrees. n runs from 0 to 199, so num3 runs from -100 to 99 and the fan
        // spans minus to plus the upper limit. With a limit of 45 the step is 0.45°, the first
        // triangle covers -45° to -44.55° and the last covers 44.55° to 45°.
        float num2_ = bone.Joint.GetUpperLimit3(limitsType) / m;
        for (int n = 0; n < 2 * m; n++)
        {
            int num3 = n - m;
            float num4 = MathUtil.DegreesToRadians(num3 * num2_);
            float num5 = MathUtil.DegreesToRadians((num3 + 1) * num2_);
            // Each triangle's apex is at the origin, and its two rim points lie on a circle of
            // radius 0.1 in the YZ plane.
            array5[n * 3].Position = new Vector3(0.0f);

            array5[n * 3 + 1].Position.Y = len * (float)Math.Cos((double)num4);
            array5[n * 3 + 1].Position.Z = len * (float)Math.Sin((double)num4);

            array5[n * 3 + 2].Position.Y = len * (float)Math.Cos((double)num5);
            array5[n * 3 + 2].Position.Z = len * (float)Math.Sin((double)num5);

        }
        return array5;

    }
}
