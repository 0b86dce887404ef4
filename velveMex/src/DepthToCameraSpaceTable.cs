/*
 * Stores, for every depth pixel, a camera-space direction given as X and Y per unit of depth. The
 * table is either generated from a pinhole model using the fields of view or supplied as an array.
 * GetSpaceCoordinates bilinearly interpolates the four entries around a subpixel position and
 * scales them by depth to produce a 3D point with Z = -depth. The constructors and Clone copy
 * supplied arrays, while the AsArray getter and Set expose and modify the live storage.
 */
using zalleLixMath;
using System;
using System.Runtime.CompilerServices;

namespace velveMex
{
    public sealed class DepthToCameraSpaceTable : IDepthToCameraSpaceTable
    {
        /// <summary>
        /// Row-major storage, one entry per pixel, indexed as x + y * Width.
        /// </summary>
        private readonly Vector2d[] table;

        private DepthToCameraSpaceTable(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.table = new Vector2d[this.Width * this.Height];
        }

        public DepthToCameraSpaceTable(
            int width,
            int height,
            double horizontalFieldOfViewDegrees,
            double verticalFieldOfViewDegrees
        )
            : this(width, height)
        {
            this.FillDefaultTable(horizontalFieldOfViewDegrees, verticalFieldOfViewDegrees);
        }

        private void FillDefaultTable(double horizontalFieldOfViewDegrees, double verticalFieldOfViewDegrees)
        {
            // recipX equals tan(hfov / 2) / Width. Multiplied by (2x - Width), it gives tan(hfov /
            // 2) · (2x / Width - 1), which runs from -tan(hfov / 2) at x = 0 to just under
            // +tan(hfov / 2) at the right edge.
            var recipX = Math.Tan(horizontalFieldOfViewDegrees * Math.PI / 360) / this.Width;
            var recipY = Math.Tan(verticalFieldOfViewDegrees * Math.PI / 360) / this.Height;
            var i = 0;
            for (var y = 0; y < this.Height; ++y)
            {
                for (var x = 0; x < this.Width; ++x)
                {
                    // With Width 4 and hfov 90, recipX is 0.25, so x = 0, 2 and 3 give -1, 0 and
                    // 0.5. Y has the opposite sign: row 0 is positive and row Height / 2 is 0.
                    this.table[i++] = new Vector2d(recipX * (2 * x - this.Width), recipY * (this.Height - 2 * y));
                }
            }
        }

        public DepthToCameraSpaceTable(int width, int height, Vector2d[] table)
            : this(width, height)
        {
            // The input is cloned, and the AsArray setter then copies that clone into the
            // preallocated array, so the caller's array is never shared with this table.
            this.AsArray = CloneTable(table);
        }

        public IDepthToCameraSpaceTable Clone()
        {
            // Passing the live array to the array constructor copies it, so the clone and the
            // original change independently.
            return new DepthToCameraSpaceTable(this.Width, this.Height, this.table);
        }

        private static Vector2d[] CloneTable(Vector2d[] table)
        {
            if (table == null)
            {
                return null;
            }
            var clonedTable = new Vector2d[table.Length];
            Array.Copy(table, clonedTable, table.Length);
            return clonedTable;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public Vector2d Get(int x, int y)
        {
            return this.table[x + y * this.Width];
        }

        public void Set(int x, int y, Vector2d value)
        {
            this.table[x + y * this.Width] = value;
        }

        public Vector2d[] AsArray
        {
            get
            {
                return this.table;
            }
            set
            {
                // The setter copies element by element into the existing array, so a longer source
                // makes Array.Copy throw.
                Array.Copy(value, this.table, value.Length);
            }
        }

        public Vector3d GetSpaceCoordinates(double x, double y, double depth)
        {
            // Floor and ceiling pick the surrounding pixels. On an integer coordinate both are
            // equal and the entry is returned exactly. Coordinates must stay within [0, Width-1] ×
            // [0, Height-1] so that the ceiling indexes inside the table.
            var xi = (int)Math.Floor(x);
            var yi = (int)Math.Floor(y);
            var xn = (int)Math.Ceiling(x);
            var yn = (int)Math.Ceiling(y);
            var dx = x - xi;
            var dy = y - yi;
            var tablePointTl = Get(xi, yi);
            var tablePointTr = Get(xn, yi);
            var tablePointBl = Get(xi, yn);
            var tablePointBr = Get(xn, yn);
            // For x = 10.25 and y = 5, X is (0.75·T(10,5).X + 0.25·T(11,5).X)·depth. Points at
            // positive depth get negative Z.
            return new Vector3d
            {
                X = UnitSquareBilinearInterpolation(
                    dx,
                    dy,
                    tablePointTl.X,
                    tablePointTr.X,
                    tablePointBl.X,
                    tablePointBr.X
                ) * depth,
                Y = UnitSquareBilinearInterpolation(
                    dx,
                    dy,
                    tablePointTl.Y,
                    tablePointTr.Y,
                    tablePointBl.Y,
                    tablePointBr.Y
                ) * depth,
                Z = -depth,
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double UnitSquareBilinearInterpolation(double x, double y, double f00, double f10, double f01, double f11)
        {
            // The four weights sum to 1, so (0,0) returns f00 and (1,1) returns f11.
            return f00 * (1 - x) * (1 - y) + f10 * x * (1 - y) + f01 * (1 - x) * y + f11 * x * y;
        }
    }
}
