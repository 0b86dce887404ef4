/*
 * Performs row-wise Householder reductions of a matrix into a lower triangular factor plus stored
 * reflectors, and rebuilds an orthogonal basis from those reflectors. Two indexing schemes sit
 * side by side. ReduceFirst, ComputeBasisLeft and CopyLowerTriangle are zero-based. ReduceSecond,
 * ComputeBasisRight and ComputeBasisBoth use indices from 1 and leave row and column 0 unused.
 * Each reduce call writes the reflectors into the rows of a and their scalars into tau, and a
 * basis call must then be given that same a and tau. All reflector work goes through
 * HouseholderReflector.
 */
using System;

internal sealed class MatrixReducer {

	/// <summary>
	/// For each row i, the tail a[i, i..cols-1] is copied into the 1-based v, turned into a
	/// reflector, and written back, with tau[i] holding its scalar. The reflector is then applied
	/// from the right to the rows below.
	/// </summary>
	public static void ReduceFirst(ref double[,] a, int rows, int cols, ref double[] tau) {
		int count = Math.Min(rows, cols);
		double[] work = new double[rows + 1];
		double[] v = new double[cols + 1];
		double t = 0;
		tau = new double[count];

		for (int i = 0; i < count; i++) {
			// offset maps v[1..cols-i] onto a[i, i..cols-1]; with i = 2, v[1] is a[2,2].
			int offset = i - 1;
			for (int j = 1; j <= cols - i; j++) {
				v[j] = a[i, j + offset];
			}
			HouseholderReflector.GenerateReflector(ref v, cols - i, ref t);
			tau[i] = t;

			offset = 1 - i;
			for (int j = i; j < cols; j++) {
				a[i, j] = v[j + offset];
			}
			// Setting v[1] to 1 after the write-back keeps the stored diagonal value in a, while
			// the reflector applied below uses a leading 1.
			v[1] = 1;
			if (i < cols) {
				HouseholderReflector.ApplyReflectorRight(ref a, tau[i], ref v, i + 1, rows - 1, i, cols - 1, ref work);
			}
		}
	}

	/// <summary>
	/// Starts from the first cols columns of an identity with basisRows rows and applies the stored
	/// reflectors in reverse order, last first. If any size is zero or negative, it returns without
	/// assigning basis.
	/// </summary>
	public static void ComputeBasisLeft(ref double[,] a, int rows, int cols, ref double[] tau, int basisRows, ref double[,] basis) {
		if (rows <= 0 || cols <= 0 || basisRows <= 0) {
			return;
		}

		int count = Math.Min(Math.Min(rows, cols), basisRows);
		basis = new double[basisRows, cols];
		double[] v = new double[cols + 1];
		double[] work = new double[basisRows + 1];

		for (int i = 0; i < basisRows; i++) {
			for (int j = 0; j < cols; j++) {
				basis[i, j] = i == j ? 1 : 0;
			}
		}

		for (int i = count - 1; i >= 0; i--) {
			int offset = i - 1;
			for (int j = 1; j <= cols - i; j++) {
				v[j] = a[i, j + offset];
			}
			// The diagonal of a holds the triangular factor's value, so the leading 1 of the
			// reflector is restored here before it is applied.
			v[1] = 1;
			HouseholderReflector.ApplyReflectorRight(ref basis, tau[i], ref v, 0, basisRows - 1, i, cols - 1, ref work);
		}
	}

	/// <summary>
	/// Zero-fills a rows-by-cols array and then copies only the entries on or below the diagonal.
	/// With cols 2, row 3 copies a[3,0] and a[3,1] only.
	/// </summary>
	public static void CopyLowerTriangle(ref double[,] a, int rows, int cols, ref double[,] lower) {
		if (rows <= 0 || cols <= 0) {
			return;
		}

		lower = new double[rows, cols];
		for (int j = 0; j < cols; j++) {
			lower[0, j] = 0;
		}
		for (int i = 1; i < rows; i++) {
			for (int j = 0; j < cols; j++) {
				lower[i, j] = lower[0, j];
			}
		}
		for (int i = 0; i < rows; i++) {
			int last = Math.Min(i, cols - 1);
			for (int j = 0; j <= last; j++) {
				lower[i, j] = a[i, j];
			}
		}
	}

	/// <summary>
	/// Follows the same steps as ReduceFirst but with indices from 1. tau gets count + 1 entries
	/// with tau[0] unused, and a must be sized at least rows + 1 by cols + 1.
	/// </summary>
	public static void ReduceSecond(ref double[,] a, int rows, int cols, ref double[] tau) {
		int count = Math.Min(rows, cols);
		double[] work = new double[rows + 1];
		double[] v = new double[cols + 1];
		double t = 0;
		tau = new double[count + 1];

		for (int i = 1; i <= count; i++) {
			// Example: cols 5 and i 2 give length 4, so v[1..4] takes a[2, 2..5].
			int length = cols - i + 1;
			int offset = i - 1;
			for (int j = 1; j <= length; j++) {
				v[j] = a[i, j + offset];
			}
			HouseholderReflector.GenerateReflector(ref v, length, ref t);
			tau[i] = t;

			offset = 1 - i;
			for (int j = i; j <= cols; j++) {
				a[i, j] = v[j + offset];
			}
			v[1] = 1;
			if (i < cols) {
				HouseholderReflector.ApplyReflectorRight(ref a, tau[i], ref v, i + 1, rows, i, cols, ref work);
			}
		}
	}

	public static void ComputeBasisRight(ref double[,] a, int rows, int cols, ref double[] tau, int basisRows, ref double[,] basis) {
		// Returns early only when a size equals zero.
		if (rows == 0 || cols == 0 || basisRows == 0) {
			return;
		}

		int count = Math.Min(Math.Min(rows, cols), basisRows);
		basis = new double[basisRows + 1, cols + 1];
		double[] v = new double[cols + 1];
		double[] work = new double[basisRows + 1];

		for (int i = 1; i <= basisRows; i++) {
			for (int j = 1; j <= cols; j++) {
				basis[i, j] = i == j ? 1 : 0;
			}
		}

		for (int i = count; i >= 1; i--) {
			int length = cols - i + 1;
			int offset = i - 1;
			for (int j = 1; j <= length; j++) {
				v[j] = a[i, j + offset];
			}
			v[1] = 1;
			HouseholderReflector.ApplyReflectorRight(ref basis, tau[i], ref v, 1, basisRows, i, cols, ref work);
		}
	}

	/// <summary>
	/// Reduces a clone of a, so the caller's array is left untouched. lower receives the factor
	/// with zeros above the diagonal, and basis receives a cols-by-cols basis, both indexed from 1.
	/// If cols is zero or less, both outputs stay as passed.
	/// </summary>
	public static void ComputeBasisBoth(double[,] a, int rows, int cols, ref double[,] lower, ref double[,] basis) {
		double[] tau = new double[0];
		a = (double[,])a.Clone();
		if (cols <= 0) {
			return;
		}

		basis = new double[cols + 1, cols + 1];
		lower = new double[rows + 1, cols + 1];
		ReduceSecond(ref a, rows, cols, ref tau);

		for (int i = 1; i <= rows; i++) {
			for (int j = 1; j <= cols; j++) {
				lower[i, j] = j > i ? 0 : a[i, j];
			}
		}

		ComputeBasisRight(ref a, rows, cols, ref tau, cols, ref basis);
	}
}
