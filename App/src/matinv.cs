using System;

/// <summary>
/// Inversion of a square matrix through its LU factors with partial pivoting.
/// </summary>
internal static class matinv
{
	public sealed class matinvreport
	{
	}

	/// <summary>
	/// Factors a (m x n) in place as P * L * U: U on and above the diagonal, L (unit diagonal)
	/// below it. pivots[i] is the row swapped with row i at step i.
	/// </summary>
	public static void rmatrixlu(ref double[,] a, int m, int n, ref int[] pivots)
	{
		int minMn = Math.Min(m, n);
		pivots = new int[minMn];
		for (int k = 0; k < minMn; k++)
		{
			int pivot = k;
			for (int i = k + 1; i < m; i++)
			{
				if (Math.Abs(a[i, k]) > Math.Abs(a[pivot, k]))
				{
					pivot = i;
				}
			}
			pivots[k] = pivot;
			if (pivot != k)
			{
				for (int j = 0; j < n; j++)
				{
					double t = a[k, j];
					a[k, j] = a[pivot, j];
					a[pivot, j] = t;
				}
			}
			if (a[k, k] == 0)
			{
				continue;
			}
			for (int i = k + 1; i < m; i++)
			{
				a[i, k] /= a[k, k];
				for (int j = k + 1; j < n; j++)
				{
					a[i, j] -= a[i, k] * a[k, j];
				}
			}
		}
	}

	/// <summary>
	/// Replaces a (n x n) by its inverse and sets info to 1. A singular matrix sets info to -3 and
	/// leaves a as it was.
	/// </summary>
	public static void rmatrixinverse(ref double[,] a, int n, ref int info, matinvreport rep)
	{
		double[,] lu = (double[,])a.Clone();
		int[] pivots = new int[0];
		rmatrixlu(ref lu, n, n, ref pivots);
		for (int i = 0; i < n; i++)
		{
			if (lu[i, i] == 0)
			{
				info = -3;
				return;
			}
		}
		double[,] inverse = new double[n, n];
		double[] x = new double[n];
		for (int column = 0; column < n; column++)
		{
			// Solves L * U * x = P * e(column) by forward and back substitution.
			for (int i = 0; i < n; i++)
			{
				x[i] = i == column ? 1 : 0;
			}
			for (int k = 0; k < n; k++)
			{
				double t = x[k];
				x[k] = x[pivots[k]];
				x[pivots[k]] = t;
			}
			for (int i = 0; i < n; i++)
			{
				for (int j = 0; j < i; j++)
				{
					x[i] -= lu[i, j] * x[j];
				}
			}
			for (int i = n - 1; i >= 0; i--)
			{
				for (int j = i + 1; j < n; j++)
				{
					x[i] -= lu[i, j] * x[j];
				}
				x[i] /= lu[i, i];
			}
			for (int i = 0; i < n; i++)
			{
				inverse[i, column] = x[i];
			}
		}
		a = inverse;
		info = 1;
	}
}
