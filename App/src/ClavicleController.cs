/*
 * Adds a cost to each candidate pose for how far each clavicle's first child bone strays from a
 * reference direction. PrepareBatch builds one reference per clavicle by rotating the child offset
 * about Z by the character's preferred angle, and keeps a multiplier with it. Evaluate relies on
 * those stored values, so PrepareBatch must run first for the current character and pose.
 */
using System;
using Vector3 = SharpDX.Vector3;

using evveTix.EulerAngles;
using SharpDX.Toolkit.Graphics;

public sealed class ClavicleController : DeformerBase
{
    private Vector3 lClavicleOffset;

    private Vector3 rClavicleOffset;
    private float lClavicleMul;

    private float rClavicleMul;

    public ClavicleController(SessionSnapshot snapshot) : base(snapshot)
    {
    }

    public override Texture2DBase GetOutputTexture()
    {
        return null;
    }

    public override void PrepareBatch(int subjectIndex)
    {
        base.PrepareBatch(subjectIndex);

        // Both calls use the selected character and pose, so the references go stale if either
        // selection changes before Evaluate.
        rClavicleOffset = GetTransformedClavicleChildOffset(GetSession().GetSelectedCharacter().RClavicle, GetSession().GetSelectedPose(), out rClavicleMul);
        lClavicleOffset = GetTransformedClavicleChildOffset(GetSession().GetSelectedCharacter().LClavicle, GetSession().GetSelectedPose(), out lClavicleMul);
        
    }

    private Vector3 GetTransformedClavicleChildOffset(evveTix.CharacterAnimation.Bone3D clavicle,
        evveTix.CharacterAnimation.Pose3D pose3D, out float mul)
    {
        // Each clavicle takes the angle preferred for its own arm.
        var angleDegrees = GetSession().GetSelectedCharacter().GetPreferedClavicleAngleInDegrees(
            clavicle,
            pose3D);
        // The multiplier scales with the angle: 19 degrees gives 0.5, and a negative angle gives a
        // negative multiplier.
        mul = angleDegrees / 38;

        // Only the Z rotation is set, so the reference turns the child offset about Z alone.
        var euler = new EulerAngles123() { RZDegrees = angleDegrees };
        var q = euler.ToQuaternion();
        return Vector3.Transform(clavicle.Children[0].Offset, q);
    }

    public override void Evaluate(PoseStore[] poses, double[] costs)
    {
        for (int i = 0; i < poses.Length; i++)
        {
            if (poses[i].KeyPose1 != null)
            {
                // The cost is added to the existing entry, so costs must already hold a value for
                // every pose index. Poses without KeyPose1 keep their cost.
                costs[i] += GetClavicleDeviation(poses[i].KeyPose1);
            }
        }
    }

    private double GetClavicleDeviation(evveTix.CharacterAnimation.Pose3D pose)
    {
        var off = 
            ClavDev(GetSession().GetSelectedCharacter().RClavicle, pose) +
            ClavDev(GetSession().GetSelectedCharacter().LClavicle, pose);

        // Weight comes from the base class and scales the summed deviation of both clavicles.
        return off * Weight;
    }

    private double ClavDev(evveTix.CharacterAnimation.Bone3D clavicle, evveTix.CharacterAnimation.Pose3D pose)
    {
        // The pose's rotation for this bone is looked up by the clavicle's depth.
        var offset = Vector3.Transform(clavicle.Children[0].Offset, pose.Rotations[clavicle.GetDepth()]);

        Vector3 baseOffset;
        float mul = 0;
        // The reference is chosen by matching the bone against the selected character's clavicles;
        // any other bone throws.
        if (clavicle == GetSession().GetSelectedCharacter().LClavicle)
        {
            baseOffset = lClavicleOffset;
            mul = lClavicleMul;
        }
        else if (clavicle == GetSession().GetSelectedCharacter().RClavicle)
        {
            baseOffset = rClavicleOffset;
            mul = rClavicleMul;
        }
        else
        {
            throw new ArgumentException();
        }

        float extraMul = 1;
        // Positive and negative multipliers scale differently: 0.5 gives 1 + 1.0 = 2, while -0.5
        // gives 1 - 0.75 = 0.25, and 0 leaves 1.
        if (mul > 0)
        {
            extraMul += mul * 2;
        }
        else
        {
            extraMul += mul * 1.5f;
        }

        // The cost is the distance between the posed and reference child offsets, scaled by
        // extraMul.
        return (offset - baseOffset).Length() * extraMul;
    }
}
