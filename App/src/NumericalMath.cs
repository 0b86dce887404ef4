/*
 * Provides a symmetric eigen-decomposition with its numeric helpers, alongside two
 * character-animation types. RagdollConfigurator runs the base option handling, adds the
 * character's left arm to its segments and then computes bone targets. CharacterModel builds a
 * retargeter from a skeleton read from an embedded resource and a profile that pairs bones of a
 * given character with name strings. EigenDecompose copies a symmetric matrix into the vectors
 * array, reduces it with Tridiagonalize, diagonalizes it with DiagonalizeQl, optionally checks the
 * result, and stores square roots of the eigenvalues. The vectors, values and scratch arrays are
 * shared in place across these steps, so the steps must run in that order on arrays sized to the
 * matrix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using SharpDX.Toolkit.Graphics;



internal class RagdollConfigurator : SkeletonSolverBase
{
	/// <summary>
	/// Calls the base first and then appends the left arm of the solver's character to Segments, so
	/// that segment is already in Segments when ComputeBoneTargets runs with the viewport's
	/// joint-limit type.
	/// </summary>
	protected override void ApplyOptions(CharacterViewport viewport)
	{
		base.ApplyOptions(viewport);
		Segments.Add(Solver.GetCharacter().LeftArm);
		ComputeBoneTargets(viewport.JointLimitsType);
	}
}
/// <summary>
/// A retargeter whose constructor hands the base the given character, a skeleton read from an
/// embedded resource, and a transfer profile built from that character's bones.
/// </summary>
public abstract class CharacterModel : MotionRetargeter
{
	/// <summary>
	/// fast selects which of two resource paths LoadSkeleton reads; XmlNamespace is set only after
	/// the base constructor has run.
	/// </summary>
	public CharacterModel(evveTix.CharacterAnimation.Character3D general, bool fast)
		: base(general, LoadSkeleton(fast), CreateTransferProfile(general))
	{
		XmlNamespace = ResourceStrings4.GetString(-194548867);
	}

	/// <summary>
	/// Builds the resource path from a prefix, one of two middle parts chosen by fast, and a
	/// suffix, then loads the stream with the builder and returns its rig.
	/// </summary>
	private static Skeleton LoadSkeleton(bool fast)
	{
		Stream stream = EmbeddedResourceLoader.OpenStream(ResourceStrings4.GetString(-194537174) + (fast ? ResourceStrings4.GetString(-194537138) : ResourceStrings4.GetString(-194537165)) + ResourceStrings4.GetString(-194547167));
		EndorphinCharacterBuilder builder = new EndorphinCharacterBuilder();
		builder.Load(stream, null);
		return builder.GetRig();
	}

	/// <summary>
	/// Pairs each bone of general with a name string, with both numeric factors set to 1f; the
	/// torso, leg, clavicle, shoulder, forearm and hand bones come from named properties, and the
	/// rest come from general's string indexer.
	/// </summary>
	private static MotionTransferProfile CreateTransferProfile(evveTix.CharacterAnimation.Character3D general)
	{
		MotionTransferProfile profile = new MotionTransferProfile();
		profile.AddItem(general.Root, ResourceStrings4.GetString(-194537125), 1f, 1f);
		profile.AddItem(general.LowerSpine, ResourceStrings4.GetString(-194537131), 1f, 1f);
		profile.AddItem(general.MiddleSpine, ResourceStrings4.GetString(-194537117), 1f, 1f);
		profile.AddItem(general.Chest, ResourceStrings4.GetString(-194537102), 1f, 1f);
		profile.AddItem(general.Neck, ResourceStrings4.GetString(-194537074), 1f, 1f);
		profile.AddItem(general.Head, ResourceStrings4.GetString(-194560257), 1f, 1f);
		profile.AddItem(general.LThigh, ResourceStrings4.GetString(-194537063), 1f, 1f);
		profile.AddItem(general.LShin, ResourceStrings4.GetString(-194537066), 1f, 1f);
		profile.AddItem(general.LFoot, ResourceStrings4.GetString(-194537054), 1f, 1f);
		profile.AddItem(general.LToe, ResourceStrings4.GetString(-194537026), 1f, 1f);
		profile.AddItem(general.RThigh, ResourceStrings4.GetString(-194537015), 1f, 1f);
		profile.AddItem(general.RShin, ResourceStrings4.GetString(-194537018), 1f, 1f);
		profile.AddItem(general.RFoot, ResourceStrings4.GetString(-194537006), 1f, 1f);
		profile.AddItem(general.RToe, ResourceStrings4.GetString(-194536978), 1f, 1f);
		profile.AddItem(general.LClavicle, ResourceStrings4.GetString(-194536967), 1f, 1f);
		profile.AddItem(general.LShoulder, ResourceStrings4.GetString(-194536969), 1f, 1f);
		profile.AddItem(general.LForearm, ResourceStrings4.GetString(-194537468), 1f, 1f);
		profile.AddItem(general.LHand, ResourceStrings4.GetString(-194537453), 1f, 1f);
		// These entries, between the left hand and the right clavicle, are looked up by key rather
		// than through a property.
		profile.AddItem(general[ResourceStrings4.GetString(-194542548)], ResourceStrings4.GetString(-194537425), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542515)], ResourceStrings4.GetString(-194537411), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542496)], ResourceStrings4.GetString(-194537397), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542461)], ResourceStrings4.GetString(-194537383), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542428)], ResourceStrings4.GetString(-194537387), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542393)], ResourceStrings4.GetString(-194537375), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542342)], ResourceStrings4.GetString(-194537347), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194541797)], ResourceStrings4.GetString(-194537334), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194541762)], ResourceStrings4.GetString(-194537337), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194541743)], ResourceStrings4.GetString(-194537324), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194541710)], ResourceStrings4.GetString(-194537310), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194541675)], ResourceStrings4.GetString(-194537296), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542155)], ResourceStrings4.GetString(-194537266), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542122)], ResourceStrings4.GetString(-194537252), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542583)], ResourceStrings4.GetString(-194537238), 1f, 1f);
		profile.AddItem(general.RClavicle, ResourceStrings4.GetString(-194537223), 1f, 1f);
		profile.AddItem(general.RShoulder, ResourceStrings4.GetString(-194537225), 1f, 1f);
		profile.AddItem(general.RForearm, ResourceStrings4.GetString(-194536700), 1f, 1f);
		profile.AddItem(general.RHand, ResourceStrings4.GetString(-194536685), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194541958)], ResourceStrings4.GetString(-194536657), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194541924)], ResourceStrings4.GetString(-194536643), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194541904)], ResourceStrings4.GetString(-194536629), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194541868)], ResourceStrings4.GetString(-194536615), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194541834)], ResourceStrings4.GetString(-194536619), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194543318)], ResourceStrings4.GetString(-194536607), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194543282)], ResourceStrings4.GetString(-194536579), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194543264)], ResourceStrings4.GetString(-194536566), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194543228)], ResourceStrings4.GetString(-194536569), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194543176)], ResourceStrings4.GetString(-194536556), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194543142)], ResourceStrings4.GetString(-194536542), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194543106)], ResourceStrings4.GetString(-194536528), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542080)], ResourceStrings4.GetString(-194536498), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542046)], ResourceStrings4.GetString(-194536484), 1f, 1f);
		profile.AddItem(general[ResourceStrings4.GetString(-194542010)], ResourceStrings4.GetString(-194536470), 1f, 1f);
		return profile;
	}
}
internal static class NumericalMath
{
	/// <summary>
	/// Box–Muller transform: turns two uniform samples into one standard normal value, then scales
	/// it by stdDev and shifts it by mean. Using 1 - NextDouble keeps the log argument in (0, 1],
	/// so the log never sees zero.
	/// </summary>
	public static double NextGaussian(Random random, double mean, double stdDev)
	{
		return Math.Sqrt(-2.0 * Math.Log(1.0 - random.NextDouble())) * Math.Cos(Math.PI * 2.0 * (1.0 - random.NextDouble())) * stdDev + mean;
	}

	/// <summary>
	/// Computes sqrt(d1² + d2²) by dividing the smaller magnitude by the larger, so the squared
	/// ratio stays at most 1 and cannot overflow. For example, d1 = 3 and d2 = 4 takes the else
	/// branch: ratio 0.75, then 4 * sqrt(1.5625) = 5. When both are zero the result is 0.
	/// </summary>
	public static double Hypot(double d1, double d2)
	{
		double result = 0.0;
		if (Math.Abs(d1) > Math.Abs(d2))
		{
			result = d2 / d1;
			result = Math.Abs(d1) * Math.Sqrt(1.0 + result * result);
		}
		else if (d2 != 0.0)
		{
			result = d1 / d2;
			result = Math.Abs(d2) * Math.Sqrt(1.0 + result * result);
		}
		return result;
	}

	/// <summary>
	/// Returns the largest entry on the main diagonal. The loop bound is the first row's length, so
	/// the matrix is taken as square; an empty first row returns double.MinValue.
	/// </summary>
	public static double MaxDiagonal(double[][] matrix)
	{
		double max = double.MinValue;
		for (int i = 0; i < matrix[0].Length; i++)
		{
			max = Math.Max(matrix[i][i], max);
		}
		return max;
	}

	/// <summary>
	/// Runs the same scan as MaxDiagonal but keeps the smallest diagonal entry, returning
	/// double.MaxValue when the first row is empty.
	/// </summary>
	public static double MaxDiagonalAlt(double[][] matrix)
	{
		double min = double.MaxValue;
		for (int i = 0; i < matrix[0].Length; i++)
		{
			min = Math.Min(matrix[i][i], min);
		}
		return min;
	}

	/// <summary>
	/// On the non-diagonal path, vectors receives the eigenvectors as columns and values receives
	/// the square roots of the eigenvalues, in ascending order because of DiagonalizeQl's final
	/// sort.
	/// </summary>
	public static void EigenDecompose(double[][] matrix, double[][] vectors, double[] values, bool isDiagonal, bool verify)
	{
		int size = matrix[0].Length;
		// For a matrix flagged as diagonal, the eigenvalues are the diagonal entries, so only
		// their roots are written and vectors is left untouched.
		if (isDiagonal)
		{
			for (int i = 0; i < size; i++)
			{
				values[i] = Math.Sqrt(matrix[i][i]);
			}
			return;
		}
		// Only the lower triangle (j <= i) is read and then mirrored, so the upper triangle of
		// matrix is ignored.
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j <= i; j++)
			{
				vectors[i][j] = (vectors[j][i] = matrix[i][j]);
			}
		}
		double[] offDiag = new double[size];
		Tridiagonalize(size, vectors, values, offDiag);
		DiagonalizeQl(size, vectors, values, offDiag);
		if (verify)
		{
			VerifyDecomposition(size, matrix, values, vectors);
		}
		// A negative eigenvalue has no real square root, so the method throws; values already
		// processed keep their roots.
		for (int i = 0; i < size; i++)
		{
			if (values[i] < 0.0)
			{
				throw new ApplicationException(ResourceStrings4.GetString(-194606051));
			}
			values[i] = Math.Sqrt(values[i]);
		}
	}

	/// <summary>
	/// Checks that the sum over k of values[k]*v[i][k]*v[j][k] reproduces the lower-triangle entry
	/// and that the rows of vectors are orthonormal. It throws on any mismatch and otherwise
	/// returns 0.
	/// </summary>
	private static int VerifyDecomposition(int size, double[][] matrix, double[] values, double[][] vectors)
	{
		int result = 0;
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j < size; j++)
			{
				double reconstructed = 0.0;
				double dot = 0.0;
				for (int k = 0; k < size; k++)
				{
					reconstructed += values[k] * vectors[i][k] * vectors[j][k];
					dot += vectors[i][k] * vectors[j][k];
				}
				// Throws only when the error relative to sqrt(a_ii*a_jj) exceeds 1e-10 and the
				// absolute error also exceeds 1e-9, so entries with small magnitudes can pass on
				// absolute error alone.
				if (Math.Abs(reconstructed - matrix[(i > j) ? i : j][(i > j) ? j : i]) / Math.Sqrt(matrix[i][i] * matrix[j][j]) > 1E-10)
				{
					if (Math.Abs(reconstructed - matrix[(i > j) ? i : j][(i > j) ? j : i]) > 1E-09)
					{
						string text = ResourceStrings4.GetString(-194553258) + i + ResourceStrings4.GetString(-194553258) + j + ResourceStrings4.GetString(-194553258) + reconstructed + ResourceStrings4.GetString(-194553258) + matrix[(i > j) ? i : j][(i > j) ? j : i] + ResourceStrings4.GetString(-194553258) + (reconstructed - matrix[(i > j) ? i : j][(i > j) ? j : i]);
						throw new ApplicationException(ResourceStrings4.GetString(-194606027) + text);
					}
				}
				// Rows i and j of vectors must have a dot product within 1e-10 of 1 when i == j,
				// and of 0 otherwise.
				if (Math.Abs(dot - ((i == j) ? 1 : 0)) > 1E-10)
				{
					string text = i + ResourceStrings4.GetString(-194553258) + j + ResourceStrings4.GetString(-194553258) + dot;
					throw new ApplicationException(ResourceStrings4.GetString(-194605977) + text);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Householder reduction of the symmetric matrix held in vectors. On return, diag holds the
	/// tridiagonal's diagonal, offDiag[1..size-1] holds its subdiagonal with offDiag[0] = 0, and
	/// vectors holds the accumulated orthogonal transform.
	/// </summary>
	public static void Tridiagonalize(int size, double[][] vectors, double[] diag, double[] offDiag)
	{
		// diag starts as the last row and is reused as the current row while rows are processed
		// from the bottom up. For size 1 every loop is skipped, leaving diag[0] = vectors[0][0]
		// and vectors = [1].
		for (int i = 0; i < size; i++)
		{
			diag[i] = vectors[size - 1][i];
		}
		for (int row = size - 1; row > 0; row--)
		{
			// Scaling the row by the sum of its absolute values keeps h, the squared norm, from
			// overflowing or underflowing.
			double scale = 0.0;
			double h = 0.0;
			for (int j = 0; j < row; j++)
			{
				scale += Math.Abs(diag[j]);
			}
			// A zero row needs no reflection, so its subdiagonal entry is copied as is and its row
			// and column are cleared.
			if (scale == 0.0)
			{
				offDiag[row] = diag[row - 1];
				for (int k = 0; k < row; k++)
				{
					diag[k] = vectors[row - 1][k];
					vectors[row][k] = 0.0;
					vectors[k][row] = 0.0;
				}
				diag[row] = h;
				continue;
			}
			for (int j = 0; j < row; j++)
			{
				diag[j] /= scale;
				h += diag[j] * diag[j];
			}
			double f = diag[row - 1];
			double g = Math.Sqrt(h);
			// g takes the sign opposite to f, so f - g adds magnitudes and avoids cancellation.
			if (f > 0.0)
			{
				g = 0.0 - g;
			}
			offDiag[row] = scale * g;
			h -= f * g;
			diag[row - 1] = f - g;
			for (int j = 0; j < row; j++)
			{
				offDiag[j] = 0.0;
			}
			for (int j = 0; j < row; j++)
			{
				f = diag[j];
				vectors[j][row] = f;
				g = offDiag[j] + vectors[j][j] * f;
				for (int k = j + 1; k <= row - 1; k++)
				{
					g += vectors[k][j] * diag[k];
					offDiag[k] += vectors[k][j] * f;
				}
				offDiag[j] = g;
			}
			// f becomes u·p, which forms hh = f/(2h) and the vector p - hh·u used in the rank-two
			// update below.
			f = 0.0;
			for (int j = 0; j < row; j++)
			{
				offDiag[j] /= h;
				f += offDiag[j] * diag[j];
			}
			double hh = f / (h + h);
			for (int j = 0; j < row; j++)
			{
				offDiag[j] -= hh * diag[j];
			}
			for (int j = 0; j < row; j++)
			{
				f = diag[j];
				g = offDiag[j];
				for (int k = j; k <= row - 1; k++)
				{
					vectors[k][j] -= f * offDiag[k] + g * diag[k];
				}
				diag[j] = vectors[row - 1][j];
				vectors[row][j] = 0.0;
			}
			diag[row] = h;
		}
		// The second phase multiplies the stored Householder vectors back together, building the
		// orthogonal matrix in vectors one column at a time.
		for (int col = 0; col < size - 1; col++)
		{
			vectors[size - 1][col] = vectors[col][col];
			vectors[col][col] = 1.0;
			double h = diag[col + 1];
			if (h != 0.0)
			{
				for (int i = 0; i <= col; i++)
				{
					diag[i] = vectors[i][col + 1] / h;
				}
				for (int i = 0; i <= col; i++)
				{
					double g = 0.0;
					for (int j = 0; j <= col; j++)
					{
						g += vectors[j][col + 1] * vectors[j][i];
					}
					for (int j = 0; j <= col; j++)
					{
						vectors[j][i] -= g * diag[j];
					}
				}
			}
			for (int i = 0; i <= col; i++)
			{
				vectors[i][col + 1] = 0.0;
			}
		}
		// Moves the final diagonal from the last row into diag, then resets that row to its
		// identity form.
		for (int j = 0; j < size; j++)
		{
			diag[j] = vectors[size - 1][j];
			vectors[size - 1][j] = 0.0;
		}
		vectors[size - 1][size - 1] = 1.0;
		offDiag[0] = 0.0;
	}

	/// <summary>
	/// Implicit shifted QL iteration on the tridiagonal from Tridiagonalize, rotating the columns
	/// of vectors alongside, then sorting the eigenvalues in ascending order together with their
	/// columns.
	/// </summary>
	public static void DiagonalizeQl(int size, double[][] vectors, double[] diag, double[] offDiag)
	{
		// Shifts the subdiagonal down so that offDiag[i] couples diag[i] and diag[i+1]; the last
		// slot becomes 0.
		for (int i = 1; i < size; i++)
		{
			offDiag[i - 1] = offDiag[i];
		}
		offDiag[size - 1] = 0.0;
		double shiftSum = 0.0;
		double norm = 0.0;
		// eps is 2^-52, the double machine epsilon. An off-diagonal entry counts as zero once it
		// is at most eps times the largest |diag|+|offDiag| seen so far.
		double eps = Math.Pow(2.0, -52.0);
		for (int start = 0; start < size; start++)
		{
			norm = Math.Max(norm, Math.Abs(diag[start]) + Math.Abs(offDiag[start]));
			int end;
			// end is the first index at or after start whose coupling is negligible. Because
			// offDiag[size-1] is 0, the scan stops at size-1 at the latest.
			for (end = start; end < size && !(Math.Abs(offDiag[end]) <= eps * norm); end++)
			{
			}
			if (end > start)
			{
				do
				{
					// Takes the shift from the leading 2x2 block. With diag[start] = 2,
					// diag[start+1] = 2 and offDiag[start] = 1: p = 0, r = 1, diag[start] becomes
					// 1, and shift = 1, which is one of that block's eigenvalues (1 and 3).
					double pivot = diag[start];
					double p = (diag[start + 1] - pivot) / (2.0 * offDiag[start]);
					double r = Hypot(p, 1.0);
					if (p < 0.0)
					{
						r = 0.0 - r;
					}
					diag[start] = offDiag[start] / (p + r);
					diag[start + 1] = offDiag[start] * (p + r);
					double nextDiag = diag[start + 1];
					double shift = pivot - diag[start];
					for (int i = start + 2; i < size; i++)
					{
						diag[i] -= shift;
					}
					// shiftSum accumulates every shift subtracted from the diagonal and is added
					// back once the block at start is finished.
					shiftSum += shift;
					p = diag[end];
					double cos = 1.0;
					double cos2 = cos;
					double cos3 = cos;
					double nextOff = offDiag[start + 1];
					double sin = 0.0;
					double sin2 = 0.0;
					// Sweeps plane rotations from end back to start, and each rotation also mixes
					// columns i and i+1 of vectors.
					for (int i = end - 1; i >= start; i--)
					{
						cos3 = cos2;
						cos2 = cos;
						sin2 = sin;
						pivot = cos * offDiag[i];
						shift = cos * p;
						r = Hypot(p, offDiag[i]);
						offDiag[i + 1] = sin * r;
						sin = offDiag[i] / r;
						cos = p / r;
						p = cos * diag[i] - sin * pivot;
						diag[i + 1] = shift + sin * (cos * pivot + sin * diag[i]);
						for (int k = 0; k < size; k++)
						{
							shift = vectors[k][i + 1];
							vectors[k][i + 1] = sin * vectors[k][i] + cos * shift;
							vectors[k][i] = cos * vectors[k][i] - sin * shift;
						}
					}
					// Combines the saved sines and cosines to set the new coupling at start; the
					// do loop repeats until that coupling is negligible.
					p = (0.0 - sin) * sin2 * cos3 * nextOff * offDiag[start] / nextDiag;
					offDiag[start] = sin * p;
					diag[start] = cos * p;
				}
				while (Math.Abs(offDiag[start]) > eps * norm);
			}
			diag[start] += shiftSum;
			offDiag[start] = 0.0;
		}
		// Selection sort by value, swapping the matching columns of vectors each time. For
		// example, [3, 1, 2] becomes [1, 3, 2] and then [1, 2, 3].
		for (int i = 0; i < size - 1; i++)
		{
			int minIndex = i;
			double minValue = diag[i];
			for (int j = i + 1; j < size; j++)
			{
				if (diag[j] < minValue)
				{
					minIndex = j;
					minValue = diag[j];
				}
			}
			if (minIndex == i)
			{
				continue;
			}
			diag[minIndex] = diag[i];
			diag[i] = minValue;
			for (int k = 0; k < size; k++)
			{
				double temp = vectors[k][i];
				vectors[k][i] = vectors[k][minIndex];
				vectors[k][minIndex] = temp;
			}
		}
	}
}
