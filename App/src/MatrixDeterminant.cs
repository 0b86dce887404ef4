public sealed class MatrixDeterminant {
	public static double DeterminantFromFactors(double[,] LUcolj, int[] indx, int n) {
		double result = 0.0;
		int i = 0;
		int sign = 0;
		result = 1.0;
		sign = 1;
		
		// The determinant is the product of the diagonal of the factored matrix, negated once per
		// row swap recorded in indx.
		for (i = 0; i <= n - 1; i++) {
			result *= LUcolj[i, i];
			if (indx[i] != i) {
				sign = -sign;
			}
		}

		result *= sign;
		return result;
	}

	public static double Determinant(double[,] a) {
		return DeterminantWithSize(a, a.GetLength(0));
	}

	public static double DeterminantWithSize(double[,] aInput, int n) {
		int[] pivots = new int[0];
		// Factoring is done in place, so a copy keeps the caller's matrix unchanged.
		double[,] a = (double[,])aInput.Clone();
		matinv.rmatrixlu(ref a, n, n, ref pivots);
		return DeterminantFromFactors(a, pivots, n);
	}
}
