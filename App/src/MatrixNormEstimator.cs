/*
 * Estimates the reciprocal condition number of the product L*U packed in A, with L unit lower
 * triangular below the diagonal and U upper triangular on and above it.
 * EstimateReciprocalCondition drives the reverse-communication EstimateNormStep once with explicit
 * products to estimate the norm of L*U. It drives it again, passing the vector through bkq.vul,
 * and returns 1 / (second estimate * first). The two public entry points differ only in which
 * request code gets the untransposed product.
 */
using System;

public sealed class MatrixNormEstimator
{
	public static double TinyThreshold()
	{
		return Math.Sqrt(Math.Sqrt(1E-300));
	}

	public static double EstimateNormOne(double[,] A, int N)
	{
		double X = 0.0;
		EstimateReciprocalCondition(A, N, true, false, 0.0, ref X);
		return X;
	}

	public static double EstimateNormInfinity(double[,] A, int N)
	{
		double X = 0.0;
		EstimateReciprocalCondition(A, N, false, false, 0.0, ref X);
		return X;
	}

	private static void EstimateReciprocalCondition(double[,] A, int N, bool Bounded, bool isLine, double Condi, ref double xMin)
	{
		double[] vector = new double[0];
		double[] state = new double[0];
		int[] indices = new int[0];
		xMin = 0.0;
		int kase1 = Bounded ? 1 : 2;
		bool isUpper = true;
		bool isUnit = true;
		indices = new int[N + 1];
		double[] work = new double[N];
		double threshold = 1.0 / TinyThreshold();
		double upperScale = 0.0;
		// lowerScale starts at 1 to match L's implicit unit diagonal; an all-zero upper part is
		// given scale 1 so the reciprocal below stays finite.
		double lowerScale = 1.0;
		for (int i = 0; i <= N - 1; i++)
		{
			for (int j = 0; j <= i - 1; j++)
			{
				lowerScale = Math.Max(lowerScale, Math.Abs(A[i, j]));
			}
			for (int j = i; j <= N - 1; j++)
			{
				upperScale = Math.Max(upperScale, Math.Abs(A[i, j]));
			}
		}
		if (upperScale == 0.0)
		{
			upperScale = 1.0;
		}
		upperScale = 1.0 / upperScale;
		lowerScale = 1.0 / lowerScale;
		int kase;
		if (!isLine)
		{
			kase = 0;
			Condi = 0.0;
			while (true)
			{
				EstimateNormStep(N, ref state, ref vector, ref indices, ref Condi, ref kase);
				if (kase == 0)
				{
					break;
				}
				if (kase == kase1)
				{
					// Computes U*x in place going forward, because row i reads only entries i and
					// later. It then adds the strictly lower part going backward, reading entries
					// not yet updated, so vector becomes L*U*x.
					for (int i = 1; i <= N; i++)
					{
						double sum = 0.0;
						for (int j = i - 1; j <= N - 1; j++)
						{
							sum += A[i - 1, j] * vector[j + 1];
						}
						vector[i] = sum;
					}
					for (int i = N; i >= 1; i--)
					{
						double sum = 0.0;
						if (i > 1)
						{
							for (int j = 0; j <= i - 2; j++)
							{
								sum += A[i - 1, j] * vector[j + 1];
							}
						}
						vector[i] += sum;
					}
				}
				else
				{
					// Transposed case: work gets L^T*x, with the unit diagonal added explicitly,
					// and then U^T of that result.
					for (int i = 0; i <= N - 1; i++)
					{
						work[i] = 0.0;
					}
					for (int i = 0; i <= N - 1; i++)
					{
						double value = vector[i + 1];
						for (int j = 0; j <= i - 1; j++)
						{
							work[j] += value * A[i, j];
						}
						work[i] += value;
					}
					for (int j = 1; j <= N; j++)
					{
						vector[j] = work[j - 1];
					}
					for (int i = 0; i <= N - 1; i++)
					{
						work[i] = 0.0;
					}
					for (int i = 0; i <= N - 1; i++)
					{
						double value = vector[i + 1];
						for (int j = i; j <= N - 1; j++)
						{
							work[j] += value * A[i, j];
						}
					}
					for (int j = 1; j <= N; j++)
					{
						vector[j] = work[j - 1];
					}
				}
			}
		}
		// Scales the norm estimate by both reciprocal maxima; a zero result leaves xMin at 0.
		Condi = Condi * upperScale * lowerScale;
		if (Condi == 0.0)
		{
			return;
		}
		if (N == 1)
		{
			xMin = 1.0;
			return;
		}
		double estimate = 0.0;
		kase = 0;
		while (true)
		{
			EstimateNormStep(N, ref state, ref vector, ref indices, ref estimate, ref kase);
			if (kase == 0)
			{
				break;
			}
			// vector is 1-based for EstimateNormStep, so it is shifted to start at 0 for bkq.vul
			// and shifted back afterwards.
			for (int i = 0; i <= N - 1; i++)
			{
				vector[i] = vector[i + 1];
			}
			if (kase == kase1)
			{
				// Any false return from bkq.vul ends the estimate with xMin still 0.
				if (!bkq.vul(A, lowerScale, N, ref vector, !isUpper, 0, isUnit, threshold))
				{
					return;
				}
				if (!bkq.vul(A, upperScale, N, ref vector, isUpper, 0, !isUnit, threshold))
				{
					return;
				}
			}
			else
			{
				if (!bkq.vul(A, upperScale, N, ref vector, isUpper, 1, !isUnit, threshold))
				{
					return;
				}
				if (!bkq.vul(A, lowerScale, N, ref vector, !isUpper, 1, isUnit, threshold))
				{
					return;
				}
			}
			for (int i = N - 1; i >= 0; i--)
			{
				vector[i + 1] = vector[i];
			}
		}
		if (estimate != 0.0)
		{
			xMin = 1.0 / estimate;
			xMin /= Condi;
			if (xMin < TinyThreshold())
			{
				xMin = 0.0;
			}
		}
	}

