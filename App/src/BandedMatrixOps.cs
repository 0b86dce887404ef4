/// <summary>
/// Computes y = alpha·A·x and applies the rank-two update A += alpha·(x·yᵀ + y·xᵀ) for the square
/// block of a symmetric matrix spanning rows and columns i1..i2. Each operation reads or writes
/// only the upper or only the lower triangle of that block. The matrix takes absolute indices,
/// while x, y and t take 1-based indices relative to i1: entry k belongs to row i1+k-1, and index 0
/// is never used.
/// </summary>
public sealed class BandedMatrixOps
{
    public static void SymmetricBandMultiply(double[,] matrix, bool isUpper, int i1, int i2, double[] x, double alpha, ref double[] y)
    {
        int n = i2 - i1 + 1;
        if (n <= 0)
        {
            return;
        }
        for (int i = i1; i <= i2; i++)
        {
            // The diagonal goes in first, so each stored off-diagonal entry can then be added
            // twice: once for its own row and once for its mirrored column.
            y[i - i1 + 1] = matrix[i, i] * x[i - i1 + 1];
        }
        if (isUpper)
        {
            for (int i = i1; i <= i2 - 1; i++)
            {
                double v = x[i - i1 + 1];
                int from = i - i1 + 2;
                int to = n;
                // shift maps relative index j to column j+i1-1; e.g. i1=2, i=2 gives from=2,
                // shift=1, so the loop reads matrix[2,3..i2].
                int shift = i + 1 - from;
                for (int j = from; j <= to; j++)
                {
                    y[j] = y[j] + v * matrix[i, j + shift];
                }
                from = i - i1 + 2;
                to = n;
                shift = i + 1 - from;
                v = 0.0;
                for (int j = from; j <= to; j++)
                {
                    v += x[j] * matrix[i, j + shift];
                }
                y[i - i1 + 1] = y[i - i1 + 1] + v;
            }
        }
        else
        {
            for (int i = i1 + 1; i <= i2; i++)
            {
                int from = 1;
                int to = i - i1;
                int shift = i1 - from;
                double v = 0.0;
                // Row i's entries in columns i1..i-1 give its dot product with x and, by symmetry,
                // also add to the earlier y entries in the second loop.
                for (int j = from; j <= to; j++)
                {
                    v += x[j] * matrix[i, j + shift];
                }
                y[i - i1 + 1] = y[i - i1 + 1] + v;
                v = x[i - i1 + 1];
                from = 1;
                to = i - i1;
                shift = i1 - from;
                for (int j = from; j <= to; j++)
                {
                    y[j] = y[j] + v * matrix[i, j + shift];
                }
            }
        }
        for (int j = 1; j <= n; j++)
        {
            y[j] = alpha * y[j];
        }
    }

    public static void RankTwoUpdate(ref double[,] matrix, bool isUpper, int i1, int i2, double[] x, double[] y, ref double[] t, double alpha)
    {
        int from = 0;
        int to = 0;
        int shift = 0;
        double v = 0.0;
        if (isUpper)
        {
            for (int i = i1; i <= i2; i++)
            {
                from = i + 1 - i1;
                to = i2 - i1 + 1;
                v = x[i + 1 - i1];
                // t[j] becomes alpha·(x_i·y_j + y_i·x_j) from the diagonal to the end of the
                // block, so the diagonal gets 2·alpha·x_i·y_i; t needs room up to index i2-i1+1.
                for (int j = from; j <= to; j++)
                {
                    t[j] = v * y[j];
                }
                v = y[i + 1 - i1];
                for (int j = from; j <= to; j++)
                {
                    t[j] = t[j] + v * x[j];
                }
                for (int j = from; j <= to; j++)
                {
                    t[j] = alpha * t[j];
                }
                // shift equals 1-i1; e.g. i1=3, i=4 gives from=2 and updates matrix[4,4..i2] from
                // t[2..].
                shift = from - i;
                for (int j = i; j <= i2; j++)
                {
                    matrix[i, j] = matrix[i, j] + t[j + shift];
                }
            }
            return;
        }
        for (int i = i1; i <= i2; i++)
        {
            from = 1;
            to = i + 1 - i1;
            v = x[i + 1 - i1];
            for (int j = from; j <= to; j++)
            {
                t[j] = v * y[j];
            }
            v = y[i + 1 - i1];
            for (int j = from; j <= to; j++)
            {
                t[j] = t[j] + v * x[j];
            }
            for (int j = from; j <= to; j++)
            {
                t[j] = alpha * t[j];
            }
            shift = from - i1;
            for (int j = i1; j <= i; j++)
            {
                matrix[i, j] = matrix[i, j] + t[j + shift];
            }
        }
    }
}
