using System;

/// <summary>
/// Raised by MultimediaTimer.Start when winmm's timeSetEvent creates no timer.
/// </summary>
public sealed class TimerStartException : Exception
{
    public TimerStartException(string message)
        : base(message)
    {
    }
}
