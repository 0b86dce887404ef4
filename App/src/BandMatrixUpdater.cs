/// <summary>
/// Works on the Hermitian matrix held in one triangle (upper or lower, chosen by isUpper) of the
/// square block from row and column i1 to i2 of matrix. The vectors x, y and work are indexed from
/// 1, so vector element k corresponds to matrix row or column i1 + k - 1. ComputeBandedProduct sets
/// y to alpha times the matrix times x, rebuilding the unstored triangle from conjugates.
/// UpdateBandedMatrix adds alpha·x·yᴴ + conj(alpha)·y·xᴴ to the stored triangle only.
/// </summary>
public sealed class BandMatrixUpdater
{
    public static void ComputeBandedProduct(ComplexNumber[,] matrix, bool isUpper, int i1, int i2, ComplexNumber[] x, ComplexNumber alpha, ref ComplexNumber[] y)
    {
        // With i1 = 3 and i2 = 5, n is 3 and matrix rows 3..5 map to x[1..3] and y[1..3]. Index 0
        // is never touched. When n ≤ 0, y is left unchanged.
        int n = i2 - i1 + 1;
        if (n <= 0)
            return;

        // Overwrites y with the diagonal terms first, so earlier contents of y do not matter.
        for (int i = i1; i <= i2; i++)
            y[i - i1 + 1] = matrix[i, i] * x[i - i1 + 1];

        if (isUpper)
        {
            // For each stored entry a(i, c) with c > i, its conjugate is added into y at c's
            // position (the lower triangle), and a(i, c)·x is added into y at i's position. The
            // shift maps vector index j to column j + shift, which covers i+1..i2.
            for (int i = i1; i <= i2 - 1; i++)
            {
                ComplexNumber value = x[i - i1 + 1];
                int from = i - i1 + 2;
                int shift = i + 1 - from;
                for (int j = from; j <= n; j++)
                    y[j] = y[j] + value * RandomSource.ComplexConjugate(matrix[i, j + shift]);

                value = (ComplexNumber)0.0;
                for (int j = from; j <= n; j++)
                    value += x[j] * matrix[i, j + shift];

                y[i - i1 + 1] = y[i - i1 + 1] + value;
            }
        }
        else
        {
            // Lower case: row i holds columns i1..i-1 (vector index 1..i-i1). Each entry adds to y
            // at row i, and its conjugate adds to y at the column's position.
            for (int i = i1 + 1; i <= i2; i++)
            {
                int to = i - i1;
                int shift = i1 - 1;
                ComplexNumber value = (ComplexNumber)0.0;
                for (int j = 1; j <= to; j++)
                    value += x[j] * matrix[i, j + shift];

                y[i - i1 + 1] = y[i - i1 + 1] + value;

                value = x[i - i1 + 1];
                for (int j = 1; j <= to; j++)
                    y[j] = y[j] + value * RandomSource.ComplexConjugate(matrix[i, j + shift]);
            }
        }

        // alpha is applied only once, after the whole product has been summed.
        for (int j = 1; j <= n; j++)
            y[j] = alpha * y[j];
    }

    /// <summary>
    /// work needs at least n + 1 entries and is used as scratch space for one row at a time.
    /// </summary>
    public static void UpdateBandedMatrix(ref ComplexNumber[,] matrix, bool isUpper, int i1, int i2, ComplexNumber[] x, ComplexNumber[] y, ref ComplexNumber[] work, ComplexNumber alpha)
    {
        if (isUpper)
        {
            for (int i = i1; i <= i2; i++)
            {
                // In the upper case, row i covers columns i..i2. For i1 = 3, i2 = 5 and i = 4,
                // from is 2 and to is 3, so work[2..3] updates columns 4..5.
                int from = i + 1 - i1;
                int to = i2 - i1 + 1;

                ComplexNumber value = alpha * x[i + 1 - i1];
                for (int j = from; j <= to; j++)
                    work[j] = value * RandomSource.ComplexConjugate(y[j]);

                value = RandomSource.ComplexConjugate(alpha) * y[i + 1 - i1];
                for (int j = from; j <= to; j++)
                    work[j] = work[j] + value * RandomSource.ComplexConjugate(x[j]);

                // The offset is 1 - i1, which maps column j back to work index j - i1 + 1.
                int offset = from - i;
                for (int j = i; j <= i2; j++)
                    matrix[i, j] = matrix[i, j] + work[j + offset];
            }

            return;
        }

        // In the lower case, row i covers columns i1..i, so work runs from 1 to i - i1 + 1.
        for (int i = i1; i <= i2; i++)
        {
            int from = 1;
            int to = i + 1 - i1;

            ComplexNumber value = alpha * x[i + 1 - i1];
            for (int j = from; j <= to; j++)
                work[j] = value * RandomSource.ComplexConjugate(y[j]);

            value = RandomSource.ComplexConjugate(alpha) * y[i + 1 - i1];
            for (int j = from; j <= to; j++)
                work[j] = work[j] + value * RandomSource.ComplexConjugate(x[j]);

            int offset = from - i1;
            for (int j = i1; j <= i; j++)
                matrix[i, j] = matrix[i, j] + work[j + offset];
        }
    }
}
