// Stand-in for the maker's math library (zalleLixMath): a 3D vector of doubles, written from its callers.
using System;

namespace zalleLixMath
{
    /// <summary>
    /// A 3D vector of doubles. The operator | is the dot product and the operator * between two
    /// vectors is the cross product.
    /// </summary>
    [Serializable]
    public struct Vector3d : IEquatable<Vector3d>
    {
        public double X;
        public double Y;
        public double Z;

        public static readonly Vector3d Zero = new Vector3d(0, 0, 0);
        public static readonly Vector3d UnitY = new Vector3d(0, 1, 0);

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double LengthSquared => X * X + Y * Y + Z * Z;

        public double Length => Math.Sqrt(LengthSquared);

        /// <summary>
        /// Returns the unit vector of the same direction; a zero vector stays zero.
        /// </summary>
        public Vector3d Normalize()
        {
            double length = Length;
            return length > 0 ? this / length : this;
        }

        /// <summary>
        /// The angle between this vector and other, in degrees (0 to 180).
        /// </summary>
        public double AngleInDegrees(Vector3d other)
        {
            double cos = (this | other) / (Length * other.Length);
            return Math.Acos(Math.Max(-1, Math.Min(1, cos))) * 180 / Math.PI;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double k) => new Vector3d(a.X * k, a.Y * k, a.Z * k);
        public static Vector3d operator *(double k, Vector3d a) => new Vector3d(a.X * k, a.Y * k, a.Z * k);
        public static Vector3d operator /(Vector3d a, double k) => new Vector3d(a.X / k, a.Y / k, a.Z / k);

        /// <summary>Dot product.</summary>
        public static double operator |(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>Cross product.</summary>
        public static Vector3d operator *(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format("({0}, {1}, {2})", X, Y, Z);
    }
}
