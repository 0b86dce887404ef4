/*
 * Tracking algorithm choices: Fast and Standard, each also offered with an AI-based auto-recover
 * variant, valued 0 to 3, with display descriptions.
 */
namespace evveTix.MotionCapture;

public enum TrackingAlgorithm
{
    [System.ComponentModel.Description("Fast")]
    Fast = 0,
    [System.ComponentModel.Description("Fast with Auto-recover (AI-based)")]
    FastWithAutoRecover = 1,
    [System.ComponentModel.Description("Standard")]
    Standard = 2,
    [System.ComponentModel.Description("Standard with Auto-recover (AI-based)")]
    StandardWithAutoRecover = 3,
}
