/*
 * Abstract base for a frame-indexed playback timeline. Derived players supply the play state, clip
 * loading, pausing and seeking. The base keeps the frame count and the time per frame, derives
 * rate, duration and position from them, and reports changes through PropertyChanged and a
 * completion event that derived classes raise. Setting CurrentFrame goes through SeekTo before it
 * notifies.
 */
using System;
using System.ComponentModel;
using cytaRia;
using evveTix.CharacterAnimation;

public abstract class AnimationPlayerBase : IPlaybackTimeline, INotifyPropertyChanged
{
    protected int currentFrame;
    int _framesCount;
    TimeSpan _timePerFrame;
    bool _suppressPropertyChangedForTracking;

    /// <summary>
    /// Outside code can reach this event only through AddPlaybackHandler and RemovePlaybackHandler.
    /// </summary>
    event EventHandler PlaybackCompleted;

    public event PropertyChangedEventHandler PropertyChanged;

    public abstract bool IsPlaying { get; }

    public abstract void SetClip(TimelineClip clip, bool keepPosition = false);

    public abstract void Pause();

    public abstract void SeekTo(int frame);

    public void AddPlaybackHandler(EventHandler handler)
    {
        PlaybackCompleted += handler;
    }

    public void RemovePlaybackHandler(EventHandler handler)
    {
        PlaybackCompleted -= handler;
    }

    public virtual int CurrentFrame
    {
        get => currentFrame;
        set
        {
            // SeekTo runs before the notification, so listeners see whatever position the derived
            // seek applied.
            SeekTo(value);
            RaisePropertyChanged(ResourceStrings4.GetString(-194637849));
        }
    }

    public virtual int FramesCount
    {
        get => _framesCount;
        protected set
        {
            _framesCount = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194533789));
            RaisePropertyChanged(ResourceStrings4.GetString(-194630981));
        }
    }

    /// <summary>
    /// Clamped at zero, so an empty clip gives 0 and a 120-frame clip gives 119.
    /// </summary>
    public virtual int MaxFrameIndex => Math.Max(0, FramesCount - 1);

    /// <summary>
    /// For a frame time of 1/30 s this gives 30.0. A zero frame time gives infinity, because the
    /// division is done in double.
    /// </summary>
    public virtual double FrameRate => Math.Round(1.0 / TimePerFrame.TotalSeconds, 3);

    public virtual TimeSpan TimePerFrame
    {
        get => _timePerFrame;
        protected set => _timePerFrame = value;
    }

    /// <summary>
    /// Measured from the first frame to the last, not one past it: 120 frames at 1/30 s give 119
    /// frame spans, about 3.967 s.
    /// </summary>
    public virtual TimeSpan Duration => new TimeSpan(TimePerFrame.Ticks * MaxFrameIndex);

    public virtual TimeSpan Position => TimeSpanHelper.FromSecondsPrecise(TimePerFrame.TotalSeconds * CurrentFrame);

    protected virtual void RaiseCompleted()
    {
        // Listeners receive null as the event args.
        PlaybackCompleted?.Invoke(this, null);
    }

    protected virtual void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public bool SuppressPropertyChangedForTracking
    {
        get => _suppressPropertyChangedForTracking;
        set => _suppressPropertyChangedForTracking = value;
    }
}
