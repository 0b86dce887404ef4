/*
 * Builds and applies Householder reflections I - tau*v*v' on 1-based arrays: GenerateReflector
 * turns a vector into v, with an implicit leading 1, plus tau and beta, and the Apply methods use
 * that v and tau to update a matrix sub-block from the left or right through a caller-supplied
 * work array.
 */
using System;

internal sealed class HouseholderReflector
{
	public static void GenerateReflector(ref double[] A, int n, ref double tau)
	{
		int i = 0;
		if (n <= 1)
		{
			tau = 0.0;
		}
		else
		{
			double alpha = A[1];
			double scale = 0.0;
			// Largest magnitude of A[2..n]; dividing by it before squaring keeps the norm from
			// overflowing or underflowing.
			for (i = 2; i <= n; i++)
			{
				scale = Math.Max(Math.Abs(A[i]), scale);
			}
			double xnorm = 0.0;
			if (scale != 0.0)
			{
				for (i = 2; i <= n; i++)
				{
					xnorm += RandomSource.Square(A[i] / scale);
				}
				xnorm = Math.Sqrt(xnorm) * scale;
			}
			if (xnorm == 0.0)
			{
				tau = 0.0;
			}
			else
			{
				scale = Math.Max(Math.Abs(alpha), Math.Abs(xnorm));
				double beta = -(scale * Math.Sqrt(RandomSource.Square(alpha / scale) + RandomSource.Square(xnorm / scale)));
				// Beta takes the sign opposite to alpha, so alpha - beta does not cancel; e.g.
				// alpha=3, xnorm=4 gives beta=-5, tau=1.6.
				if (alpha < 0.0)
				{
					beta = -beta;
				}
				tau = (beta - alpha) / beta;
				double factor = 1.0 / (alpha - beta);
				for (i = 2; i <= n; i++)
				{
					A[i] = factor * A[i];
				}
				A[1] = beta;
			}
		}
	}

	public static void ApplyReflectorLeft(ref double[,] A, double Cons, ref double[] B, int I, int J, int K, int L, ref double[] matti1)
	{
		// On rows I..J and columns K..L, matti1 first collects v' times the block, then each row
		// loses its v entry times Cons times that.
		if (!(Cons == 0.0 | K > L | I > J))
		{
			for (int i = K; i <= L; i++)
			{
				matti1[i] = 0.0;
			}
			for (int k = I; k <= J; k++)
			{
				double factor = B[k + 1 - I];
				for (int j = K; j <= L; j++)
				{
					matti1[j] += factor * A[k, j];
				}
			}
			for (int l = I; l <= J; l++)
			{
				double factor = B[l - I + 1] * Cons;
				for (int m = K; m <= L; m++)
				{
					A[l, m] -= factor * matti1[m];
				}
			}
		}
	}

	public static void ApplyReflectorRight(ref double[,] A, double Cons, ref double[] B, int I, int J, int _K, int _L, ref double[] matt1)
	{
		if (!(Cons == 0.0 | _K > _L | I > J))
		{
			for (int i = I; i <= J; i++)
			{
				int offset = 1 - _K;
				double sum = 0.0;
				for (int j = _K; j <= _L; j++)
				{
					sum += A[i, j] * B[j + offset];
				}
				matt1[i] = sum;
			}
			for (int k = I; k <= J; k++)
			{
				double sum = matt1[k] * Cons;
				int offset = 1 - _K;
				for (int j = _K; j <= _L; j++)
				{
					A[k, j] -= sum * B[j + offset];
				}
			}
		}
	}
}
