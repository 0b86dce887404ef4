// Stand-in for the maker's math library (zalleLixMath): fits a rectangle to a 2D point set, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalleLixMath
{
    /// <summary>
    /// Finds the filled rectangle in a 2D point set: its axes follow the weighted principal axes,
    /// and its extent along each axis is the run of histogram columns (rows) around the centre that
    /// are filled to at least a given percentage.
    /// </summary>
    public static class Rectangulator
    {
        public struct Rectangle2d
        {
            public Vector2d Center;
            /// <summary>The unit axis nearer to X, pointing to positive X.</summary>
            public Vector2d HorizontalAxis;
            /// <summary>HorizontalAxis turned a quarter turn, pointing to positive Y.</summary>
            public Vector2d VerticalAxis;
            public double HorizontalHalfSize;
            public double VerticalHalfSize;
        }

        /// <summary>
        /// points are weighted by weights; the histogram has horizontalCells columns and
        /// verticalCells rows; the fit is repeated times times on the points inside the last
        /// rectangle; the half sizes are at least the given minimums.
        /// </summary>
        public static Rectangle2d ApplyFor2d(Vector2d[] points, int[] weights, int horizontalCells, int verticalCells, int minFillPercent, int times,
            double minHorizontalHalfSize, double minVerticalHalfSize)
        {
            var result = new Rectangle2d
            {
                HorizontalAxis = new Vector2d(1, 0),
                VerticalAxis = new Vector2d(0, 1),
                HorizontalHalfSize = minHorizontalHalfSize,
                VerticalHalfSize = minVerticalHalfSize
            };
            var indices = Enumerable.Range(0, points.Length).ToList();
            for (int pass = 0; pass < Math.Max(1, times) && indices.Count > 0; pass++)
            {
                double total = indices.Sum(i => (double)weights[i]);
                var center = indices.Aggregate(Vector2d.Zero, (sum, i) => sum + points[i] * weights[i]) / total;
                double cxx = 0, cyy = 0, cxy = 0;
                foreach (int i in indices)
                {
                    var d = points[i] - center;
                    cxx += weights[i] * d.X * d.X;
                    cyy += weights[i] * d.Y * d.Y;
                    cxy += weights[i] * d.X * d.Y;
                }
                double angle = 0.5 * Math.Atan2(2 * cxy, cxx - cyy);
                var axis = new Vector2d(Math.Cos(angle), Math.Sin(angle));
                var horizontal = Math.Abs(axis.X) >= Math.Abs(axis.Y) ? axis : new Vector2d(-axis.Y, axis.X);
                if (horizontal.X < 0)
                    horizontal = -horizontal;
                var vertical = new Vector2d(-horizontal.Y, horizontal.X);

                var s = indices.Select(i => (points[i] - center) | horizontal).ToArray();
                var t = indices.Select(i => (points[i] - center) | vertical).ToArray();
                (double s0, double s1) = FilledRun(s, t, Math.Max(1, horizontalCells), Math.Max(1, verticalCells), minFillPercent);
                (double t0, double t1) = FilledRun(t, s, Math.Max(1, verticalCells), Math.Max(1, horizontalCells), minFillPercent);

                result.Center = center + horizontal * ((s0 + s1) / 2) + vertical * ((t0 + t1) / 2);
                result.HorizontalAxis = horizontal;
                result.VerticalAxis = vertical;
                result.HorizontalHalfSize = Math.Max(minHorizontalHalfSize, (s1 - s0) / 2);
                result.VerticalHalfSize = Math.Max(minVerticalHalfSize, (t1 - t0) / 2);
                var inside = new List<int>();
                for (int k = 0; k < indices.Count; k++)
                    if (s[k] >= s0 && s[k] <= s1 && t[k] >= t0 && t[k] <= t1)
                        inside.Add(indices[k]);
                indices = inside;
            }
            return result;
        }

        /// <summary>
        /// Bins the points into columns along a and rows along b; returns the bounds along a of the
        /// run of columns filled to at least minFillPercent that holds the column of 0 (or else the
        /// longest such run).
        /// </summary>
        private static (double, double) FilledRun(double[] a, double[] b, int columns, int rows, int minFillPercent)
        {
            double aMin = a.Min(), aMax = a.Max(), bMin = b.Min(), bMax = b.Max();
            double aStep = Math.Max(aMax - aMin, 1e-12) / columns, bStep = Math.Max(bMax - bMin, 1e-12) / rows;
            var filled = new bool[columns, rows];
            for (int k = 0; k < a.Length; k++)
                filled[Math.Min(columns - 1, (int)((a[k] - aMin) / aStep)), Math.Min(rows - 1, (int)((b[k] - bMin) / bStep))] = true;
            var full = new bool[columns];
            for (int c = 0; c < columns; c++)
                full[c] = Enumerable.Range(0, rows).Count(r => filled[c, r]) * 100 >= minFillPercent * rows;

            int zero = Math.Min(columns - 1, Math.Max(0, (int)((0 - aMin) / aStep)));
            int bestStart = zero, bestEnd = zero - 1;
            for (int start = 0; start < columns; start++)
            {
                if (!full[start] || (start > 0 && full[start - 1]))
                    continue;
                int end = start;
                while (end + 1 < columns && full[end + 1])
                    end++;
                bool holdsZero = start <= zero && zero <= end;
                bool bestHoldsZero = bestStart <= zero && zero <= bestEnd;
                if (holdsZero || (!bestHoldsZero && end - start > bestEnd - bestStart))
                {
                    bestStart = start;
                    bestEnd = end;
                }
            }
            if (bestEnd < bestStart)
                return (aMin, aMax);
            return (aMin + bestStart * aStep, aMin + (bestEnd + 1) * aStep);
        }
    }
}
