/*
 * Computes a singular value decomposition of a rows by columns matrix. DecomposeZeroBased works on
 * arrays indexed from 0 and DecomposeOneBased on arrays indexed from 1, calling the OneBased or
 * Full counterparts of the same helpers. Each clones the input, sizes u and vt from uNeeded and
 * vtNeeded, then takes one of four paths by shape: very tall (rows > 1.6 * columns), very wide
 * (columns > 1.6 * rows), square or moderately wide, or moderately tall. The very tall and very
 * wide paths first factor A, then work on a square block of the result. Every path runs
 * BidiagonalHelpers to reduce and unpack, then BidiagonalSolver, whose bool becomes the result;
 * additionalMemory chooses between applying stored factors in place and building explicit factors
 * that are multiplied afterwards.
 */
using System;

internal sealed class MatrixDecomposition
{
	// SVD Singular value decomposition
	public static bool DecomposeZeroBased(
		double[,] matrix,
		int rows,
		int columns,
		int uNeeded,
		int vtNeeded,
		int additionalMemory,
		ref double[] singularValues,
		ref double[,] u,
		ref double[,] vt)
	{
		int i;
		int j;
		bool result;
		int uColumns, minMn, vtColumns, vtRows, uRows;
		double[] superDiagonal = new double[0];
		bool isUpper;
		double[] work = new double[0];
		double[,] temp = new double[0, 0];
		double[] tauQ = new double[0];
		double[] tauP = new double[0];
		double[] tau = new double[0];

		result = false;
		isUpper = false;
		minMn = 0;
		uColumns = 0;
		vtRows = 0;
		uRows = 0;
		vtColumns = 0;

		// The caller's array is left untouched; every later step overwrites this local copy.
		matrix = (double[,])matrix.Clone();

		result = true;
		// Empty input returns true at once, leaving singularValues, u and vt as the caller passed
		// them.
		if (rows == 0 | columns == 0)
		{
			return result;
		}
		minMn = Math.Min(rows, columns);
		// The array has minMn + 1 entries even here; a 5 by 3 input gives length 4.
		singularValues = new double[minMn + 1];
		uColumns = 0;
		uRows = 0;
		// uNeeded 1 gives rows by minMn, 2 gives rows by rows; for a 5 by 3 input that is 5 by 3
		// or 5 by 5. Any other value leaves uRows and uColumns 0 and u as passed.
		if (uNeeded == 1)
		{
			uRows = rows;
			uColumns = minMn;
			u = new double[uRows, uColumns];
		}
		if (uNeeded == 2)
		{
			uRows = rows;
			uColumns = rows;
			u = new double[uRows, uColumns];
		}
		vtRows = 0;
		vtColumns = 0;
		// vtNeeded 1 gives minMn by columns, 2 gives columns by columns; other values leave vt as
		// passed and its sizes 0.
		if (vtNeeded == 1)
		{
			vtRows = minMn;
			vtColumns = columns;
			vt = new double[vtRows, vtColumns];
		}
		if (vtNeeded == 2)
		{
			vtRows = columns;
			vtColumns = columns;
			vt = new double[vtRows, vtColumns];
		}
		// Example: a 10 by 6 input takes this path (10 > 9.6), while a 9 by 6 input falls through
		// to the moderately tall path.
		if (rows > 1.6 * columns)
		{

			// A is very tall.
			// Represent A = QR
			if (uNeeded == 0)
			{

				// No left singular vectors  to be computed
				MatrixDecomposition2.DecomposeQr(ref matrix, rows, columns, ref tau);
				// Clears everything below the diagonal of the leading columns by columns block, so
				// the reduction sees only the upper-triangular square factor.
				for (i = 0; i <= columns - 1; i++)
				{
					for (j = 0; j <= i - 1; j++)
					{
						matrix[i, j] = 0;
					}
				}
				BidiagonalHelpers.Reduce(ref matrix, columns, columns, ref tauQ, ref tauP);
				BidiagonalHelpers.UnpackPt(ref matrix, columns, columns, ref tauP, vtRows, ref vt);
				BidiagonalHelpers.UnpackDiagonals(ref matrix, columns, columns, ref isUpper, ref singularValues, ref superDiagonal);
				// u is passed with 0 rows because no left vectors are wanted; only vt is updated.
				result = BidiagonalSolver.Solve(ref singularValues, superDiagonal, columns, isUpper, true, ref u, 0, ref matrix, 0, ref vt, vtColumns);
				return result;
			}
			MatrixDecomposition2.DecomposeQr(ref matrix, rows, columns, ref tau);
			// ComputeQ reads matrix, so it must run before the zeroing loop below overwrites the
			// lower part of the block.
			MatrixDecomposition2.ComputeQ(ref matrix, rows, columns, ref tau, uColumns, ref u);
			for (i = 0; i <= columns - 1; i++)
			{
				for (j = 0; j <= i - 1; j++)
				{
					matrix[i, j] = 0;
				}
			}
			BidiagonalHelpers.Reduce(ref matrix, columns, columns, ref tauQ, ref tauP);
			BidiagonalHelpers.UnpackPt(ref matrix, columns, columns, ref tauP, vtRows, ref vt);
			BidiagonalHelpers.UnpackDiagonals(ref matrix, columns, columns, ref isUpper, ref singularValues, ref superDiagonal);
			// Below 1, MultiplyByQ applies the reduction's Q onto u and the solver updates u's
			// rows directly. Otherwise Q is unpacked into temp, solved on, and multiplied in at
			// the end.
			if (additionalMemory < 1)
			{
				BidiagonalHelpers.MultiplyByQ(ref matrix, columns, columns, ref tauQ, ref u, rows, columns, true, false);
				result = BidiagonalSolver.Solve(ref singularValues, superDiagonal, columns, isUpper, true, ref u, rows, ref matrix, 0, ref vt, vtColumns);
			}
			else
			{
				work = new double[Math.Max(rows, columns) + 1];
				BidiagonalHelpers.UnpackQ(ref matrix, columns, columns, ref tauQ, columns, ref temp);
				// Moves u into matrix, whose bidiagonal data is no longer needed after
				// UnpackDiagonals, so that u can receive the final product.
				MatrixOps.copymatrix(ref u, 0, rows - 1, 0, columns - 1, ref matrix, 0, rows - 1, 0, columns - 1);
				MatrixOps.inplacetranspose(ref temp, 0, columns - 1, 0, columns - 1, ref work);
				result = BidiagonalSolver.Solve(ref singularValues, superDiagonal, columns, isUpper, true, ref u, 0, ref temp, columns, ref vt, vtColumns);
				// Multiplies the rows by columns copy in matrix by the transpose of temp and
				// writes the product into u, with work as scratch.
				MatrixOps.matrixmatrixmultiply(ref matrix, 0, rows - 1, 0, columns - 1, false, ref temp, 0, columns - 1, 0, columns - 1, true, 1, ref u, 0, rows - 1, 0, columns - 1, 0, ref work);
			}
			return result;
		}
		// Example: a 4 by 7 input takes this path (7 > 6.4).
		if (columns > 1.6 * rows)
		{

			// A is very wide
			// Represent A = transpose(Q)*B
			if (vtNeeded == 0)
			{

				// No right singular vectors to be computed
				MatrixReducer.ReduceFirst(ref matrix, rows, columns, ref tau);
				// Clears everything above the diagonal of the leading rows by rows block, leaving
				// a lower-triangular square for the reduction.
				for (i = 0; i <= rows - 1; i++)
				{
					for (j = i + 1; j <= rows - 1; j++)
					{
						matrix[i, j] = 0;
					}
				}
				BidiagonalHelpers.Reduce(ref matrix, rows, rows, ref tauQ, ref tauP);
				BidiagonalHelpers.UnpackQ(ref matrix, rows, rows, ref tauQ, uColumns, ref u);
				BidiagonalHelpers.UnpackDiagonals(ref matrix, rows, rows, ref isUpper, ref singularValues, ref superDiagonal);
				work = new double[rows + 1];
				// This inplacetranspose call is paired with the one after the solver on the same range
				// of u. Keep both or neither.
				MatrixOps.inplacetranspose(ref u, 0, uRows - 1, 0, uColumns - 1, ref work);
				// vt is passed with 0 columns because no right vectors are wanted.
				result = BidiagonalSolver.Solve(ref singularValues, superDiagonal, rows, isUpper, true, ref matrix, 0, ref u, uRows, ref vt, 0);
				MatrixOps.inplacetranspose(ref u, 0, uRows - 1, 0, uColumns - 1, ref work);
				return result;
			}
			MatrixReducer.ReduceFirst(ref matrix, rows, columns, ref tau);
			// ComputeBasisLeft fills vt from matrix before the zeroing loop changes it.
			MatrixReducer.ComputeBasisLeft(ref matrix, rows, columns, ref tau, vtRows, ref vt);
			for (i = 0; i <= rows - 1; i++)
			{
				for (j = i + 1; j <= rows - 1; j++)
				{
					matrix[i, j] = 0;
				}
			}
			BidiagonalHelpers.Reduce(ref matrix, rows, rows, ref tauQ, ref tauP);
			BidiagonalHelpers.UnpackQ(ref matrix, rows, rows, ref tauQ, uColumns, ref u);
			BidiagonalHelpers.UnpackDiagonals(ref matrix, rows, rows, ref isUpper, ref singularValues, ref superDiagonal);
			work = new double[Math.Max(rows, columns) + 1];
			// Pairs with the inplacetranspose call just before the return. Both branches of the if
			// below lie between them.
			MatrixOps.inplacetranspose(ref u, 0, uRows - 1, 0, uColumns - 1, ref work);
			// Below 1, MultiplyByP applies P onto vt and the solver updates all its columns.
			// Otherwise P transposed is unpacked into temp, solved on, and multiplied into vt
			// afterwards.
			if (additionalMemory < 1)
			{
				BidiagonalHelpers.MultiplyByP(ref matrix, rows, rows, ref tauP, ref vt, rows, columns, false, true);
				result = BidiagonalSolver.Solve(ref singularValues, superDiagonal, rows, isUpper, true, ref matrix, 0, ref u, uRows, ref vt, columns);
			}
			else
			{
				BidiagonalHelpers.UnpackPt(ref matrix, rows, rows, ref tauP, rows, ref temp);
				result = BidiagonalSolver.Solve(ref singularValues, superDiagonal, rows, isUpper, true, ref matrix, 0, ref u, uRows, ref temp, rows);
				// vt is both an operand and the destination of the product, so its contents are
				// first copied into matrix.
				MatrixOps.copymatrix(ref vt, 0, rows - 1, 0, columns - 1, ref matrix, 0, rows - 1, 0, columns - 1);
				MatrixOps.matrixmatrixmultiply(ref temp, 0, rows - 1, 0, rows - 1, false, ref matrix, 0, rows - 1, 0, columns - 1, false, 1, ref vt, 0, rows - 1, 0, columns - 1, 0, ref work);
			}
			MatrixOps.inplacetranspose(ref u, 0, uRows - 1, 0, uColumns - 1, ref work);
			return result;
		}
		// Moderate shapes skip the preliminary factorization and reduce the whole matrix; the
		// order passed to the solver is minMn.
		if (rows <= columns)
		{

			// Matrix is square or moderately wide
			BidiagonalHelpers.Reduce(ref matrix, rows, columns, ref tauQ, ref tauP);
			BidiagonalHelpers.UnpackQ(ref matrix, rows, columns, ref tauQ, uColumns, ref u);
			BidiagonalHelpers.UnpackPt(ref matrix, rows, columns, ref tauP, vtRows, ref vt);
			BidiagonalHelpers.UnpackDiagonals(ref matrix, rows, columns, ref isUpper, ref singularValues, ref superDiagonal);
			work = new double[rows + 1];
			MatrixOps.inplacetranspose(ref u, 0, uRows - 1, 0, uColumns - 1, ref work);
			result = BidiagonalSolver.Solve(ref singularValues, superDiagonal, minMn, isUpper, true, ref matrix, 0, ref u, uRows, ref vt, vtColumns);
			MatrixOps.inplacetranspose(ref u, 0, uRows - 1, 0, uColumns - 1, ref work);
			return result;
		}
		else
		{

			// Matrix is moderately tall
			BidiagonalHelpers.Reduce(ref matrix, rows, columns, ref tauQ, ref tauP);
			BidiagonalHelpers.UnpackQ(ref matrix, rows, columns, ref tauQ, uColumns, ref u);
			BidiagonalHelpers.UnpackPt(ref matrix, rows, columns, ref tauP, vtRows, ref vt);
			BidiagonalHelpers.UnpackDiagonals(ref matrix, rows, columns, ref isUpper, ref singularValues, ref superDiagonal);
			// With additionalMemory below 2, or when no u is wanted, the solver updates u's rows
			// directly.
			if (additionalMemory < 2 | uNeeded == 0)
			{
				result = BidiagonalSolver.Solve(ref singularValues, superDiagonal, minMn, isUpper, true, ref u, uRows, ref matrix, 0, ref vt, vtColumns);
			}
			else
			{
				// temp is minMn x rows. copyandtranspose fills it from u before the solver, and the
				// second copyandtranspose writes it back into u afterwards.
				temp = new double[minMn, rows];
				MatrixOps.copyandtranspose(ref u, 0, rows - 1, 0, minMn - 1, ref temp, 0, minMn - 1, 0, rows - 1);
				// u is passed with 0 rows, so only temp carries the left vectors through the
				// solver.
				result = BidiagonalSolver.Solve(ref singularValues, superDiagonal, minMn, isUpper, true, ref u, 0, ref temp, rows, ref vt, vtColumns);
				MatrixOps.copyandtranspose(ref temp, 0, minMn - 1, 0, rows - 1, ref u, 0, rows - 1, 0, minMn - 1);
			}
			return result;
		}
	}


