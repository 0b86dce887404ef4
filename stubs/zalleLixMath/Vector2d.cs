// Stand-in for the maker's math library (zalleLixMath): a 2D vector of doubles, written from its callers.
using System;

namespace zalleLixMath
{
    [Serializable]
    public struct Vector2d : IEquatable<Vector2d>
    {
        public double X;
        public double Y;

        public static readonly Vector2d Zero = new Vector2d(0, 0);

        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double Length => Math.Sqrt(X * X + Y * Y);

        /// <summary>
        /// Rounds both coordinates to the nearest integers.
        /// </summary>
        public Point2d Round() => new Point2d((int)Math.Round(X), (int)Math.Round(Y));

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Vector2d operator -(Vector2d a) => new Vector2d(-a.X, -a.Y);
        public static Vector2d operator *(Vector2d a, double k) => new Vector2d(a.X * k, a.Y * k);
        public static Vector2d operator *(double k, Vector2d a) => new Vector2d(a.X * k, a.Y * k);
        public static Vector2d operator /(Vector2d a, double k) => new Vector2d(a.X / k, a.Y / k);

        /// <summary>Dot product.</summary>
        public static double operator |(Vector2d a, Vector2d b) => a.X * b.X + a.Y * b.Y;

        public static bool operator ==(Vector2d a, Vector2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2d a, Vector2d b) => !(a == b);

        public bool Equals(Vector2d other) => this == other;
        public override bool Equals(object obj) => obj is Vector2d v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() => string.Format("({0}, {1})", X, Y);
    }
}
