/*
 * Builds a per-pixel table of 2D shifts between ideal pinhole projection and a depth camera's
 * unprojection table. For each grid cell of the unprojection table, the four corners are projected
 * with a pinhole model derived from the fields of view. The shift from each projected corner back
 * to its original pixel is computed. These shifts are then barycentrically interpolated over the
 * two triangles that cover the projected quad, and the results are written into a nullable table.
 * Pixels that no triangle covers stay null. A table can also be built from a ready array, which is
 * copied in.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using zalleLixMath;

namespace velveMex
{
    public sealed class DepthCorrectionShiftsTable : IDepthCorrectionShiftsTable
    {
        /// <summary>
        /// Row-major storage indexed as x + y * Width; null marks a pixel for which no shift was
        /// interpolated.
        /// </summary>
        private readonly Vector2d?[] table;

        /// <summary>
        /// Allocates Width * Height entries, all null, which both public constructors then fill.
        /// </summary>
        private DepthCorrectionShiftsTable(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.table = new Vector2d?[this.Width * this.Height];
        }

        public DepthCorrectionShiftsTable(
            IDepthToCameraSpaceTable depthToCameraSpaceTable,
            double horizontalFieldOfViewDegrees,
            double verticalFieldOfViewDegrees
        )
            : this(depthToCameraSpaceTable.Width, depthToCameraSpaceTable.Height)
        {
            FillTable(depthToCameraSpaceTable, horizontalFieldOfViewDegrees, verticalFieldOfViewDegrees);
        }

        public DepthCorrectionShiftsTable(int width, int height, Vector2d?[] table)
            : this(width, height)
        {
            // The AsArray setter copies into the freshly allocated array. A shorter source leaves
            // the remaining entries null, and a longer one makes Array.Copy throw.
            this.AsArray = table;
        }

        private struct Rect
        {
            public int Left;
            public int Top;
            public int Width;
            public int Height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Expects x in [0, Width) and y in [0, Height); an x past Width still indexes, but it
        /// reads an entry from the next row.
        /// </summary>
        public Vector2d? Get(int x, int y)
        {
            return table[x + y * this.Width];
        }

        /// <summary>
        /// The getter returns the live internal array, so writes through it change this table.
        /// </summary>
        public Vector2d?[] AsArray
        {
            get
            {
                return this.table;
            }
            set
            {
                Array.Copy(value, this.table, value.Length);
            }
        }

        private void FillTable(
            IDepthToCameraSpaceTable depthToCameraSpaceTable,
            double horizontalFieldOfViewDegrees,
            double verticalFieldOfViewDegrees
        )
        {
            var points = depthToCameraSpaceTable.AsArray;
            // kx is the focal length in pixels, Width / (2 tan(hfov / 2)); dividing by 360 yields
            // the half-angle in radians. For example, Width 512 and hfov 90 give tan 45° = 1, so
            // kx = 256.
            var kx = this.Width / (2 * Math.Tan(Math.PI * horizontalFieldOfViewDegrees / 360));
            var ky = this.Height / (2 * Math.Tan(Math.PI * verticalFieldOfViewDegrees / 360));
            this.FillTable(
                points,
                kx, ky,
                new Rect
                {
                    Left = 0,
                    Top = 0,
                    Width = this.Width,
                    Height = this.Height,
                }
            );
        }

        private void FillTable(
            Vector2d[] unprojectTable,
            double kx, double ky,
            Rect rect
        )
        {
            // Center of projection in pixels, for example 256.0 for a width of 512.
            var centerX = this.Width / 2.0;
            var centerY = this.Height / 2.0;

            var bottom = rect.Top + rect.Height - 1;
            var right = rect.Left + rect.Width - 1;
            // Both loops stop one short of the last row and column, because each cell takes its
            // far corners from the next row and column; a W×H table therefore has (W-1)×(H-1)
            // cells.
            for (int row = rect.Top; row < bottom; ++row)
            {
                var tlIdx = row * this.Width + rect.Left;
                var blIdx = tlIdx + this.Width;
                for (int col = rect.Left; col < right; ++col)
                {
                    // Corners are ordered top-left, top-right, bottom-right, bottom-left; the
                    // triangle index triples in Interpolate depend on this order.
                    var quad = new[] { tlIdx, tlIdx + 1, blIdx + 1, blIdx }
                        .Select(i => unprojectTable[i])
                        .ToArray();
                    // A cell with any NaN or infinite corner is skipped, and its pixels stay null
                    // unless a neighboring cell covers them.
                    if (!quad.Any(v => double.IsNaN(v.X) || double.IsInfinity(v.X) || double.IsNaN(v.Y) || double.IsInfinity(v.Y)))
                    {
                        var unprojectedPositions = new[]
                        {
                            new Vector2d(col, row), new Vector2d(col + 1, row),
                            new Vector2d(col + 1, row + 1), new Vector2d(col, row + 1)
                        };
                        // Y is subtracted because camera-space Y grows upward while rows grow
                        // downward; a direction of (0, 0) lands on (centerX, centerY).
                        var projectedPositions = quad
                            .Select(v => new Vector2d(centerX + kx * v.X, centerY - ky * v.Y))
                            .ToArray();
                        // Each shift is the original pixel minus its projected position, so adding
                        // it to a projected position returns to the unprojection grid.
                        var posShift = Enumerable.Range(0, 4)
                            .Select(i => unprojectedPositions[i] - projectedPositions[i])
                            .ToArray();
                        // Shifts are stored at the pixels around the projected positions, not at
                        // the cell's own pixels.
                        Interpolate(projectedPositions, posShift);
                    }

                    ++tlIdx;
                    ++blIdx;
                }
            }
        }

        private void Interpolate(Vector2d[] points, Vector2d[] shifts)
        {
            // The bounding box of the projected quad is widened outward by floor and ceiling, then
            // clamped to the table so that off-image projections cannot index outside it.
            var left = this.ClipX((int)Math.Floor(points.Min(p => p.X)));
            var right = this.ClipX((int)Math.Ceiling(points.Max(p => p.X)));
            var top = this.ClipY((int)Math.Floor(points.Min(p => p.Y)));
            var bottom = this.ClipY((int)Math.Ceiling(points.Max(p => p.Y)));
            for (int row = top; row <= bottom; ++row)
            {
                for (int col = left; col <= right; ++col)
                {
                    // The quad is split into triangle (bottom-left, top-left, top-right) and
                    // triangle (top-right, bottom-right, bottom-left); the second is tried only
                    // when the first does not take the pixel.
                    if (!this.TryInterpolate(col, row, points, shifts, 3, 0, 1))
                    {
                        this.TryInterpolate(col, row, points, shifts, 1, 2, 3);
                    }
                }
            }
        }

        private bool TryInterpolate(int x, int y, Vector2d[] points, Vector2d[] shifts, int i0, int i1, int i2)
        {
            var tableIdx = this.Width * y + x;
            // The first cell that fills a pixel wins, and later covering cells leave it unchanged.
            // Returning true here also stops Interpolate from trying the second triangle.
            if (this.table[tableIdx].HasValue)
            {
                return true;
            }
            var totalSquare = Square(points[i0], points[i1], points[i2]);
            // Triangles with an area of 0.01 square pixels or less are skipped to avoid dividing
            // by a near-zero area.
            if (totalSquare <= 0.01)
            {
                return false;
            }
            var p = new Vector2d(x, y);
            var square0 = Square(p, points[i1], points[i2]);
            var square1 = Square(points[i0], p, points[i2]);
            var square2 = Square(points[i0], points[i1], p);
            // The three sub-areas sum to the total only when p lies inside the triangle or on its
            // edge, within a tolerance of 0.01. For triangle (0,0), (2,0), (0,2) and p = (0.5,
            // 0.5), the sub-areas are 1, 0.5 and 0.5, which sum to the total of 2.
            if (Math.Abs(totalSquare - square0 - square1 - square2) > 0.01)
            {
                return false;
            }
            // Barycentric weights are the area opposite each vertex divided by the total. In the
            // example above they are 0.5, 0.25 and 0.25, so the shift is 0.5·s0 + 0.25·s1 +
            // 0.25·s2.
            this.table[tableIdx] = new Vector2d(
                shifts[i0].X * square0 / totalSquare
                + shifts[i1].X * square1 / totalSquare
                + shifts[i2].X * square2 / totalSquare,
                shifts[i0].Y * square0 / totalSquare
                + shifts[i1].Y * square1 / totalSquare
                + shifts[i2].Y * square2 / totalSquare
            );
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int ClipX(double x)
        {
            // Truncates toward zero and clamps to [0, Width-1]; for a width of 512, -3 becomes 0
            // and 600 becomes 511.
            return Math.Min(this.Width - 1, Math.Max(0, (int)x));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int ClipY(double y)
        {
            return Math.Min(this.Height - 1, Math.Max(0, (int)y));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double Square(Vector2d p1, Vector2d p2, Vector2d p3)
        {
            // Half the absolute cross product of two edges gives the unsigned triangle area, so
            // vertex order does not matter.
            return Math.Abs(0.5 * (
                (p3.X - p2.X) * (p2.Y - p1.Y) -
                (p2.X - p1.X) * (p3.Y - p2.Y)
            ));
        }
    }
}
