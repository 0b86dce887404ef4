/*
 * Marker sizes Small, Medium and Large, valued 1, 2 and 4, doubling each step.
 */
namespace evveTix.MotionCapture;

public enum CalibrationMarkerSize
{
    [System.ComponentModel.Description("Small")]
    Small = 1,
    [System.ComponentModel.Description("Medium")]
    Medium = 2,
    [System.ComponentModel.Description("Large")]
    Large = 4,
}
