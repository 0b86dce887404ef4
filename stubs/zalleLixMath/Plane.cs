// Stand-in for the maker's math library (zalleLixMath): a plane n·p + d = 0, written from its callers.
using System;

namespace zalleLixMath
{
    /// <summary>
    /// A plane of the points (x, y, z) with A·x + B·y + C·z + D = 0, that is Normal·p + D = 0.
    /// </summary>
    [Serializable]
    public struct Plane
    {
        public double A;
        public double B;
        public double C;
        public double D;

        public Plane(double a, double b, double c, double d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        /// <summary>
        /// The plane through point with the given normal.
        /// </summary>
        public Plane(Vector3d normal, Vector3d point)
            : this(normal.X, normal.Y, normal.Z, -(normal | point))
        {
        }

        /// <summary>
        /// (A, B, C), not normalized.
        /// </summary>
        public Vector3d Normal => new Vector3d(A, B, C);

        /// <summary>
        /// Normal·p + D: the signed distance of p times the length of Normal.
        /// </summary>
        public double Evaluate(Vector3d p) => (Normal | p) + D;

        /// <summary>
        /// The (unsigned) distance of p from the plane.
        /// </summary>
        public double Distance(Vector3d p) => Math.Abs(Evaluate(p)) / Normal.Length;

        /// <summary>
        /// The orthogonal projection of p onto the plane.
        /// </summary>
        public Vector3d Project(Vector3d p) => p - Normal * (Evaluate(p) / Normal.LengthSquared);

        public override string ToString() => string.Format("{0}·p + {1} = 0", Normal, D);
    }
}
