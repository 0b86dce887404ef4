using System;

/// <summary>
/// Reduction of a matrix to bidiagonal form, A = Q * B * P^T, by Householder reflections, and the
/// unpacking of Q, P^T and the diagonals of B. These methods index from 0; their OneBased forms do
/// the same on arrays indexed from 1 (row and column 0 unused).
/// For rows >= columns B is upper bidiagonal: reflector H(i) is kept below the diagonal of column
/// i and G(i) right of the superdiagonal of row i. Otherwise B is lower bidiagonal: G(i) is kept
/// right of the diagonal of row i and H(i) below the subdiagonal of column i.
/// </summary>
internal static class BidiagonalHelpers
{
	/// <summary>Reduces a (m x n) in place; tauq and taup receive the reflector scales.</summary>
	public static void Reduce(ref double[,] a, int m, int n, ref double[] tauq, ref double[] taup)
	{
		if (m <= 0 | n <= 0)
		{
			return;
		}
		int minMn = Math.Min(m, n);
		double[] t = new double[Math.Max(m, n) + 1];
		double[] work = new double[Math.Max(m, n) + 1];
		double tau = 0;
		tauq = new double[minMn];
		taup = new double[minMn];
		for (int i = 0; i < minMn; i++)
		{
			if (m >= n)
			{
				// H(i) clears column i below the diagonal.
				for (int j = 1; j <= m - i; j++)
				{
					t[j] = a[i + j - 1, i];
				}
				HouseholderReflector.GenerateReflector(ref t, m - i, ref tau);
				tauq[i] = tau;
				for (int j = 1; j <= m - i; j++)
				{
					a[i + j - 1, i] = t[j];
				}
				t[1] = 1;
				HouseholderReflector.ApplyReflectorLeft(ref a, tau, ref t, i, m - 1, i + 1, n - 1, ref work);
				taup[i] = 0;
				if (i < n - 1)
				{
					// G(i) clears row i right of the superdiagonal.
					for (int j = 1; j <= n - 1 - i; j++)
					{
						t[j] = a[i, i + j];
					}
					HouseholderReflector.GenerateReflector(ref t, n - 1 - i, ref tau);
					taup[i] = tau;
					for (int j = 1; j <= n - 1 - i; j++)
					{
						a[i, i + j] = t[j];
					}
					t[1] = 1;
					HouseholderReflector.ApplyReflectorRight(ref a, tau, ref t, i + 1, m - 1, i + 1, n - 1, ref work);
				}
			}
			else
			{
				// G(i) clears row i right of the diagonal.
				for (int j = 1; j <= n - i; j++)
				{
					t[j] = a[i, i + j - 1];
				}
				HouseholderReflector.GenerateReflector(ref t, n - i, ref tau);
				taup[i] = tau;
				for (int j = 1; j <= n - i; j++)
				{
					a[i, i + j - 1] = t[j];
				}
				t[1] = 1;
				HouseholderReflector.ApplyReflectorRight(ref a, tau, ref t, i + 1, m - 1, i, n - 1, ref work);
				tauq[i] = 0;
				if (i < m - 1)
				{
					// H(i) clears column i below the subdiagonal.
					for (int j = 1; j <= m - 1 - i; j++)
					{
						t[j] = a[i + j, i];
					}
					HouseholderReflector.GenerateReflector(ref t, m - 1 - i, ref tau);
					tauq[i] = tau;
					for (int j = 1; j <= m - 1 - i; j++)
					{
						a[i + j, i] = t[j];
					}
					t[1] = 1;
					HouseholderReflector.ApplyReflectorLeft(ref a, tau, ref t, i + 1, m - 1, i + 1, n - 1, ref work);
				}
			}
		}
	}

	/// <summary>Unpacks the first qColumns columns of Q (m x m) into q.</summary>
	public static void UnpackQ(ref double[,] qp, int m, int n, ref double[] tauq, int qColumns, ref double[,] q)
	{
		if (m == 0 | n == 0 | qColumns == 0)
		{
			return;
		}
		double[,] full = BuildQ(qp, m, n, tauq);
		q = new double[m, qColumns];
		MatrixOps.copymatrix(ref full, 0, m - 1, 0, qColumns - 1, ref q, 0, m - 1, 0, qColumns - 1);
	}

	/// <summary>
	/// Multiplies z (zRows x zColumns) by Q: z*Q or z*Q^T from the right, Q*z or Q^T*z from the left.
	/// </summary>
	public static void MultiplyByQ(ref double[,] qp, int m, int n, ref double[] tauq, ref double[,] z, int zRows, int zColumns, bool fromTheRight, bool doTranspose)
	{
		if (m <= 0 | n <= 0 | zRows <= 0 | zColumns <= 0)
		{
			return;
		}
		Multiply(BuildQ(qp, m, n, tauq), m, ref z, zRows, zColumns, fromTheRight, doTranspose);
	}

