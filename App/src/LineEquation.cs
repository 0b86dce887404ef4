internal struct LineEquation
{
    public float A;

    public float B;

    public float C;

    public LineEquation(float a, float b, float c)
    {
        A = a;
        B = b;
        C = c;
    }

    /// <summary>
    /// Builds the line Ax + By + C = 0, where (A, B) = (-dy, dx) is the direction's normal. For
    /// example, point (1,2) with direction (1,0) gives A=0, B=1, C=-2, which is the line y = 2.
    /// </summary>
    public static LineEquation FromPointAndDirection(SharpDX.Vector2 point, SharpDX.Vector2 direction)
    {
        float b = 0f;
        float c = 0f;
        float a = -direction.Y;
        float directionX = direction.X;
        b = directionX;
        float offset = -(a * point.X + b * point.Y);
        c = offset;
        return new LineEquation(a, b, c);
    }

    /// <summary>
    /// Identical points give a zero direction and A = B = C = 0, and Intersect with that line
    /// always returns null.
    /// </summary>
    public static LineEquation FromTwoPoints(SharpDX.Vector2 first, SharpDX.Vector2 second)
    {
        return FromPointAndDirection(first, second - first);
    }

    /// <summary>
    /// Solves the two line equations by Cramer's rule. Returns null when the determinant is near
    /// zero, which happens for parallel or identical lines. For example, y = 2 (0,1,-2) meets x = 3
    /// (1,0,-3) at (3,2).
    /// </summary>
    public static SharpDX.Vector2? Intersect(LineEquation first, LineEquation second)
    {
        float y = 0f;
        float determinant = second.B * first.A - first.B * second.A;
        if (SharpDX.MathUtil.IsZero(determinant))
        {
            return null;
        }
        float x = (first.B * second.C - second.B * first.C) / determinant;
        float intersectionY = (second.A * first.C - first.A * second.C) / determinant;
        y = intersectionY;
        return new SharpDX.Vector2(x, y);
    }
}
