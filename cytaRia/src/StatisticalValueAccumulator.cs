using System;

namespace cytaRia
{
    /// <summary>
    /// Accumulates statistical measurements and exposes these as StatisticalValue structures.
    /// </summary>
    public sealed class StatisticalValueAccumulator
    {
        private long count;
        private double min;
        private double max;
        private double sum;
        private double squaresSum;

        /// <summary>
        /// Initializes a new StatisticalValueAccumulator instance and resets the underlying statistics.
        /// </summary>
        public StatisticalValueAccumulator()
        {
            this.Reset();
        }

        /// <summary>
        /// Resets all statistics.
        /// </summary>
        public void Reset()
        {
            this.count = 0;
            // Starting at the extremes means the first measurement always replaces both min and
            // max.
            this.min = double.MaxValue;
            this.max = double.MinValue;
            this.sum = this.squaresSum = 0;
        }

        /// <summary>
        /// Registers a statistical measurement of the type represented by this accumulator.
        /// </summary>
        /// <param name="value">The value to register with this accumulator instance.</param>
        public void AddMeasurement(double value)
        {
            ++this.count;
            if (value < min)
                min = value;
            if (value > max)
                max = value;
            this.sum += value;
            this.squaresSum += value * value;
        }

        /// <summary>
        /// Gets a StatisticalValue instance representing the statistics aggregated since the last Reset call.
        /// </summary>
        public StatisticalValue CurrentValue
        {
            get
            {
                // With no measurements, all fields are zero rather than the sentinel min and max
                // values.
                if (this.count == 0)
                    return default(StatisticalValue);
                var mean = this.sum / this.count;
                // Population variance, computed as the mean of the squares minus the square of the
                // mean: for 2 and 4 it is (4 + 16) / 2 - 3^2 = 1.
                var variance = this.squaresSum / this.count - Math.Pow(this.sum / this.count, 2);
                // Rounding can make the subtraction slightly negative, so anything not above
                // epsilon is treated as zero deviation rather than passed to Math.Sqrt.
                var deviation = variance > double.Epsilon ? Math.Sqrt(variance) : 0;
                return new StatisticalValue(
                    mean,
                    deviation,
                    this.min,
                    this.max
                    );
            }
        }
    }
}
