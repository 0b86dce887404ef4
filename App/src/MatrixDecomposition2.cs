/*
 * Computes Householder QR factorizations of dense matrices in two index conventions. DecomposeQr,
 * ComputeQ and ExtractUpper use zero-based indices. DecomposeQrFull, ComputeQFull and
 * ComputeQrFactors use one-based indices, allocating one extra row and column and leaving index 0
 * unused. A decomposition stores reflector vectors below the diagonal of the matrix, with their
 * scale factors in tau. ComputeQ reads those vectors back, ExtractUpper treats the entries on and
 * above the diagonal as R, and ComputeQrFactors chains the one-based steps on a copy of its input.
 */
using System;

#pragma warning disable ALL

internal sealed class MatrixDecomposition2
{
  public static void DecomposeQr(ref double[,] matrix, int rows, int cols, ref double[] tau)
  {
    int i;
    int limit;
    double[] tmp = new double[1];
    double[] work = new double[1];
    int minDim = 0;
    double t = 0;
    int j = 0;
    int offset = 0;

    if (rows <= 0 | cols <= 0)
    {
      return;
    }
    minDim = Math.Min(rows, cols);
    tmp = new double[cols - 1 + 1];
    work = new double[rows + 1];

    tau = new double[minDim - 1 + 1];
    limit = minDim;
    i = 0;
    for (; i <= limit - 1; i++)
    {
      // The work array is one-based, so offset i-1 maps rows i to rows-1 onto work[1..rows-i]. For
      // example, with i = 2, matrix[2..rows-1, 2] goes to work[1..rows-2], and offset 1-i then
      // copies it back.
      offset = i - 1;
      j = 1;
      for (; j <= rows - i; j++)
      {
        work[j] = matrix[j + offset, i];
      }

      HouseholderReflector.GenerateReflector(ref work, rows - i, ref t);
      tau[i] = t;
      offset = 1 - i;
      j = i;
      for (; j <= rows - 1; j++)
      {
        matrix[j, i] = work[j + offset];
      }

      // The diagonal keeps whatever the generator left in work[1]. Only the scratch copy gets a
      // unit leading element before the reflector is applied to the columns to the right.
      work[1] = 1;
      if (i < cols)
      {
        HouseholderReflector.ApplyReflectorLeft(ref matrix, tau[i], ref work, i, rows - 1, i + 1, cols - 1, ref tmp);
      }
    }
  }

  public static void ComputeQ(ref double[,] qr, int rows, int cols, ref double[] tau, int qColumns, ref double[,] q)
  {
    int i = 0;
    int j = 0;
    int k;
    double[] work;
    int minDim = 0;
    work = new double[1];
    int offset = 0;
    double[] tmp = new double[1];
    k = 0;
    offset = 0;
    if (rows <= 0 | cols <= 0 | qColumns <= 0)
    {
      return;
    }
    minDim = Math.Min(Math.Min(rows, cols), qColumns);
    q = new double[rows - 1 + 1, qColumns - 1 + 1];
    work = new double[rows + 1];
    tmp = new double[qColumns - 1 + 1];
    i = 0;
    for (; i <= rows - 1; i++)
    {
      j = 0;
      for (; j <= qColumns - 1; j++)
      {
        if (i == j)
        {
          q[i, j] = 1;
        }
        else
        {
          q[i, j] = 0;
        }
      }
    }

    // Applying the reflectors to the identity from last to first builds Q = H(0)·H(1)···H(k-1),
    // with k = min(rows, cols, qColumns).
    i = minDim - 1;
    for (; i >= 0; i--)
    {
      offset = i - 1;
      k = 1;
      for (; k <= rows - i; k++)
      {
        work[k] = qr[k + offset, i];
      }

      work[1] = 1;
      HouseholderReflector.ApplyReflectorLeft(ref q, tau[i], ref work, i, rows - 1, 0, qColumns - 1, ref tmp);
    }
  }

  public static void ExtractUpper(ref double[,] qr, int rows, int cols, ref double[,] r)
  {
    int i = 0;
    int minDim = 0;
    int j = 0;
    if (rows <= 0 | cols <= 0)
    {
      return;
    }

    minDim = Math.Min(rows, cols);
    r = new double[rows - 1 + 1, cols - 1 + 1];
    i = 0;
    // These loops zero every entry. The next loop copies rows 0 to minDim-1 on and above the
    // diagonal, so rows past minDim stay zero.
    for (; i <= cols - 1; i++)
    {
      r[0, i] = 0;
    }

    i = 1;
    for (; i <= rows - 1; i++)
    {
      j = 0;
      for (; j <= cols - 1; j++)
      {
        r[i, j] = r[0, j];
      }
    }

    i = 0;
    for (; i <= minDim - 1; i++)
    {
      j = i;
      for (; j <= cols - 1; j++)
      {
        r[i, j] = qr[i, j];
      }
    }
  }

