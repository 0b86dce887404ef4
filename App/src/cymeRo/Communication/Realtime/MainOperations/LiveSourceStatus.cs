/*
 * Connection states of a live source, with preparing, prepared and active phases for recording and
 * broadcasting.
 */
namespace cymeRo.Communication.Realtime.MainOperations;

internal enum LiveSourceStatus
{
    NotConnected = 0,
    Connecting = 1,
    RecordingPreparing = 2,
    RecordingPrepared = 3,
    Recording = 4,
    RecordingStopping = 5,
    BroadcastingPreparing = 6,
    BroadcastingPrepared = 7,
    Broadcasting = 8,
}
