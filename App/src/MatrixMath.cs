/*
 * Static helpers for dense double matrices stored as rectangular arrays. Products and inversion go
 * to MatrixOps and matinv, always over the full row and column ranges, while Transpose and Trace
 * are plain loops. FrobeniusNorm is built by chaining Transpose, Multiply and Trace.
 */
using System;
using SharpDX;

/// <summary>
/// Some helper functions for working with matrices.
/// </summary>
internal sealed class MatrixMath
{
  /// <summary>
  /// Returns matrix times point, not a solution of a system: alpha 1 and beta 0 with transpose off,
  /// so ret has one value per matrix row.
  /// </summary>
  public static double[] SolveLinear(double[] point, double[, ] matrix)
  {
    var ret = new double[matrix.GetLength(0)];
    MatrixOps.matrixvectormultiply(ref matrix, 0, matrix.GetLength(0) - 1, 0, matrix.GetLength(1) - 1, false, ref point, 0, point.Length - 1, 1d, ref ret, 0, ret.Length - 1, 0d);
    return ret;
  }

  public static Vector3 TransformPoint(Vector3 point, double[, ] matrix)
  {
    // Convert to double array.
    var pointDouble = new double[3];
    pointDouble[0] = point.X;
    pointDouble[1] = point.Y;
    pointDouble[2] = point.Z;

    var outPoint = new double[3];
    MatrixOps.matrixvectormultiply(ref matrix, 0, matrix.GetLength(0) - 1, 0, matrix.GetLength(1) - 1, false, ref pointDouble, 0, pointDouble.Length - 1, 1d, ref outPoint, 0, outPoint.Length - 1, 0d);

    // The double result is narrowed back to float for SharpDX.
    return new Vector3((float)outPoint[0], (float)outPoint[1], (float)outPoint[2]);
  }

  public static double[, ] Transpose(double[, ] matrix)
  {
    int size = matrix.GetLength(0);
    // Result has the dimensions swapped, so an m×n input gives an n×m output.
    var ret = new double[matrix.GetLength(1), size];
    for (int i = 0; i < size; i++)
    for (int j = 0; j < matrix.GetLength(1); j++)
      ret[j, i] = matrix[i, j];
    return ret;
  }

  public static double[, ] Multiply(double[, ] matrix1, double[, ] matrix2)
  {
    var ret = new double[matrix1.GetLength(0), matrix2.GetLength(1)];
    // Scratch buffer for MatrixOps, sized as the larger dimension of matrix1 plus one.
    var work = new double[Math.Max(matrix1.GetLength(0), matrix1.GetLength(1)) + 1];

    MatrixOps.matrixmatrixmultiply(ref matrix1, 0, matrix1.GetLength(0) - 1, 0, matrix1.GetLength(1) - 1, false,
                              ref matrix2, 0, matrix2.GetLength(0) - 1, 0, matrix2.GetLength(1) - 1, false,
                              1d, ref ret, 0, ret.GetLength(0) - 1, 0, ret.GetLength(1) - 1, 0d, ref work);
    return ret;
  }

  /// <summary>
  /// Sums the diagonal over the row count, so the input is expected to have at least as many
  /// columns as rows.
  /// </summary>
  public static double Trace(double[, ] matrix)
  {
    double ret = 0;
    int size = matrix.GetLength(0);
    for (int i = 0; i < size; i++)
      ret += matrix[i, i];
    return ret;
  }

  public static double FrobeniusNorm(double[, ] matrix)
  {
    // The trace of MᵀM is the sum of all squared entries; for [[1,2],[3,4]] that is 1+4+9+16 = 30,
    // giving about 5.48.
    return Math.Sqrt(Trace(Multiply(Transpose(matrix), matrix)));
  }

  /// <summary>
  /// Hands the matrix by reference to matinv.rmatrixinverse over the leading size×size block, so
  /// the caller's array is replaced in place; the info code and report are not returned.
  /// </summary>
  public static void Normalize(ref double[, ] matrix, int size)
  {
    var rep = new matinv.matinvreport();
    int info = 0;
    matinv.rmatrixinverse(ref matrix, size, ref info, rep);
  }

  /// <summary>
  /// Same as the overload above, with size taken from the row count.
  /// </summary>
  public static void Normalize(ref double[, ] matrix)
  {
    int info = 0;
    var rep = new matinv.matinvreport();
    int size = matrix.GetLength(0);
    matinv.rmatrixinverse(ref matrix, size, ref info, rep);
  }
}
