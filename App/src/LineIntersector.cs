/*
 * Estimates a single point where a set of 2D lines or 3D rays nearly meet. The first method builds
 * the perpendicular bisector of each pair of input points and averages the pairwise bisector
 * intersections. The other two methods each solve a small least-squares system instead, one for 2D
 * line equations and one for 3D rays.
 */
using System.Collections.Generic;
using System.Linq;
using SharpDX;

static class LineIntersector {
    public static Vector2? FindIntersectionCentroid(IReadOnlyCollection<Vector2> v, float k) {

        // Every ordered pair is visited, so each bisector appears twice. Pairs closer than k,
        // including each point with itself when k > 0, yield null and are dropped.
        var splits = v
            .SelectMany(u => v.Select(t => GetLineNormal(u, t, k)))
            .Where(h => h.HasValue)
            .Select(m => m.Value)
            .ToList();

        // Bisectors are paired with every other bisector and with themselves. Points on a common
        // circle give bisectors that meet at its centre.
        var points = splits
            .SelectMany(u => splits.Select(t => LineEquation.Intersect(u, t)))
            .Where(n => n.HasValue)
            .Select(o => o.Value)
            .ToList();

        if(points.Count == 0)
            return null;

        // Each point is divided by the count before adding, so the sum is already the mean.
        return points.Aggregate(Vector2.Zero, (u, t) => u += t / points.Count);
    }

    private static LineEquation? GetLineNormal(Vector2 a, Vector2 b, float k) {
        var diff = b - a;

        if(diff.Length() < k)
            return null;

        var mid = 0.5f * (a + b);
        // Rotating diff by 90 degrees gives a perpendicular direction. For a=(0,0) and b=(2,0),
        // mid=(1,0) and normal=(0,2), so the line is x=1.
        var normal = new Vector2(-diff.Y, diff.X);

        return LineEquation.FromPointAndDirection(mid, normal);
    }

    public static Vector2? SolveLeastSquares(IReadOnlyCollection<LineEquation> lines) {
        var sumAB = lines.Sum(l => l.A * l.B);
        var sumAA = lines.Sum(l => l.A * l.A);

        // The normal equations for minimizing Σ(A·x + B·y + C)² are [ΣAA ΣAB; ΣAB ΣBB]·p = −[ΣAC;
        // ΣBC], and d is their determinant. It is zero for an empty set or when all lines are
        // parallel.
        var d = sumAA * lines.Sum(l => l.B * l.B) - sumAB * sumAB;

        if(MathUtil.IsZero(d))
            return null;

        // Cramer's rule gives the x and y of the solution.
        var dd = (lines.Sum(l => l.B * l.C) * lines.Sum(l => l.A * l.B) - lines.Sum(l => l.A * l.C) * lines.Sum(l => l.B * l.B)) / d;
        var d_ = (lines.Sum(l => l.A * l.C) * lines.Sum(l => l.A * l.B) - lines.Sum(l => l.B * l.C) * lines.Sum(l => l.A * l.A)) / d;

        return new Vector2(dd, d_);
    }


    public static Vector3? SolveLeastSquares(IReadOnlyCollection<Ray> rays) {
        // Unit directions make I − d·dᵀ the projector onto each ray's perpendicular plane. The
        // rays are treated as infinite lines.
        var directions = rays.Select(r => Vector3.Normalize(r.Direction)).ToList();

        var norms = directions.Sum(l => l.Y * l.Y + l.Z * l.Z);
        var xDir = directions.Sum(l => -l.X * l.Y);
        var xZ = directions.Sum(l => -l.X * l.Z);

        var yX = directions.Sum(l => -l.Y * l.X);
        var yNorm = directions.Sum(l => l.X * l.X + l.Z * l.Z);
        var yZ = directions.Sum(l => -l.Y * l.Z);

        var zX = directions.Sum(l => -l.Z * l.X);
        var zY = directions.Sum(l => -l.Z * l.Y);
        var zNorm = directions.Sum(l => l.X * l.X + l.Y * l.Y);

        // The matrix is Σ(I − d·dᵀ); the right-hand vector below is Σ(I − d·dᵀ)·position.
        var matrix = new Matrix3x3(
            norms, xDir, xZ,
            yX, yNorm, yZ,
            zX, zY, zNorm
        );

        var sumX = rays.Select(r => r.Position)
            .Zip(directions, (position, direction) => (position, direction))
            .Sum(h => h.position.X * (h.direction.Y * h.direction.Y + h.direction.Z * h.direction.Z) - h.direction.X * (h.direction.Y * h.position.Y + h.direction.Z * h.position.Z));

        var sumY = rays.Select(r => r.Position)
            .Zip(directions, (position, direction) => (position, direction))
            .Sum(h => h.position.Y * (h.direction.X * h.direction.X + h.direction.Z * h.direction.Z) - h.direction.Y * (h.direction.X * h.position.X + h.direction.Z * h.position.Z));

        var sumZ = rays.Select(r => r.Position)
            .Zip(directions, (position, direction) => (position, direction))
            .Sum(h => h.position.Z * (h.direction.X * h.direction.X + h.direction.Y * h.direction.Y) - h.direction.Z * (h.direction.X * h.position.X + h.direction.Y * h.position.Y));

        var vect = new Vector3(sumX, sumY, sumZ);

        // The determinant is zero when there are no rays or all are parallel.
        if(MathUtil.IsZero(matrix.Determinant()))
            return null;

        var inverse = Matrix3x3.Invert(matrix);

        return new Vector3(Vector3.Dot(inverse.Row1, vect), Vector3.Dot(inverse.Row2, vect), Vector3.Dot(inverse.Row3, vect));
    }
}
