using System;

namespace cytaRia
{
    public static class TimeSpanHelper
    {
        /// <summary>
        /// Unlike TimeSpan.FromSeconds, keeps the fraction below a millisecond (to the tick).
        /// </summary>
        public static TimeSpan FromSecondsPrecise(double seconds)
        {
            return TimeSpan.FromTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
        }
    }
}
