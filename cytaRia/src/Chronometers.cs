using System;
using System.Diagnostics;

namespace cytaRia
{
    public static class Chronometers
    {
        /// <summary>
        /// Time elapsed since the first use of this class.
        /// </summary>
        public static readonly IChronometer Default = FromNow();

        /// <summary>
        /// Stands still at zero.
        /// </summary>
        public static readonly IChronometer Zero = new ZeroChronometer();

        /// <summary>
        /// Time elapsed since this call.
        /// </summary>
        public static IChronometer FromNow()
        {
            return new StopwatchChronometer();
        }

        sealed class StopwatchChronometer : IChronometer
        {
            readonly Stopwatch stopwatch = Stopwatch.StartNew();

            public TimeSpan Value
            {
                get { return stopwatch.Elapsed; }
            }
        }

        sealed class ZeroChronometer : IChronometer
        {
            public TimeSpan Value
            {
                get { return TimeSpan.Zero; }
            }
        }
    }
}
