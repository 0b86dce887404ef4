// Stand-in for the maker's math library (zalleLixMath): least-squares fits of lines and planes, written from its callers.
using System;

namespace zalleLixMath
{
    /// <summary>
    /// Ordinary least-squares fits: y = Const + Coeff·x over 2D points, and z = Const + CoeffX·x +
    /// CoeffY·y over 3D points.
    /// </summary>
    public static class LeastSquareRoot
    {
        public struct Result2dY
        {
            public double Const;
            public double Coeff;
        }

        public struct Result3dZ
        {
            public double Const;
            public double CoeffX;
            public double CoeffY;
        }

        /// <summary>
        /// Fits y = Const + Coeff·x to the first count points (all of them when count is negative),
        /// each weighted by weights[i] when weights are given.
        /// </summary>
        public static Result2dY ApplyFor2dY(Vector2d[] points, double[] weights = null, int count = -1)
        {
            if (count < 0)
                count = points.Length;
            double n = 0, sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int i = 0; i < count; i++)
            {
                var p = points[i];
                double w = weights != null ? weights[i] : 1;
                n += w;
                sx += w * p.X;
                sy += w * p.Y;
                sxx += w * p.X * p.X;
                sxy += w * p.X * p.Y;
            }
            double coeff = (n * sxy - sx * sy) / (n * sxx - sx * sx);
            return new Result2dY { Coeff = coeff, Const = (sy - coeff * sx) / n };
        }

        /// <summary>
        /// Fits z = Const + CoeffX·x + CoeffY·y to the first count points (all of them when count is
        /// negative), each weighted by weights[i] when weights are given, solving the 3×3 normal
        /// equations.
        /// </summary>
        public static Result3dZ ApplyFor3dZ(Vector3d[] points, double[] weights = null, int count = -1)
        {
            if (count < 0)
                count = points.Length;
            double n = 0, sx = 0, sy = 0, sz = 0, sxx = 0, sxy = 0, syy = 0, sxz = 0, syz = 0;
            for (int i = 0; i < count; i++)
            {
                var p = points[i];
                double w = weights != null ? weights[i] : 1;
                n += w;
                sx += w * p.X;
                sy += w * p.Y;
                sz += w * p.Z;
                sxx += w * p.X * p.X;
                sxy += w * p.X * p.Y;
                syy += w * p.Y * p.Y;
                sxz += w * p.X * p.Z;
                syz += w * p.Y * p.Z;
            }
            // | n   sx  sy  | |Const |   | sz  |
            // | sx  sxx sxy | |CoeffX| = | sxz |
            // | sy  sxy syy | |CoeffY|   | syz |
            double det = Det3(n, sx, sy, sx, sxx, sxy, sy, sxy, syy);
            return new Result3dZ
            {
                Const = Det3(sz, sx, sy, sxz, sxx, sxy, syz, sxy, syy) / det,
                CoeffX = Det3(n, sz, sy, sx, sxz, sxy, sy, syz, syy) / det,
                CoeffY = Det3(n, sx, sz, sx, sxx, sxz, sy, sxy, syz) / det
            };
        }

        private static double Det3(double a11, double a12, double a13, double a21, double a22, double a23, double a31, double a32, double a33)
        {
            return a11 * (a22 * a33 - a23 * a32) - a12 * (a21 * a33 - a23 * a31) + a13 * (a21 * a32 - a22 * a31);
        }
    }
}
