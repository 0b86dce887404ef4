using System;

/// <summary>
/// Singular value decomposition of a bidiagonal matrix, B = Qb * S * Pb^T, by one-sided Jacobi
/// rotations. The singular values come back in d in descending order, and the given matrices are
/// updated: U := U * Qb (nru x n), C := Qb^T * C (n x ncc), VT := Pb^T * VT (n x ncvt).
/// Solve indexes from 0; SolveOneBased does the same on arrays indexed from 1. Both return false
/// when the rotations have not converged.
/// </summary>
internal static class BidiagonalSolver
{
	private const int MaxSweeps = 100;

	public static bool Solve(ref double[] d, double[] e, int n, bool isUpper, bool isFractionalAccuracyRequired, ref double[,] u, int nru, ref double[,] c, int ncc, ref double[,] vt, int ncvt)
	{
		if (n == 0)
		{
			return true;
		}
		double[,] w = new double[n, n];
		double[,] v = new double[n, n];
		for (int i = 0; i < n; i++)
		{
			w[i, i] = d[i];
			v[i, i] = 1;
			if (i < n - 1)
			{
				if (isUpper)
				{
					w[i, i + 1] = e[i];
				}
				else
				{
					w[i + 1, i] = e[i];
				}
			}
		}
		// Rotating pairs of columns of W = B * V until all columns are orthogonal.
		bool converged = false;
		for (int sweep = 0; sweep < MaxSweeps && !converged; sweep++)
		{
			converged = true;
			for (int p = 0; p < n - 1; p++)
			{
				for (int q = p + 1; q < n; q++)
				{
					double alpha = 0, beta = 0, gamma = 0;
					for (int k = 0; k < n; k++)
					{
						alpha += w[k, p] * w[k, p];
						beta += w[k, q] * w[k, q];
						gamma += w[k, p] * w[k, q];
					}
					if (Math.Abs(gamma) <= 1e-15 * Math.Sqrt(alpha * beta))
					{
						continue;
					}
					converged = false;
					double zeta = (beta - alpha) / (2 * gamma);
					double t = (zeta >= 0 ? 1 : -1) / (Math.Abs(zeta) + Math.Sqrt(1 + zeta * zeta));
					double cs = 1 / Math.Sqrt(1 + t * t);
					double sn = cs * t;
					Rotate(w, n, p, q, cs, sn);
					Rotate(v, n, p, q, cs, sn);
				}
			}
		}
		double[] s = new double[n];
		int[] order = new int[n];
		for (int j = 0; j < n; j++)
		{
			for (int k = 0; k < n; k++)
			{
				s[j] += w[k, j] * w[k, j];
			}
			s[j] = Math.Sqrt(s[j]);
			order[j] = j;
		}
		Array.Sort((double[])s.Clone(), order);
		Array.Reverse(order);
		double[,] qb = new double[n, n];
		double[,] pb = new double[n, n];
		bool[] found = new bool[n];
		double largest = s[order[0]];
		for (int jj = 0; jj < n; jj++)
		{
			int j = order[jj];
			d[jj] = s[j];
			found[jj] = s[j] > largest * 1e-14 && s[j] > 0;
			for (int k = 0; k < n; k++)
			{
				pb[k, jj] = v[k, j];
				if (found[jj])
				{
					qb[k, jj] = w[k, j] / s[j];
				}
			}
		}
		// A zero singular value leaves its column of Qb free: it is completed to an orthonormal basis.
		for (int jj = 0; jj < n; jj++)
		{
			if (!found[jj])
			{
				CompleteColumn(qb, n, found, jj);
			}
		}
		double[] work = new double[0];
		if (nru > 0)
		{
			double[,] copy = (double[,])u.Clone();
			MatrixOps.matrixmatrixmultiply(ref copy, 0, nru - 1, 0, n - 1, false, ref qb, 0, n - 1, 0, n - 1, false, 1, ref u, 0, nru - 1, 0, n - 1, 0, ref work);
		}
		if (ncc > 0)
		{
			double[,] copy = (double[,])c.Clone();
			MatrixOps.matrixmatrixmultiply(ref qb, 0, n - 1, 0, n - 1, true, ref copy, 0, n - 1, 0, ncc - 1, false, 1, ref c, 0, n - 1, 0, ncc - 1, 0, ref work);
		}
		if (ncvt > 0)
		{
			double[,] copy = (double[,])vt.Clone();
			MatrixOps.matrixmatrixmultiply(ref pb, 0, n - 1, 0, n - 1, true, ref copy, 0, n - 1, 0, ncvt - 1, false, 1, ref vt, 0, n - 1, 0, ncvt - 1, 0, ref work);
		}
		return converged;
	}

