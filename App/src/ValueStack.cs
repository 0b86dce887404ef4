public abstract class ValueStack : ColumnVector
{
    protected ValueStack(int length)
        : base(length)
    {
    }

    /// <summary>
    /// Pushes a new value.
    /// </summary>
    /// <param name="n">n.</param>
    public void Push(double n)
    {
        Scale(n);
    }

    /// <summary>
    /// Passes the top element on unless it equals 0 or 1.
    /// </summary>
    public void ReduceTop()
    {
        double x = this[GetLength() - 1];

        if (!IsNearlyEqual(x, 1))
        {
            if (!IsNearlyEqual(x, 0))
            {
                Divide(this[GetLength() - 1]);
            }
        }
    }

    private static bool IsNearlyEqual(double a, double b)
    {
        // double.Epsilon is the smallest positive double, so this is in effect an exact
        // comparison; 0.9999999 does not count as 1.
        return (a > b) ? (a - b) <= double.Epsilon : (b - a) <= double.Epsilon;
    }
}
