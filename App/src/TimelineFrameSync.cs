/*
 * Holds a video player on requested frames: RequestFrame stores the newest frame and queues an
 * apply on the dispatcher, so rapid requests collapse to the latest value.
 */
using System;
using System.Windows.Threading;

internal sealed class TimelineFrameSync {
    readonly VideoPlayerBase player;
    readonly Dispatcher dispatcher;
    int? pendingFrame;
    bool isEnabled;

    public TimelineFrameSync(VideoPlayerBase player, Dispatcher dispatcher) {
        this.player = player;
        this.dispatcher = dispatcher;
    }

    public bool IsEnabled {
        get { return isEnabled; }
        set { isEnabled = value; }
    }

    public void Pause() {
        if (IsEnabled)
            player.BeginFixedFrame();
    }

    public void Resume() {
        // Clearing here makes any still-queued apply do nothing.
        pendingFrame = null;
        if (IsEnabled)
            player.EndFixedFrame();
    }

    public void RequestFrame(int frame) {
        pendingFrame = frame;
        // The first queued call to run clears pendingFrame, so the later ones return at once.
        dispatcher.BeginInvoke(new Action(ApplyPendingFrame), DispatcherPriority.Background);
    }

    void ApplyPendingFrame() {
        if (!pendingFrame.HasValue)
            return;

        if (player.IsInFixedCurrentFrameMode)
            player.CurrentFrame = pendingFrame.Value;

        pendingFrame = null;
    }
}
