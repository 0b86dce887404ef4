/*
 * Declares a single read-only time-span value for implementers to supply.
 */
namespace cytaRia
{
    using System;

    public interface IChronometer
    {
        TimeSpan Value { get; }
    }
}