	/// <summary>Unpacks the first ptRows rows of P^T (n x n) into pt.</summary>
	public static void UnpackPt(ref double[,] qp, int m, int n, ref double[] taup, int ptRows, ref double[,] pt)
	{
		if (m == 0 | n == 0 | ptRows == 0)
		{
			return;
		}
		double[,] full = BuildP(qp, m, n, taup);
		pt = new double[ptRows, n];
		MatrixOps.copyandtranspose(ref full, 0, n - 1, 0, ptRows - 1, ref pt, 0, ptRows - 1, 0, n - 1);
	}

	/// <summary>
	/// Multiplies z (zRows x zColumns) by P: z*P or z*P^T from the right, P*z or P^T*z from the left.
	/// </summary>
	public static void MultiplyByP(ref double[,] qp, int m, int n, ref double[] taup, ref double[,] z, int zRows, int zColumns, bool fromTheRight, bool doTranspose)
	{
		if (m <= 0 | n <= 0 | zRows <= 0 | zColumns <= 0)
		{
			return;
		}
		Multiply(BuildP(qp, m, n, taup), n, ref z, zRows, zColumns, fromTheRight, doTranspose);
	}

	/// <summary>Takes the diagonal d and the off-diagonal e of B; isUpper tells which side e is on.</summary>
	public static void UnpackDiagonals(ref double[,] b, int m, int n, ref bool isUpper, ref double[] d, ref double[] e)
	{
		isUpper = m >= n;
		if (m <= 0 | n <= 0)
		{
			return;
		}
		int minMn = Math.Min(m, n);
		d = new double[minMn];
		e = new double[minMn];
		for (int i = 0; i < minMn; i++)
		{
			d[i] = b[i, i];
			if (i < minMn - 1)
			{
				e[i] = isUpper ? b[i, i + 1] : b[i + 1, i];
			}
		}
	}

	public static void ReduceOneBased(ref double[,] a, int m, int n, ref double[] tauq, ref double[] taup)
	{
		if (m <= 0 | n <= 0)
		{
			return;
		}
		double[,] a0 = ToZeroBased(a, m, n);
		double[] tauq0 = new double[0];
		double[] taup0 = new double[0];
		Reduce(ref a0, m, n, ref tauq0, ref taup0);
		MatrixOps.copymatrix(ref a0, 0, m - 1, 0, n - 1, ref a, 1, m, 1, n);
		tauq = ToOneBased(tauq0);
		taup = ToOneBased(taup0);
	}

	public static void UnpackQOneBased(ref double[,] qp, int m, int n, ref double[] tauq, int qColumns, ref double[,] q)
	{
		if (m == 0 | n == 0 | qColumns == 0)
		{
			return;
		}
		double[,] qp0 = ToZeroBased(qp, m, n);
		double[] tauq0 = ToZeroBased(tauq, Math.Min(m, n));
		double[,] q0 = new double[0, 0];
		UnpackQ(ref qp0, m, n, ref tauq0, qColumns, ref q0);
		q = ToOneBased(q0, m, qColumns);
	}

	public static void MultiplyByQOneBased(ref double[,] qp, int m, int n, ref double[] tauq, ref double[,] z, int zRows, int zColumns, bool fromTheRight, bool doTranspose)
	{
		if (m <= 0 | n <= 0 | zRows <= 0 | zColumns <= 0)
		{
			return;
		}
		double[,] qp0 = ToZeroBased(qp, m, n);
		double[] tauq0 = ToZeroBased(tauq, Math.Min(m, n));
		double[,] z0 = ToZeroBased(z, zRows, zColumns);
		MultiplyByQ(ref qp0, m, n, ref tauq0, ref z0, zRows, zColumns, fromTheRight, doTranspose);
		MatrixOps.copymatrix(ref z0, 0, zRows - 1, 0, zColumns - 1, ref z, 1, zRows, 1, zColumns);
	}

	public static void UnpackPtOneBased(ref double[,] qp, int m, int n, ref double[] taup, int ptRows, ref double[,] pt)
	{
		if (m == 0 | n == 0 | ptRows == 0)
		{
			return;
		}
		double[,] qp0 = ToZeroBased(qp, m, n);
		double[] taup0 = ToZeroBased(taup, Math.Min(m, n));
		double[,] pt0 = new double[0, 0];
		UnpackPt(ref qp0, m, n, ref taup0, ptRows, ref pt0);
		pt = ToOneBased(pt0, ptRows, n);
	}

