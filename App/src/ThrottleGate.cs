using System;

/// <summary>
/// Represents a time-window filter that indicates whether a sufficient time interval has elapsed.
/// </summary>
internal sealed class ThrottleGate
{
    private readonly TimeSpan threshold;
    private TimeSpan? initialTime;
    private object vector;

    /// <summary>
    /// Initializes a new instance of the ThrottleGate class and sets threshold time duration.
    /// </summary>
    /// <param name="threshold">Duration of the threshold.</param>
    /// <exception cref="System.ArgumentOutOfRangeException">Threshold duration must be non-zero and positive.</exception>
    public ThrottleGate(TimeSpan threshold)
    {
        if (threshold <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194561340));
        this.threshold = threshold;
    }

    /// <summary>
    /// Resets filter's state.
    /// </summary>
    public void Reset()
    {
        this.initialTime = null;
        this.vector = null;
    }

    /// <summary>
    /// Returns a value indicating whether more than threshold time duration elapsed since the first time this filter was invoked regardless of its parameters.
    /// </summary>
    /// <param name="time">The relative time the test runs at.</param>
    /// <returns>true if more than threshold time duration elapsed since the first time this filter was invoked regardless of its parameters; otherwise false.</returns>
    public bool HasElapsed(TimeSpan time)
    {
        if (!this.initialTime.HasValue) this.initialTime = time;
        return (time - this.initialTime.Value) > this.threshold;
    }

    /// <summary>
    /// Returns a value indicating whether more than threshold time duration elapsed since the last time this filter's vector changed.
    /// </summary>
    /// <param name="time">The relative time the test runs at.</param>
    /// <param name="vector">The filter vector.</param>
    /// <returns>true if more than threshold time duration elapsed since the last time this filter's vector changed; otherwise false.</returns>
    public bool HasElapsed(TimeSpan time, object vector)
    {
        if (!this.initialTime.HasValue || (this.vector == null && vector != null) || (this.vector != null && !this.vector.Equals(vector)))
        {
            this.initialTime = time;
        }
        this.vector = vector;
        return (time - this.initialTime.Value) > this.threshold;
    }
}
