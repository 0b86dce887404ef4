/*
 * Keeps every registered height in ascending order and reads order statistics from it, trimming
 * the smallest and largest values once the cap is reached.
 */
using System.Collections.Generic;

namespace brideRo
{
    public class HeightStatistics
    {
        private readonly List<double> heights = new List<double>();
        private readonly int MAX_HEIGHTS_COUNT = 10000;

        public void RegisterHeight(double height)
        {
            // At 10000 values both extremes are dropped before the insert, so the count falls to
            // 9999.
            if (heights.Count >= MAX_HEIGHTS_COUNT)
            {
                heights.RemoveAt(0);
                heights.RemoveAt(heights.Count - 1);
            }

            AddToSortedList(heights, height);
        }

        public double MedianHeightEstimation
        {
            get
            {
                return GetHeightEstimation(heights.Count / 2);
            }
        }

        public double MaxHalfMedianEstimation
        {
            get
            {
                return GetHeightEstimation(3 * heights.Count / 4);
            }
        }

        /// <summary>
        /// Needs at least one height. Parity comes from the whole count: with 8 heights, index 4
        /// averages indexes 3 and 4, and index 6 averages 5 and 6.
        /// </summary>
        public double GetHeightEstimation(int midIndex)
        {
            if (heights.Count % 2 == 0)
            {
                return (heights[midIndex] + heights[midIndex - 1]) / 2;
            }
            return heights[midIndex];
        }

        private void AddToSortedList(List<double> values, double addValue)
        {
            // Binary search for the first value not smaller than the new one, so a new value goes
            // before equal ones.
            int l = 0;
            int r = values.Count - 1;
            while (l <= r)
            {
                int mid = (l + r) / 2;
                if (addValue > values[mid])
                {
                    l = mid + 1;
                }
                else
                {
                    r = mid - 1;
                }
            }
            values.Insert(l, addValue);
        }
    }
}