	/// <summary>
	/// Same paths and steps as DecomposeZeroBased, but every array gets one extra row and column,
	/// and all loops and ranges in this method run from 1.
	/// </summary>
	public static bool DecomposeOneBased(
		double[,] matrix,
		int rows,
		int columns,
		int uNeeded,
		int vtNeeded,
		int additionalMemory,
		ref double[] singularValues,
		ref double[,] u,
		ref double[,] vt)
	{
		int i;
		int j;
		bool result;
		int uColumns, minMn, vtColumns, vtRows, uRows;
		double[] superDiagonal = new double[0];
		bool isUpper;
		double[] work = new double[0];
		double[,] temp = new double[0, 0];
		double[] tauQ = new double[0];
		double[] tauP = new double[0];
		double[] tau = new double[0];

		result = false;
		isUpper = false;
		minMn = 0;
		uColumns = 0;
		vtRows = 0;
		uRows = 0;
		vtColumns = 0;

		matrix = (double[,])matrix.Clone();

		result = true;
		if (rows == 0 | columns == 0)
		{
			return result;
		}
		minMn = Math.Min(rows, columns);
		singularValues = new double[minMn + 1];
		uColumns = 0;
		uRows = 0;
		if (uNeeded == 1)
		{
			uRows = rows;
			uColumns = minMn;
			// Example: a 5 by 3 input with uNeeded 1 gives a 6 by 4 array, so indices 1..5 and
			// 1..3 fit.
			u = new double[uRows + 1, uColumns + 1];
		}
		if (uNeeded == 2)
		{
			uRows = rows;
			uColumns = rows;
			u = new double[uRows + 1, uColumns + 1];
		}
		vtRows = 0;
		vtColumns = 0;
		if (vtNeeded == 1)
		{
			vtRows = minMn;
			vtColumns = columns;
			vt = new double[vtRows + 1, vtColumns + 1];
		}
		if (vtNeeded == 2)
		{
			vtRows = columns;
			vtColumns = columns;
			vt = new double[vtRows + 1, vtColumns + 1];
		}
		if (rows > 1.6 * columns)
		{

			// A is very tall.
			// Represent A = QR
			if (uNeeded == 0)
			{

				// No left singular vectors  to be computed
				MatrixDecomposition2.DecomposeQrFull(ref matrix, rows, columns, ref tau);
				// Starts at row 2 because row 1 has nothing left of the diagonal; for columns 3 it
				// clears [2,1], [3,1] and [3,2].
				for (i = 2; i <= columns; i++)
				{
					for (j = 1; j <= i - 1; j++)
					{
						matrix[i, j] = 0;
					}
				}
				BidiagonalHelpers.ReduceOneBased(ref matrix, columns, columns, ref tauQ, ref tauP);
				BidiagonalHelpers.UnpackPtOneBased(ref matrix, columns, columns, ref tauP, vtRows, ref vt);
				BidiagonalHelpers.UnpackDiagonalsOneBased(ref matrix, columns, columns, ref isUpper, ref singularValues, ref superDiagonal);
				// The boolean passed to SolveOneBased is false here, while the zero-based method
				// passes true to Solve.
				result = BidiagonalSolver.SolveOneBased(ref singularValues, superDiagonal, columns, isUpper, false, ref u, 0, ref matrix, 0, ref vt, vtColumns);
				return result;
			}
			MatrixDecomposition2.DecomposeQrFull(ref matrix, rows, columns, ref tau);
			// ComputeQFull reads matrix, so it runs before the zeroing loop below.
			MatrixDecomposition2.ComputeQFull(ref matrix, rows, columns, ref tau, uColumns, ref u);
			for (i = 2; i <= columns; i++)
			{
				for (j = 1; j <= i - 1; j++)
				{
					matrix[i, j] = 0;
				}
			}
			BidiagonalHelpers.ReduceOneBased(ref matrix, columns, columns, ref tauQ, ref tauP);
			BidiagonalHelpers.UnpackPtOneBased(ref matrix, columns, columns, ref tauP, vtRows, ref vt);
			BidiagonalHelpers.UnpackDiagonalsOneBased(ref matrix, columns, columns, ref isUpper, ref singularValues, ref superDiagonal);
			// Same split as the zero-based method: apply Q in place below 1, otherwise unpack it
			// into temp and multiply at the end.
			if (additionalMemory < 1)
			{
				BidiagonalHelpers.MultiplyByQOneBased(ref matrix, columns, columns, ref tauQ, ref u, rows, columns, true, false);
				result = BidiagonalSolver.SolveOneBased(ref singularValues, superDiagonal, columns, isUpper, false, ref u, rows, ref matrix, 0, ref vt, vtColumns);
			}
			else
			{
				work = new double[Math.Max(rows, columns) + 1];
				BidiagonalHelpers.UnpackQOneBased(ref matrix, columns, columns, ref tauQ, columns, ref temp);
				// Ranges run 1..rows and 1..columns to match the one-based layout.
				MatrixOps.copymatrix(ref u, 1, rows, 1, columns, ref matrix, 1, rows, 1, columns);
				MatrixOps.inplacetranspose(ref temp, 1, columns, 1, columns, ref work);
				result = BidiagonalSolver.SolveOneBased(ref singularValues, superDiagonal, columns, isUpper, false, ref u, 0, ref temp, columns, ref vt, vtColumns);
				MatrixOps.matrixmatrixmultiply(ref matrix, 1, rows, 1, columns, false, ref temp, 1, columns, 1, columns, true, 1, ref u, 1, rows, 1, columns, 0, ref work);
			}
			return result;
		}
		if (columns > 1.6 * rows)
		{

			// A is very wide.
			// Represent A = transpose(Q)*B
			if (vtNeeded == 0)
			{

				// No right singular vectors to be computed
				MatrixReducer.ReduceSecond(ref matrix, rows, columns, ref tau);
				// Stops at row rows - 1 because the last row has nothing right of the diagonal;
				// for rows 3 it clears [1,2], [1,3] and [2,3].
				for (i = 1; i <= rows - 1; i++)
				{
					for (j = i + 1; j <= rows; j++)
					{
						matrix[i, j] = 0;
					}
				}
				BidiagonalHelpers.ReduceOneBased(ref matrix, rows, rows, ref tauQ, ref tauP);
				BidiagonalHelpers.UnpackQOneBased(ref matrix, rows, rows, ref tauQ, uColumns, ref u);
				BidiagonalHelpers.UnpackDiagonalsOneBased(ref matrix, rows, rows, ref isUpper, ref singularValues, ref superDiagonal);
				work = new double[rows + 1];
				// Paired with the transpose after the solver on the same range of u; keep both or
				// neither.
				MatrixOps.inplacetranspose(ref u, 1, uRows, 1, uColumns, ref work);
				result = BidiagonalSolver.SolveOneBased(ref singularValues, superDiagonal, rows, isUpper, false, ref matrix, 0, ref u, uRows, ref vt, 0);
				MatrixOps.inplacetranspose(ref u, 1, uRows, 1, uColumns, ref work);
				return result;
			}
			MatrixReducer.ReduceSecond(ref matrix, rows, columns, ref tau);
			// ComputeBasisRight fills vt from matrix before the zeroing loop changes it.
			MatrixReducer.ComputeBasisRight(ref matrix, rows, columns, ref tau, vtRows, ref vt);
			for (i = 1; i <= rows - 1; i++)
			{
				for (j = i + 1; j <= rows; j++)
				{
					matrix[i, j] = 0;
				}
			}
			BidiagonalHelpers.ReduceOneBased(ref matrix, rows, rows, ref tauQ, ref tauP);
			BidiagonalHelpers.UnpackQOneBased(ref matrix, rows, rows, ref tauQ, uColumns, ref u);
			BidiagonalHelpers.UnpackDiagonalsOneBased(ref matrix, rows, rows, ref isUpper, ref singularValues, ref superDiagonal);
			work = new double[Math.Max(rows, columns) + 1];
			// Paired with the transpose just before the return; both branches below lie between
			// them.
			MatrixOps.inplacetranspose(ref u, 1, uRows, 1, uColumns, ref work);
			if (additionalMemory < 1)
			{
				BidiagonalHelpers.MultiplyByPOneBased(ref matrix, rows, rows, ref tauP, ref vt, rows, columns, false, true);
				result = BidiagonalSolver.SolveOneBased(ref singularValues, superDiagonal, rows, isUpper, false, ref matrix, 0, ref u, uRows, ref vt, columns);
			}
			else
			{
				BidiagonalHelpers.UnpackPtOneBased(ref matrix, rows, rows, ref tauP, rows, ref temp);
				result = BidiagonalSolver.SolveOneBased(ref singularValues, superDiagonal, rows, isUpper, false, ref matrix, 0, ref u, uRows, ref temp, rows);
				// vt is both an operand and the destination of the product, so it is first copied
				// into matrix.
				MatrixOps.copymatrix(ref vt, 1, rows, 1, columns, ref matrix, 1, rows, 1, columns);
				MatrixOps.matrixmatrixmultiply(ref temp, 1, rows, 1, rows, false, ref matrix, 1, rows, 1, columns, false, 1, ref vt, 1, rows, 1, columns, 0, ref work);
			}
			MatrixOps.inplacetranspose(ref u, 1, uRows, 1, uColumns, ref work);
			return result;
		}
		if (rows <= columns)
		{

			// Matrix is square or moderately wide
			BidiagonalHelpers.ReduceOneBased(ref matrix, rows, columns, ref tauQ, ref tauP);
			BidiagonalHelpers.UnpackQOneBased(ref matrix, rows, columns, ref tauQ, uColumns, ref u);
			BidiagonalHelpers.UnpackPtOneBased(ref matrix, rows, columns, ref tauP, vtRows, ref vt);
			BidiagonalHelpers.UnpackDiagonalsOneBased(ref matrix, rows, columns, ref isUpper, ref singularValues, ref superDiagonal);
			work = new double[rows + 1];
			MatrixOps.inplacetranspose(ref u, 1, uRows, 1, uColumns, ref work);
			result = BidiagonalSolver.SolveOneBased(ref singularValues, superDiagonal, minMn, isUpper, false, ref matrix, 0, ref u, uRows, ref vt, vtColumns);
			MatrixOps.inplacetranspose(ref u, 1, uRows, 1, uColumns, ref work);
			return result;
		}
		else
		{

			// Matrix is moderately tall
			BidiagonalHelpers.ReduceOneBased(ref matrix, rows, columns, ref tauQ, ref tauP);
			BidiagonalHelpers.UnpackQOneBased(ref matrix, rows, columns, ref tauQ, uColumns, ref u);
			BidiagonalHelpers.UnpackPtOneBased(ref matrix, rows, columns, ref tauP, vtRows, ref vt);
			BidiagonalHelpers.UnpackDiagonalsOneBased(ref matrix, rows, columns, ref isUpper, ref singularValues, ref superDiagonal);
			// With additionalMemory below 2, or no u wanted, the solver updates u's rows directly;
			// otherwise u goes through temp transposed.
			if (additionalMemory < 2 | uNeeded == 0)
			{
				result = BidiagonalSolver.SolveOneBased(ref singularValues, superDiagonal, minMn, isUpper, false, ref u, uRows, ref matrix, 0, ref vt, vtColumns);
			}
			else
			{
				// Sized minMn+1 by rows+1 so that the one-based ranges used by copyandtranspose fit.
				temp = new double[minMn + 1, rows + 1];
				MatrixOps.copyandtranspose(ref u, 1, rows, 1, minMn, ref temp, 1, minMn, 1, rows);
				result = BidiagonalSolver.SolveOneBased(ref singularValues, superDiagonal, minMn, isUpper, false, ref u, 0, ref temp, rows, ref vt, vtColumns);
				MatrixOps.copyandtranspose(ref temp, 1, minMn, 1, rows, ref u, 1, rows, 1, minMn);
			}
			return result;
		}
	}
}
