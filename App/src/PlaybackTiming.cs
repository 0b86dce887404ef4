/*
 * Stores fixed playback settings and a frame range together with one mutable current frame, and
 * converts between that frame and a time offset using the per-frame duration.
 */
using System;

internal sealed class PlaybackTiming
{
    private readonly int _interval;
    private readonly bool _looping;
    private readonly bool _pingPong;
    private readonly TimeSpan _frameDuration;
    private readonly int _beginFrame;
    private readonly int _endFrame;
    private int _currentFrame;
    public PlaybackTiming(int interval, bool looping, bool pingPong, TimeSpan frameDuration, int beginFrame, int currentFrame, int endFrame)
    {
        this._interval = interval;
        this._looping = looping;
        this._pingPong = pingPong;
        this._frameDuration = frameDuration;
        this._beginFrame = beginFrame;
        SetCurrentFrame(currentFrame);
        this._endFrame = endFrame;
    }
    public int GetInterval()
    {
        return this._interval;
    }
    public bool IsLooping()
    {
        return this._looping;
    }
    public bool IsPingPong()
    {
        return this._pingPong;
    }
    public TimeSpan GetFrameDuration()
    {
        return this._frameDuration;
    }
    public int BeginFrame
    {
        get
        {
            return this._beginFrame;
        }
    }
    public int GetEndFrame()
    {
        return this._endFrame;
    }
    public int GetCurrentFrame()
    {
        return this._currentFrame;
    }
    public void SetCurrentFrame(int currentFrame)
    {
        this._currentFrame = currentFrame;
    }
    public TimeSpan GetTotalDuration()
    {
        // Time at the current frame is the frame duration times the frame index; for example, 40
        // ms per frame at frame 25 gives 1 s.
        return new TimeSpan(GetFrameDuration().Ticks * GetCurrentFrame());
    }
    public void SetDuration(TimeSpan duration)
    {
        TimeSpan frame_time = GetFrameDuration();
        long duration_ticks = duration.Ticks;
        // Integer division rounds down to the frame containing the time, so 1.03 s at 40 ms per
        // frame gives frame 25. A zero frame duration throws DivideByZeroException, and the result
        // is not clamped to the begin and end frames.
        int frame = (int)(duration_ticks / frame_time.Ticks);
        SetCurrentFrame(frame);
    }
}
