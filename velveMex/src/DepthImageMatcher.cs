/*
 * Estimates the integer pixel shift that best aligns a source depth image onto a target one by
 * using Nelder-Mead to minimise the mean absolute depth difference over their overlap.
 * MatchByOffset pins both arrays and builds a matcher whose raw pointers are valid only inside
 * that fixed block, which is why the instance is private and never leaves it. Both arrays must
 * hold width·height row-major samples.
 */
using System;
using System.Linq;
using zalleLixMath;

namespace velveMex
{
    public sealed unsafe class DepthImageMatcher
    {
        private readonly short* source;
        private readonly short* target;
        private readonly int width;
        private readonly int height;

        public static unsafe Point2d MatchByOffset(short[] source, short[] target, int width, int height, Point2d maxOffset)
        {
            fixed (short* fsource = source)
            fixed (short* ftarget = target)
            {
                DepthImageMatcher dm = new DepthImageMatcher(fsource, ftarget, width, height);
                return dm.Match(maxOffset);
            }
        }

        private DepthImageMatcher(short* source, short* target, int width, int height)
        {
            this.source = source;
            this.target = target;
            this.width = width;
            this.height = height;
        }

        private Point2d Match(Point2d maxOffset)
        {
            // For maxOffset (4, 3) the starting triangle is (-8, -3), (8, -3), (0, 9), spanning
            // wider than the allowed range.
            Vector2d[] initialSimplex = new[] {
                new Vector2d(-2 * maxOffset.X, -maxOffset.Y),
                new Vector2d(2 * maxOffset.X, -maxOffset.Y),
                new Vector2d(0, 3 * maxOffset.Y),
            };

            var res = NelderMead.Minimize2d(CostFunc, initialSimplex, HasSufficientPrecision).Round();
            // The rounded minimum is clamped to ±maxOffset on each axis; e.g. (6, -1) becomes (4,
            // -1).
            return new Point2d(Math.Min(maxOffset.X, Math.Max(-maxOffset.X, res.X)), Math.Min(maxOffset.Y, Math.Max(-maxOffset.Y, res.Y)));
        }

        private double CostFunc(Vector2d offset)
        {
            Point2d ioffset = offset.Round();
            // Target pixel (x, y) is compared with source pixel (x - ox, y - oy); for ox = 3 the
            // target columns run 3..width-1 and the source columns 0..width-4.
            int xs = Math.Max(0, ioffset.X), xe = width - 1 + Math.Min(0, ioffset.X);
            int ys = Math.Max(0, ioffset.Y), ye = height - 1 + Math.Min(0, ioffset.Y);
            short* ptarget = target + (ys * width + xs);
            short* psource = source + ((ys - ioffset.Y) * width + (xs - ioffset.X));
            // Each compared row is width - |ox| samples long, so skipping |ox| samples puts both
            // pointers at the start of the next row.
            int rowSkip = Math.Abs(ioffset.X);
            double accum = 0;
            int pixelCount = 0;
            for (int y = ys; y <= ye; y++)
            {
                for (int x = xs; x <= xe; x++)
                {
                    short vtarget = *(ptarget++);
                    short vsource = *(psource++);
                    // Zero source samples carry no depth and are left out of the mean; shorts
                    // widen to int before subtracting, so the difference cannot overflow.
                    if (vsource != 0)
                    {
                        accum += Math.Abs(vtarget - vsource);
                        pixelCount++;
                    }
                }
                ptarget += rowSkip;
                psource += rowSkip;
            }
            // With no valid pixels the cost is the largest double, which steers the search away
            // from that offset.
            return pixelCount > 0 ? accum / pixelCount : double.MaxValue;
        }

        private static bool HasSufficientPrecision(Vector2d[] simplex)
        {
            // The search stops once the simplex's bounding box is narrower than half a pixel on
            // both axes.
            const double tolerance = 0.5;
            double dx = simplex.Max(p => p.X) - simplex.Min(p => p.X);
            double dy = simplex.Max(p => p.Y) - simplex.Min(p => p.Y);
            return Math.Max(dx, dy) < tolerance;
        }
    }
}
