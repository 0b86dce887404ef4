using System;

namespace cytaRia
{
    /// <summary>
    /// Represents a statistical measurement, comprised of the average value, standard deviation, minimum, and maximum values.
    /// </summary>
    public struct StatisticalValue
    {
        /// <summary>
        /// Gets a value representing the average over a series of measurements.
        /// </summary>
        public readonly double Average;

        /// <summary>
        /// Gets a value representing the standard deviation (noise) over a series of measurements.
        /// </summary>
        public readonly double Deviation;

        /// <summary>
        /// Gets the minimum value recorded since the last reset of statistics.
        /// </summary>
        public readonly double Min;

        /// <summary>
        /// Gets the maximum value recorded since the last reset of statistics.
        /// </summary>
        public readonly double Max;

        /// <summary>
        /// Initializes a new StatisticalValue structure with the specified characteristics.
        /// </summary>
        /// <param name="average">The average value for this measurement.</param>
        /// <param name="deviation">The standard deviation for this measurement.</param>
        /// <param name="min">The minimum value recorded.</param>
        /// <param name="max">The maximum value recorded.</param>
        public StatisticalValue(double average, double deviation, double min, double max)
        {
            this.Average = average;
            this.Deviation = deviation;
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Returns a value indicating whether this value equals another value.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>true if the value parameter equals the value of this instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // The is-check also rejects null, so it covers boxed StatisticalValue instances only.
            if (obj == null || !(obj is StatisticalValue))
                return false;
            var other = (StatisticalValue)obj;
            // Exact floating-point comparison: two values computed by slightly different
            // arithmetic can be unequal here, and NaN fields make a value unequal to itself.
            return this.Average == other.Average && this.Deviation == other.Deviation && this.Min == other.Min && this.Max == other.Max;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // XOR of the component hashes gives equal values equal hashes; values whose fields are
            // swapped, such as a Min and Max of 1 and 2 against 2 and 1, also collide.
            return this.Average.GetHashCode() ^ this.Deviation.GetHashCode() ^ this.Min.GetHashCode() ^ this.Max.GetHashCode();
        }

        /// <summary>
        /// Returns a textual representation of the statistics held by this instance.
        /// </summary>
        /// <returns>A System.String listing the average, deviation, minimum and maximum values.</returns>
        public override string ToString()
        {
            return string.Format("Average: {0}  Deviation: {1}  Min: {2}  Max: {3}", this.Average, this.Deviation, this.Min, this.Max);
        }

        /// <summary>
        /// Determines whether two specified values have the same value.
        /// </summary>
        /// <param name="left">The first value to compare.</param>
        /// <param name="right">The second value to compare.</param>
        /// <returns>true if the value of left is the same as the value of right; otherwise, false.</returns>
        public static bool operator ==(StatisticalValue left, StatisticalValue right)
        {
            // The same field-by-field exact comparison as Equals, so the operators and Equals
            // agree.
            return left.Average == right.Average && left.Deviation == right.Deviation && left.Min == right.Min && left.Max == right.Max;
        }

        /// <summary>
        /// Determines whether two specified values have different values.
        /// </summary>
        /// <param name="left">The first value to compare.</param>
        /// <param name="right">The second value to compare.</param>
        /// <returns>true if the value of left is different from the value of right; otherwise, false.</returns>
        public static bool operator !=(StatisticalValue left, StatisticalValue right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Applies a greater-than-or-equal-to filter to ensure that a superset of values has a specific numeric characteristic.
        /// </summary>
        /// <param name="left">The left side of the greater-than-or-equal-to query.</param>
        /// <param name="right">The right side of the greater-than-or-equal-to query.</param>
        /// <returns>true if the comparison matches; otherwise, false.</returns>
        public static bool operator >=(StatisticalValue left, double right)
        {
            // All three of the average, minimum and maximum must satisfy the comparison, so this
            // is not the negation of the less-than operator; a series from 2 to 8 with a threshold
            // of 5 satisfies neither operator.
            return left.Average >= right && left.Min >= right && left.Max >= right;
        }

        /// <summary>
        /// Applies a greater-than filter to ensure that a superset of values has a specific numeric characteristic.
        /// </summary>
        /// <param name="left">The left side of the greater-than query.</param>
        /// <param name="right">The right side of the greater-than query.</param>
        /// <returns>true if the comparison matches; otherwise, false.</returns>
        public static bool operator >(StatisticalValue left, double right)
        {
            // Because the minimum must exceed the threshold, a single reading at or below it makes
            // the whole result false, whatever the average is.
            return left.Average > right && left.Min > right && left.Max > right;
        }

        /// <summary>
        /// Applies a less-than-or-equal-to filter to ensure that a superset of values has a specific numeric characteristic.
        /// </summary>
        /// <param name="left">The left side of the less-than-or-equal-to query.</param>
        /// <param name="right">The right side of the less-than-or-equal-to query.</param>
        /// <returns>true if the comparison matches; otherwise, false.</returns>
        public static bool operator <=(StatisticalValue left, double right)
        {
            // A single reading above the threshold fails this test, since the maximum is included.
            return left.Average <= right && left.Min <= right && left.Max <= right;
        }

        /// <summary>
        /// Applies a less-than filter to ensure that a superset of values has a specific numeric characteristic.
        /// </summary>
        /// <param name="left">The left side of the less-than query.</param>
        /// <param name="right">The right side of the less-than query.</param>
        /// <returns>true if the comparison matches; otherwise, false.</returns>
        public static bool operator <(StatisticalValue left, double right)
        {
            // The deviation is never compared; only the average, minimum and maximum take part in
            // the threshold operators.
            return left.Average < right && left.Min < right && left.Max < right;
        }
    }
}
