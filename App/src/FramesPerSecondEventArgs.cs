/*
 * Carries a frame count and elapsed time as event data, and derives a frames-per-second rate from
 * them.
 */
using System;

public sealed class FramesPerSecondEventArgs : EventArgs
{
    private int frameCount;
    private TimeSpan elapsed;

    public int GetFrameCount()
    {
        return frameCount;
    }

    public void SetFrameCount(int value)
    {
        frameCount = value;
    }

    public TimeSpan GetElapsed()
    {
        return elapsed;
    }

    public void SetElapsed(TimeSpan value)
    {
        elapsed = value;
    }

    /// <summary>
    /// Returns 0 when no time has passed, instead of dividing by zero.
    /// </summary>
    public double GetFramesPerSecond()
    {
        // A negative elapsed time also returns 0, since only a strictly positive duration passes.
        if (!(GetElapsed().TotalSeconds > 0.0))
        {
            return 0.0;
        }

        // The int count is divided as a double, so 90 frames over 2 seconds gives 45.0.
        return GetFrameCount() / GetElapsed().TotalSeconds;
    }
}
