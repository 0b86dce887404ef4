/*
 * Tracking mode stored in a single byte: do not track, track, or AI-based tracking.
 */
namespace evveTix.MotionCapture;

public enum TrackingMode : byte
{
    [System.ComponentModel.Description("Do not track")]
    DoNotTrack = 0,
    [System.ComponentModel.Description("Track")]
    Track = 1,
    [System.ComponentModel.Description("Track (AI-based)")]
    TrackDnn = 2,
}
