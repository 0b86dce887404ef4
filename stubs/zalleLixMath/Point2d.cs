// Stand-in for the maker's math library (zalleLixMath): an integer 2D point, written from its callers.
using System;

namespace zalleLixMath
{
    [Serializable]
    public struct Point2d : IEquatable<Point2d>
    {
        public int X;
        public int Y;

        public Point2d(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static Point2d operator +(Point2d a, Point2d b) => new Point2d(a.X + b.X, a.Y + b.Y);

        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);

        public bool Equals(Point2d other) => this == other;
        public override bool Equals(object obj) => obj is Point2d p && this == p;
        public override int GetHashCode() => X ^ (Y * 397);
        public override string ToString() => string.Format("({0}, {1})", X, Y);
    }
}
