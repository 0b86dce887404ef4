/*
 * Project sub-kinds: general, calibration or action, numbered 0 to 2.
 */
namespace evveTix.MotionCapture;

public enum ProjectSubKind
{
    General = 0,
    Calibration = 1,
    Action = 2,
}