	/// <summary>
	/// Each call advances the state in Iwork[N+4] and sets Isave to 1 or 2 to request a product
	/// applied to d, or to 0 when tempBmi holds the final estimate. Z and Iwork keep 1-based
	/// vectors with bookkeeping slots past N; posAltSign and posIteration share N+1 but index
	/// different arrays.
	/// </summary>
	private static void EstimateNormStep(int N, ref double[] Z, ref double[] d, ref int[] Iwork, ref double tempBmi, ref int Isave)
	{
		const int maxIterations = 5;
		int posAltSign = N + 1;
		int posEstimate = N + 2;
		int posTemp = N + 3;
		int posIteration = N + 1;
		int posIndex = N + 2;
		int posLastIndex = N + 3;
		int posState = N + 4;
		if (Isave == 0)
		{
			// Isave 0 starts a run: the arrays are reallocated and every entry of d is set to 1/N.
			Z = new double[N + 4];
			d = new double[N + 1];
			Iwork = new int[N + 5];
			double value = 1.0 / N;
			for (int i = 1; i <= N; i++)
			{
				d[i] = value;
			}
			Isave = 1;
			Iwork[posState] = 1;
			return;
		}
		if (Iwork[posState] == 1)
		{
			if (N == 1)
			{
				Z[1] = d[1];
				tempBmi = Math.Abs(Z[1]);
				Isave = 0;
				return;
			}
			tempBmi = 0.0;
			for (int i = 1; i <= N; i++)
			{
				tempBmi += Math.Abs(d[i]);
			}
			for (int i = 1; i <= N; i++)
			{
				if (d[i] >= 0.0)
				{
					d[i] = 1.0;
				}
				else
				{
					d[i] = -1.0;
				}
				Iwork[i] = Math.Sign(d[i]);
			}
			Isave = 2;
			Iwork[posState] = 2;
			return;
		}
		if (Iwork[posState] == 2)
		{
			Iwork[posIndex] = 1;
			for (int i = 2; i <= N; i++)
			{
				if (Math.Abs(d[i]) > Math.Abs(d[Iwork[posIndex]]))
				{
					Iwork[posIndex] = i;
				}
			}
			Iwork[posIteration] = 2;
			for (int i = 1; i <= N; i++)
			{
				d[i] = 0.0;
			}
			d[Iwork[posIndex]] = 1.0;
			Isave = 1;
			Iwork[posState] = 3;
			return;
		}
		if (Iwork[posState] == 3)
		{
			for (int i = 1; i <= N; i++)
			{
				Z[i] = d[i];
			}
			Z[posEstimate] = tempBmi;
			tempBmi = 0.0;
			for (int i = 1; i <= N; i++)
			{
				tempBmi += Math.Abs(Z[i]);
			}
			bool signChanged = false;
			for (int i = 1; i <= N; i++)
			{
				if ((d[i] >= 0.0 && Iwork[i] < 0) || (d[i] < 0.0 && Iwork[i] >= 0))
				{
					signChanged = true;
				}
			}
			// If no sign changed or the estimate did not grow, iteration stops and the alternating
			// test vector is tried.
			if (!signChanged || tempBmi <= Z[posEstimate])
			{
				Z[posAltSign] = 1.0;
				for (int i = 1; i <= N; i++)
				{
					// Example for N = 3: d becomes 1, -1.5, 2. N is above 1 here because state 1
					// finishes early for N == 1.
					d[i] = Z[posAltSign] * (1.0 + (double)(i - 1) / (double)(N - 1));
					Z[posAltSign] = 0.0 - Z[posAltSign];
				}
				Isave = 1;
				Iwork[posState] = 5;
				return;
			}
			for (int i = 1; i <= N; i++)
			{
				if (d[i] >= 0.0)
				{
					d[i] = 1.0;
					Iwork[i] = 1;
				}
				else
				{
					d[i] = -1.0;
					Iwork[i] = -1;
				}
			}
			Isave = 2;
			Iwork[posState] = 4;
			return;
		}
		if (Iwork[posState] == 4)
		{
			Iwork[posLastIndex] = Iwork[posIndex];
			Iwork[posIndex] = 1;
			for (int i = 2; i <= N; i++)
			{
				if (Math.Abs(d[i]) > Math.Abs(d[Iwork[posIndex]]))
				{
					Iwork[posIndex] = i;
				}
			}
			// Repeats while the entry at the previous peak index differs from the new peak
			// magnitude, for at most 5 iterations.
			if (d[Iwork[posLastIndex]] != Math.Abs(d[Iwork[posIndex]]) && Iwork[posIteration] < maxIterations)
			{
				Iwork[posIteration] = Iwork[posIteration] + 1;
				for (int i = 1; i <= N; i++)
				{
					d[i] = 0.0;
				}
				d[Iwork[posIndex]] = 1.0;
				Isave = 1;
				Iwork[posState] = 3;
				return;
			}
			Z[posAltSign] = 1.0;
			for (int i = 1; i <= N; i++)
			{
				d[i] = Z[posAltSign] * (1.0 + (double)(i - 1) / (double)(N - 1));
				Z[posAltSign] = 0.0 - Z[posAltSign];
			}
			Isave = 1;
			Iwork[posState] = 5;
			return;
		}
		if (Iwork[posState] == 5)
		{
			Z[posTemp] = 0.0;
			for (int i = 1; i <= N; i++)
			{
				Z[posTemp] += Math.Abs(d[i]);
			}
			// The alternating vector's result, scaled by 2/(3N), replaces the estimate and Z only
			// when it is larger.
			Z[posTemp] = 2.0 * Z[posTemp] / (double)(3 * N);
			if (Z[posTemp] > tempBmi)
			{
				for (int i = 1; i <= N; i++)
				{
					Z[i] = d[i];
				}
				tempBmi = Z[posTemp];
			}
			Isave = 0;
		}
	}
}
