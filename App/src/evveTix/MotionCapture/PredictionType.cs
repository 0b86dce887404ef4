/*
 * Two prediction types: quaternion differences or limb inverse kinematics.
 */
namespace evveTix.MotionCapture;

public enum PredictionType
{
    QUATERNION_DIFFS = 0,
    LIMBS_IK = 1,
}