	public static bool SolveOneBased(ref double[] d, double[] e, int n, bool isUpper, bool isFractionalAccuracyRequired, ref double[,] u, int nru, ref double[,] c, int ncc, ref double[,] vt, int ncvt)
	{
		if (n == 0)
		{
			return true;
		}
		double[] d0 = new double[n];
		double[] e0 = new double[n];
		Array.Copy(d, 1, d0, 0, n);
		Array.Copy(e, 1, e0, 0, n - 1);
		double[,] u0 = Shift(u, nru, n, 1, 0);
		double[,] c0 = Shift(c, n, ncc, 1, 0);
		double[,] vt0 = Shift(vt, n, ncvt, 1, 0);
		bool result = Solve(ref d0, e0, n, isUpper, isFractionalAccuracyRequired, ref u0, nru, ref c0, ncc, ref vt0, ncvt);
		Array.Copy(d0, 0, d, 1, n);
		MatrixOps.copymatrix(ref u0, 0, nru - 1, 0, n - 1, ref u, 1, nru, 1, n);
		MatrixOps.copymatrix(ref c0, 0, n - 1, 0, ncc - 1, ref c, 1, n, 1, ncc);
		MatrixOps.copymatrix(ref vt0, 0, n - 1, 0, ncvt - 1, ref vt, 1, n, 1, ncvt);
		return result;
	}

	private static void Rotate(double[,] a, int n, int p, int q, double cs, double sn)
	{
		for (int k = 0; k < n; k++)
		{
			double x = a[k, p];
			double y = a[k, q];
			a[k, p] = cs * x - sn * y;
			a[k, q] = sn * x + cs * y;
		}
	}

	// Fills column j of a with the unit vector, made orthogonal to the columns already set, that
	// keeps the largest part.
	private static void CompleteColumn(double[,] a, int n, bool[] found, int j)
	{
		double[] best = null;
		double bestNorm = 0;
		for (int unit = 0; unit < n; unit++)
		{
			double[] x = new double[n];
			x[unit] = 1;
			for (int pass = 0; pass < 2; pass++)
			{
				for (int other = 0; other < n; other++)
				{
					if (!found[other])
					{
						continue;
					}
					double dot = 0;
					for (int k = 0; k < n; k++)
					{
						dot += x[k] * a[k, other];
					}
					for (int k = 0; k < n; k++)
					{
						x[k] -= dot * a[k, other];
					}
				}
			}
			double norm = 0;
			for (int k = 0; k < n; k++)
			{
				norm += x[k] * x[k];
			}
			if (norm > bestNorm)
			{
				bestNorm = norm;
				best = x;
			}
		}
		bestNorm = Math.Sqrt(bestNorm);
		for (int k = 0; k < n; k++)
		{
			a[k, j] = best[k] / bestNorm;
		}
		found[j] = true;
	}

	// Copies the rows x columns block starting at (from, from) into a new array starting at (to, to).
	private static double[,] Shift(double[,] a, int rows, int columns, int from, int to)
	{
		if (rows <= 0 || columns <= 0)
		{
			return new double[0, 0];
		}
		double[,] result = new double[rows + to, columns + to];
		MatrixOps.copymatrix(ref a, from, from + rows - 1, from, from + columns - 1, ref result, to, to + rows - 1, to, to + columns - 1);
		return result;
	}
}
