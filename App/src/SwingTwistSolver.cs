/*
 * Corrects the twist of two consecutive arm joints so it follows the bend of the limb. Three bone
 * positions give two segments. When their bend angle reaches the threshold, a signed angle around
 * the first segment is split evenly between the joints; otherwise both targets stay zero. Each
 * joint then gets a correction of target minus its current twist angle.
 */
using evveTix.CharacterAnimation;
using SharpDX;
using System;

/// <summary>
/// Swing-Twist-Korrektur für Schulter und Oberarm.
/// </summary>
public sealed class SwingTwistSolver
{
    private readonly float stiffThresholdAngle;
    private readonly Vector3 upAxis;
    private Bone3D chest;
    private Bone3D shoulder;
    private Bone3D upperArm;

    private SwingTwistSolver(float stiffTresholdAngle, Vector3 rightAxis, Bone3D shChest, Bone3D shShldrL, Bone3D shUpperArmL)
    {
        stiffThresholdAngle = stiffTresholdAngle;
        chest = shChest;
        shoulder = shShldrL;
        upperArm = shUpperArmL;
        // upAxis is perpendicular to rightAxis and to the bind-pose arm direction, which is the
        // upper-arm bone's offset rotated by the T-pose rotation at the shoulder's depth.
        var armDirBind = Vector3.Transform(shUpperArmL.Offset, shUpperArmL.Character.TPose.Rotations[shShldrL.GetDepth()]);
        armDirBind.Normalize();
        upAxis = Vector3.Cross(armDirBind, rightAxis);
        upAxis.Normalize();
    }

    private static readonly float forwardThresholdAngle = MathUtil.DegreesToRadians(20.0f);
    private static readonly float backwardThresholdAngle = MathUtil.DegreesToRadians(5.0f);

    /// <summary>
    /// Erstellt die Swing-Twist-Korrektur mit 20 Grad Schwellwinkel.
    /// </summary>
    public static SwingTwistSolver CreateForward(Bone3D shShldrL, Bone3D shUpperArmL, Bone3D shLowerArmL)
    {
        // The bones shift up one role: the first argument acts as chest, the second as shoulder,
        // the third as upper arm. Backward differs only in its 5 degree threshold and negated
        // right axis, which flips upAxis.
        return new SwingTwistSolver(stiffTresholdAngle: forwardThresholdAngle, rightAxis: Vector3.UnitZ, shChest: shShldrL, shShldrL: shUpperArmL, shUpperArmL: shLowerArmL);
    }
    /// <summary>
    /// Erstellt die Swing-Twist-Korrektur mit 5 Grad Schwellwinkel.
    /// </summary>
    public static SwingTwistSolver CreateBackward(Bone3D shShldrL, Bone3D shUpperArmL, Bone3D shLowerArmL)
    {
        return new SwingTwistSolver(stiffTresholdAngle: backwardThresholdAngle, rightAxis: -Vector3.UnitZ, shChest: shShldrL, shShldrL: shUpperArmL, shUpperArmL: shLowerArmL);
    }
    /// <summary>
    /// Wendet die Swing-Twist-Korrektur auf die Pose an.
    /// </summary>
    public void ApplySwingTwist(Pose3D currentPose, bool ui)
    {
        var chest2Shldr = chest.GetAbsoluteRotation(currentPose);
        // Inverted so that world-space vectors can be expressed relative to the chest.
        chest2Shldr = Quaternion.Invert(chest2Shldr);

        Matrix shldrTransf = shoulder.GetAbsoluteTransform(currentPose);
        var shldrPos = shldrTransf.TranslationVector;

        shldrTransf = upperArm.GetAbsoluteTransform(currentPose);
        var elbowPos = shldrTransf.TranslationVector;

        var elbow = upperArm.Children[0];
        shldrTransf = elbow.GetAbsoluteTransform(currentPose);
        var wristPos = shldrTransf.TranslationVector;

        // Saved before the joints change so it can be written back at the end; with ui false it is
        // not used.
        var stiffElbow = ui ? elbow.GetAbsoluteRotation(currentPose) : Quaternion.Zero;

        var upperArmAxis = elbowPos - shldrPos;
        var lowerArmAxis = wristPos - elbowPos;

        var armBendAngle = Math.Abs(VectorAngles.AngleBetween(lowerArmAxis, upperArmAxis));

        var swingX = 0.0f;
        var swingZ = 0.0f;
        var shldrTwist = shoulder.Joint.GetTwistAngle(currentPose.Rotations[shoulder.GetDepth()], Animation2.JointLimits.JointLimitsType.SWING_TWIST);
        // With the forward threshold of 20 degrees, a 10 degree bend leaves both swings at 0, so
        // the corrections only cancel the current twist.
        if (armBendAngle >= stiffThresholdAngle)
        {
            var swingAxis = Vector3.Cross(upperArmAxis, lowerArmAxis);
            swingAxis.Normalize();

            var armStretchDirL = Vector3.Transform(upperArmAxis, chest2Shldr);
            var shldr2Bind = VectorAngles.RotationFromVectors(shoulder.Joint.GetAxis(), armStretchDirL);

            var armUpDirL = Vector3.Transform(upAxis, shldr2Bind);
            var swingAxisL = Vector3.Transform(swingAxis, chest2Shldr);

            // Signed angle from the bind-relative up direction to the bend-plane normal, measured
            // around the upper arm in chest space; each joint gets half.
            var halfArmBendAngle = VectorAngles.SignedAngleAroundAxis(armUpDirL, swingAxisL, armStretchDirL);

            swingX = 0.5f * halfArmBendAngle;
            swingZ = 0.5f * halfArmBendAngle;
        }

        var shldrTwistSw = new SwingTwist(0f, 0f, swingX - shldrTwist);
        var shldr2 = shoulder.Joint.GetExportedLimitedSwingTwistOrientation(shldrTwistSw);
        currentPose.Rotations[shoulder.GetDepth()] *= shldr2;

        // The inverse of the shoulder correction is combined with the next joint's rotation before
        // its twist is measured.
        var elbowTwist = Quaternion.Invert(shldr2) * currentPose.Rotations[upperArm.GetDepth()];
        var elbowTwistSw = upperArm.Joint.GetTwistAngle(elbowTwist, Animation2.JointLimits.JointLimitsType.SWING_TWIST);
        var elbowSw = new SwingTwist(0f, 0f, swingZ - elbowTwistSw);
        var chest3 = upperArm.Joint.GetExportedLimitedSwingTwistOrientation(elbowSw);
        currentPose.Rotations[upperArm.GetDepth()] = elbowTwist * chest3;

        if (ui)
        {
            // Turns the saved absolute rotation into a local one under the corrected parents, so
            // the third bone keeps its world orientation.
            currentPose.Rotations[elbow.GetDepth()] = elbow.ToLocalRotation(stiffElbow, currentPose);
        }
    }
}