  public static void DecomposeQrFull(ref double[,] matrix, int rows, int cols, ref double[] tau)
  {
    int i;
    int limit;
    double[] tmp = new double[1];
    double[] work = new double[1];
    int count = 0;
    int j = 0;
    double t = 0;
    int offset = 0;
    int minDim = 0;
    minDim = Math.Min(rows, cols);
    tmp = new double[cols + 1];
    work = new double[rows + 1];

    tau = new double[minDim + 1];
    limit = Math.Min(rows, cols);
    i = 1;
    for (; i <= limit; i++)
    {
      // These are the same steps as DecomposeQr over indices 1..rows and 1..cols, so matrix must
      // be at least (rows+1)×(cols+1). For example, with i = 3 in a 5-row matrix, count = 3 covers
      // rows 3 to 5.
      count = rows - i + 1;
      offset = i - 1;
      j = 1;
      for (; j <= count; j++)
      {
        work[j] = matrix[j + offset, i];
      }

      HouseholderReflector.GenerateReflector(ref work, count, ref t);
      tau[i] = t;
      offset = 1 - i;
      j = i;
      for (; j <= rows; j++)
      {
        matrix[j, i] = work[j + offset];
      }

      work[1] = 1;
      if (i < cols)
      {
        HouseholderReflector.ApplyReflectorLeft(ref matrix, tau[i], ref work, i, rows, i + 1, cols, ref tmp);
      }
    }
  }

  public static void ComputeQFull(ref double[,] qr, int rows, int cols, ref double[] tau, int qColumns, ref double[,] q)
  {
    int i = 0;
    int j = 0;
    int offset;
    double[] work;
    int minDim = 0;
    work = new double[1];
    int count = 0;
    double[] tmp = new double[1];
    offset = 0;
    count = 0;
    // On a zero size it returns and leaves q as passed.
    if (rows == 0 | cols == 0 | qColumns == 0)
    {
      return;
    }

    minDim = Math.Min(Math.Min(rows, cols), qColumns);
    q = new double[rows + 1, qColumns + 1];
    work = new double[rows + 1];
    tmp = new double[qColumns + 1];
    i = 1;
    for (; i <= rows; i++)
    {
      j = 1;
      for (; j <= qColumns; j++)
      {
        if (i == j)
        {
          q[i, j] = 1;
        }
        else
        {
          q[i, j] = 0;
        }
      }
    }

    i = minDim;
    for (; i >= 1; i--)
    {
      count = rows - i + 1;
      offset = i - 1;
      j = 1;
      for (; j <= count; j++)
      {
        work[j] = qr[j + offset, i];
      }

      work[1] = 1;
      HouseholderReflector.ApplyReflectorLeft(ref q, tau[i], ref work, i, rows, 1, qColumns, ref tmp);
    }
  }

  public static void ComputeQrFactors(double[,] matrix, int rows, int cols, ref double[,] q, ref double[,] r)
  {
    int i = 0;
    int minDim = 0;
    double[] tau = new double[1];
    int j = 0;
    // Works on a copy, so the caller's matrix keeps its values.
    matrix = (double[,])matrix.Clone();
    minDim = Math.Min(rows, cols);
    // With no columns, q and r are left as passed.
    if (cols <= 0)
    {
      return;
    }

    // Q is square, rows×rows, because ComputeQFull is asked for rows columns.
    q = new double[rows + 1, rows + 1];
    r = new double[rows + 1, cols + 1];
    DecomposeQrFull(ref matrix, rows, cols, ref tau);
    i = 1;
    for (; i <= cols; i++)
    {
      r[1, i] = 0;
    }

    i = 2;
    for (; i <= rows; i++)
    {
      j = 1;
      for (; j <= cols; j++)
      {
        r[i, j] = r[1, j];
      }
    }

    i = 1;
    for (; i <= minDim; i++)
    {
      j = i;
      for (; j <= cols; j++)
      {
        r[i, j] = matrix[i, j];
      }
    }

    ComputeQFull(ref matrix, rows, cols, ref tau, rows, ref q);
  }
}
