// Stand-in for the maker's math library (zalleLixMath): filters over series of samples, written from its callers.
using System;

namespace zalleLixMath
{
    public static class SignalFilters
    {
        /// <summary>
        /// The median of the values: the middle one, or the mean of the two middle ones when the
        /// count is even. The caller's array is left in its order; an empty array gives NaN.
        /// </summary>
        public static double MedianAverage(double[] values)
        {
            if (values.Length == 0)
                return double.NaN;
            var sorted = (double[])values.Clone();
            Array.Sort(sorted);
            int middle = sorted.Length / 2;
            return sorted.Length % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
        }

        public static float MedianAverage(float[] values)
        {
            return (float)MedianAverage(Array.ConvertAll(values, v => (double)v));
        }
    }
}
