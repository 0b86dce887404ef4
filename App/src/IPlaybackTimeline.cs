/// <summary>
/// Frame-based playback state with change notification: frame count, highest frame index, current
/// frame, rate, time per frame, duration and position, plus loading a clip, pausing, seeking,
/// playback handlers, and a switch that suppresses change notifications during tracking.
/// </summary>
public interface IPlaybackTimeline : System.ComponentModel.INotifyPropertyChanged
{
    int FramesCount { get; }
    int MaxFrameIndex { get; }
    int CurrentFrame { get; }
    double FrameRate { get; }
    System.TimeSpan TimePerFrame { get; }
    System.TimeSpan Duration { get; }
    System.TimeSpan Position { get; }
    bool IsPlaying { get; }
    void SetClip(evveTix.CharacterAnimation.TimelineClip clip, bool resetPosition);
    void Pause();
    void SeekTo(int frameIndex);
    void AddPlaybackHandler(System.EventHandler handler);
    void RemovePlaybackHandler(System.EventHandler handler);
    bool SuppressPropertyChangedForTracking { get; set; }
}
