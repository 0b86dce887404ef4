// Stand-in for the maker's math library (zalleLixMath): a rotation quaternion of doubles, written from its callers.
using System;

namespace zalleLixMath
{
    /// <summary>
    /// A quaternion W + Xi + Yj + Zk. The product a * b applies b first, then a; a unit quaternion q
    /// rotates v as q·v·q*.
    /// </summary>
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public double W;
        public double X;
        public double Y;
        public double Z;

        public static readonly Quaternion Identity = new Quaternion(1, 0, 0, 0);

        public Quaternion(double w, double x, double y, double z)
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }

        public double Length => Math.Sqrt(W * W + X * X + Y * Y + Z * Z);

        /// <summary>
        /// Returns the unit quaternion of the same direction; a zero quaternion stays zero.
        /// </summary>
        public Quaternion Normalize()
        {
            double length = Length;
            return length > 0 ? new Quaternion(W / length, X / length, Y / length, Z / length) : this;
        }

        public Quaternion Conjugate() => new Quaternion(W, -X, -Y, -Z);

        /// <summary>
        /// Rotates v by this (unit) quaternion.
        /// </summary>
        public Vector3d Rotate(Vector3d v)
        {
            var r = this * new Quaternion(0, v.X, v.Y, v.Z) * Conjugate();
            return new Vector3d(r.X, r.Y, r.Z);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z,
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
            a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W);

        public static bool operator ==(Quaternion a, Quaternion b) => a.W == b.W && a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion other) => this == other;
        public override bool Equals(object obj) => obj is Quaternion q && this == q;
        public override int GetHashCode() => W.GetHashCode() ^ (X.GetHashCode() * 397) ^ (Y.GetHashCode() * 7919) ^ (Z.GetHashCode() * 104729);
        public override string ToString() => string.Format("({0}; {1}, {2}, {3})", W, X, Y, Z);
    }
}