	public static void MultiplyByPOneBased(ref double[,] qp, int m, int n, ref double[] taup, ref double[,] z, int zRows, int zColumns, bool fromTheRight, bool doTranspose)
	{
		if (m <= 0 | n <= 0 | zRows <= 0 | zColumns <= 0)
		{
			return;
		}
		double[,] qp0 = ToZeroBased(qp, m, n);
		double[] taup0 = ToZeroBased(taup, Math.Min(m, n));
		double[,] z0 = ToZeroBased(z, zRows, zColumns);
		MultiplyByP(ref qp0, m, n, ref taup0, ref z0, zRows, zColumns, fromTheRight, doTranspose);
		MatrixOps.copymatrix(ref z0, 0, zRows - 1, 0, zColumns - 1, ref z, 1, zRows, 1, zColumns);
	}

	public static void UnpackDiagonalsOneBased(ref double[,] b, int m, int n, ref bool isUpper, ref double[] d, ref double[] e)
	{
		isUpper = m >= n;
		if (m <= 0 | n <= 0)
		{
			return;
		}
		double[,] b0 = ToZeroBased(b, m, n);
		double[] d0 = new double[0];
		double[] e0 = new double[0];
		UnpackDiagonals(ref b0, m, n, ref isUpper, ref d0, ref e0);
		d = ToOneBased(d0);
		e = ToOneBased(e0);
	}

	// Q = H(0) * H(1) * ..., built by applying the reflectors to the identity, last one first.
	private static double[,] BuildQ(double[,] qp, int m, int n, double[] tauq)
	{
		double[,] q = Identity(m);
		double[] v = new double[m + 1];
		double[] work = new double[m + 1];
		int first = m >= n ? 0 : 1;
		for (int i = Math.Min(m, n) - 1; i >= 0; i--)
		{
			int length = m - i - first;
			v[1] = 1;
			for (int j = 2; j <= length; j++)
			{
				v[j] = qp[i + first + j - 1, i];
			}
			HouseholderReflector.ApplyReflectorLeft(ref q, tauq[i], ref v, i + first, m - 1, 0, m - 1, ref work);
		}
		return q;
	}

	// P = G(0) * G(1) * ..., built the same way.
	private static double[,] BuildP(double[,] qp, int m, int n, double[] taup)
	{
		double[,] p = Identity(n);
		double[] v = new double[n + 1];
		double[] work = new double[n + 1];
		int first = m >= n ? 1 : 0;
		for (int i = Math.Min(m, n) - 1; i >= 0; i--)
		{
			int length = n - i - first;
			v[1] = 1;
			for (int j = 2; j <= length; j++)
			{
				v[j] = qp[i, i + first + j - 1];
			}
			HouseholderReflector.ApplyReflectorLeft(ref p, taup[i], ref v, i + first, n - 1, 0, n - 1, ref work);
		}
		return p;
	}

	// z := z * op(x) or op(x) * z for a square x of the given order.
	private static void Multiply(double[,] x, int order, ref double[,] z, int zRows, int zColumns, bool fromTheRight, bool doTranspose)
	{
		double[,] copy = (double[,])z.Clone();
		double[] work = new double[0];
		if (fromTheRight)
		{
			MatrixOps.matrixmatrixmultiply(ref copy, 0, zRows - 1, 0, zColumns - 1, false, ref x, 0, order - 1, 0, order - 1, doTranspose, 1, ref z, 0, zRows - 1, 0, zColumns - 1, 0, ref work);
		}
		else
		{
			MatrixOps.matrixmatrixmultiply(ref x, 0, order - 1, 0, order - 1, doTranspose, ref copy, 0, zRows - 1, 0, zColumns - 1, false, 1, ref z, 0, zRows - 1, 0, zColumns - 1, 0, ref work);
		}
	}

	private static double[,] Identity(int order)
	{
		double[,] result = new double[order, order];
		for (int i = 0; i < order; i++)
		{
			result[i, i] = 1;
		}
		return result;
	}

	private static double[,] ToZeroBased(double[,] a, int rows, int columns)
	{
		double[,] result = new double[rows, columns];
		MatrixOps.copymatrix(ref a, 1, rows, 1, columns, ref result, 0, rows - 1, 0, columns - 1);
		return result;
	}

	private static double[,] ToOneBased(double[,] a, int rows, int columns)
	{
		double[,] result = new double[rows + 1, columns + 1];
		MatrixOps.copymatrix(ref a, 0, rows - 1, 0, columns - 1, ref result, 1, rows, 1, columns);
		return result;
	}

	private static double[] ToZeroBased(double[] a, int length)
	{
		double[] result = new double[length];
		Array.Copy(a, 1, result, 0, length);
		return result;
	}

	private static double[] ToOneBased(double[] a)
	{
		double[] result = new double[a.Length + 1];
		Array.Copy(a, 0, result, 1, a.Length);
		return result;
	}
}
