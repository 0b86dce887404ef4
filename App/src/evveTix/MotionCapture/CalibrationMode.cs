/*
 * Calibration modes from Fast to Extreme, numbered 0 to 3 in that order, each with a matching
 * description.
 */
namespace evveTix.MotionCapture;

public enum CalibrationMode
{
    [System.ComponentModel.Description("Fast")]
    Fast = 0,
    [System.ComponentModel.Description("Normal")]
    Normal = 1,
    [System.ComponentModel.Description("Extended")]
    Extended = 2,
    [System.ComponentModel.Description("Extreme")]
    Extreme = 3,
}
