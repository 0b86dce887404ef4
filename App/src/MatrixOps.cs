using System;

/// <summary>
/// Copy, transpose and multiply on sub-blocks of two-dimensional arrays. Every block is given by
/// its first and last row and column, so the same calls serve arrays indexed from 0 and from 1.
/// </summary>
internal static class MatrixOps
{
	/// <summary>Copies a[is1..is2, js1..js2] into b starting at b[id1, jd1].</summary>
	public static void copymatrix(ref double[,] a, int is1, int is2, int js1, int js2, ref double[,] b, int id1, int id2, int jd1, int jd2)
	{
		for (int i = is1; i <= is2; i++)
		{
			for (int j = js1; j <= js2; j++)
			{
				b[id1 + i - is1, jd1 + j - js1] = a[i, j];
			}
		}
	}

	/// <summary>Transposes the square block a[i1..i2, j1..j2] in place.</summary>
	public static void inplacetranspose(ref double[,] a, int i1, int i2, int j1, int j2, ref double[] work)
	{
		for (int i = 0; i <= i2 - i1; i++)
		{
			for (int j = i + 1; j <= j2 - j1; j++)
			{
				double t = a[i1 + i, j1 + j];
				a[i1 + i, j1 + j] = a[i1 + j, j1 + i];
				a[i1 + j, j1 + i] = t;
			}
		}
	}

	/// <summary>Copies the transpose of a[is1..is2, js1..js2] into b starting at b[id1, jd1].</summary>
	public static void copyandtranspose(ref double[,] a, int is1, int is2, int js1, int js2, ref double[,] b, int id1, int id2, int jd1, int jd2)
	{
		for (int i = is1; i <= is2; i++)
		{
			for (int j = js1; j <= js2; j++)
			{
				b[id1 + j - js1, jd1 + i - is1] = a[i, j];
			}
		}
	}

	/// <summary>
	/// C := alpha * op(A) * op(B) + beta * C on the given blocks, where op transposes when its flag
	/// is set. With beta 0 the old values of C are not read.
	/// </summary>
	public static void matrixmatrixmultiply(ref double[,] a, int ai1, int ai2, int aj1, int aj2, bool transa, ref double[,] b, int bi1, int bi2, int bj1, int bj2, bool transb, double alpha, ref double[,] c, int ci1, int ci2, int cj1, int cj2, double beta, ref double[] work)
	{
		int rows = transa ? aj2 - aj1 + 1 : ai2 - ai1 + 1;
		int inner = transa ? ai2 - ai1 + 1 : aj2 - aj1 + 1;
		int columns = transb ? bi2 - bi1 + 1 : bj2 - bj1 + 1;
		for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < columns; j++)
			{
				double sum = 0;
				for (int k = 0; k < inner; k++)
				{
					double x = transa ? a[ai1 + k, aj1 + i] : a[ai1 + i, aj1 + k];
					double y = transb ? b[bi1 + j, bj1 + k] : b[bi1 + k, bj1 + j];
					sum += x * y;
				}
				c[ci1 + i, cj1 + j] = beta == 0 ? alpha * sum : alpha * sum + beta * c[ci1 + i, cj1 + j];
			}
		}
	}

	/// <summary>
	/// y := alpha * op(A) * x + beta * y on the given ranges, where op transposes when its flag is
	/// set. With beta 0 the old values of y are not read.
	/// </summary>
	public static void matrixvectormultiply(ref double[,] a, int i1, int i2, int j1, int j2, bool trans, ref double[] x, int ix1, int ix2, double alpha, ref double[] y, int iy1, int iy2, double beta)
	{
		int rows = trans ? j2 - j1 + 1 : i2 - i1 + 1;
		int inner = trans ? i2 - i1 + 1 : j2 - j1 + 1;
		for (int i = 0; i < rows; i++)
		{
			double sum = 0;
			for (int k = 0; k < inner; k++)
			{
				sum += (trans ? a[i1 + k, j1 + i] : a[i1 + i, j1 + k]) * x[ix1 + k];
			}
			y[iy1 + i] = beta == 0 ? alpha * sum : alpha * sum + beta * y[iy1 + i];
		}
	}
}
