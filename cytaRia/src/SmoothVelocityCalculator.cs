using System.Collections.Generic;

namespace cytaRia
{
    /// <summary>
    /// Provides an algorithm to compute the amortized gradient of a sequence of double-valued data points.
    /// </summary>
    /// <remarks>
    /// Until this instance has warmed up, the gradient is a simple linear delta across the source data.
    /// Once warmed up, each new gradient is blended into the previous one using beta, the smoothing factor,
    /// which determines how much each new value affects the result. The window enables you to specify a
    /// number of item-points at which point the oldest values are ejected from the calculation (which has
    /// the effect of smoothing out rapid spikes over a short period of time).
    /// </remarks>
    public sealed class SmoothVelocityCalculator
    {
        private readonly Queue<WindowItem> window;
        private readonly double beta;
        private readonly int windowSize;
        private readonly int warmUpSize;
        private double smoothVelocity;

        private struct WindowItem
        {
            public readonly double Value;
            public readonly double Timestamp;

            public WindowItem(double value, double timestamp)
            {
                Value = value;
                Timestamp = timestamp;
            }
        }

        /// <summary>
        /// Gets the beta value indicating the smoothing factor.
        /// </summary>
        public double Beta { get { return beta; } }

        /// <summary>
        /// Gets the window size at which to begin ejecting oldest points (stabilizes and smooths out noise).
        /// </summary>
        public int WindowSize { get { return windowSize; } }

        /// <summary>
        /// Gets the warm up size (number of samples that need to be passed before a value is considered
        /// "warmed up" enough to be of use for initial values, which need to considered "unreliable" until
        /// then).
        /// </summary>
        public int WarmUpSize { get { return warmUpSize; } }

        /// <summary>
        /// Gets a value indicating whether this instance has warmed up, having received more input
        /// values than the WarmUpSize property.
        /// </summary>
        public bool IsWarmedUp { get; private set; }

        /// <summary>
        /// Gets the estimated velocity.
        /// </summary>
        public double SmoothVelocity { get { return smoothVelocity; } }

        public SmoothVelocityCalculator(double beta, int windowSize, int warmUpSize = 1)
        {
            this.beta = beta;
            this.windowSize = windowSize;
            this.warmUpSize = warmUpSize;
            // Capacity is one more than the window because an item is enqueued before the oldest
            // is dequeued.
            this.window = new Queue<WindowItem>(windowSize + 1);
        }

        /// <summary>
        /// Resets this instance with all initial values.
        /// </summary>
        public void Reset()
        {
            this.window.Clear();
            this.IsWarmedUp = false;
            this.smoothVelocity = 0;
        }

        /// <summary>
        /// Registers a value with a timestamp.
        /// </summary>
        /// <remarks>
        /// The timestamp must be incremental when successive items are received in this method.
        /// </remarks>
        /// <param name="value">The value to register.</param>
        /// <param name="timestamp">The associated timestamp.</param>
        public void RegisterValue(double value, double timestamp)
        {
            this.window.Enqueue(new WindowItem(value, timestamp));
            var count = this.window.Count;
            // No velocity is produced until more than warmUpSize readings are queued; with the
            // default of 1, the second reading is the first to count.
            if (count > this.warmUpSize)
            {
                // Once the queue holds more than windowSize items, the oldest is removed and
                // becomes the reference point, so the queue never holds more than windowSize items
                // after this call; until then the rate is taken from the first item still queued.
                var entry = count > this.windowSize ? this.window.Dequeue() : this.window.Peek();
                // The first usable update uses a beta of 1.0, so the stored velocity is replaced
                // by the raw rate rather than blended with the initial zero.
                var effectiveBeta = this.IsWarmedUp ? this.Beta : 1.0;
                var td = timestamp - entry.Timestamp;
                // Guards against division by zero or a negative interval; a repeated or earlier
                // timestamp leaves the velocity and the warm-up state unchanged.
                if (td > double.Epsilon)
                {
                    // Exponential blend: with beta 0.25, a previous velocity of 8 and a raw rate
                    // of (20 - 10) / 2 = 5, the result is 0.75 * 8 + 0.25 * 5 = 7.25.
                    this.smoothVelocity = (1.0 - effectiveBeta) * this.smoothVelocity + effectiveBeta * (value - entry.Value) / td;
                    this.IsWarmedUp = true;
                }
            }
        }
    }
}
