/*
 * Aligns one pose sequence to another on the ground plane. A pose's heading is measured from its
 * first rotation, then a horizontal translation and a rotation about Y are derived and applied to
 * each pose in a set.
 */
using zalleLixMath;
using Quaternion = SharpDX.Quaternion;
using evveTix.CharacterAnimation;
using SharpDX;
using System.Collections.Generic;

internal static class PoseUtilities
{
    public static float GetHeadingAngle(Pose3D sourceStartPose)
    {
        // Forward is the root rotation applied to +Z, projected onto XZ; a forward close to
        // vertical has no heading and gives 0.
        var v = Vector3.Transform(Vector3.UnitZ, sourceStartPose.Rotations[0]);
        var v2 = new Vector2(v.X, v.Z);
        if (v2.Length() < VectorAngles.Epsilon)
            return 0;
        return -VectorAngles.SignedAngle2D(Vector2.UnitY, v2);
    }

    public static void ComputeRelativeMotion(Pose3D sourceStartPose, Pose3D targetStartPose, out Vector3 deltaTranslation, out Quaternion deltaRotation)
    {
        deltaTranslation = sourceStartPose.Translation - targetStartPose.Translation;
        deltaTranslation.Y = 0; //to maintain the position of feet on the ground. ASSUMPTION

        var srcRotation = new EulerRotation4(sourceStartPose.Rotations[0]);
        var trgRotation = new EulerRotation4(targetStartPose.Rotations[0]);

        var deltaRotationY = srcRotation.RY - trgRotation.RY;

        // The rotation applied is the target's heading, negated, about the Y axis.
        deltaRotationY = -GetHeadingAngle(targetStartPose);

        deltaRotation = Quaternion.RotationAxis(Vector3.UnitY, deltaRotationY);
        deltaRotation.Normalize();
    }

    public static void TransformPoses(IEnumerable<Pose3D> poseset, Matrix translationMat, Quaternion deltaRotation)
    {
        Pose3D pose = null;
        foreach (var item in poseset)
        {
            pose = item;
            // Null entries are skipped, and poses are changed in place.
            if (pose != null)
                pose.Transform(translationMat, deltaRotation);
        }
    }
}
