using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Determinant and inverse through the LU factors with row pivoting.
    /// </summary>
    public class SolverMatrixInverseTests
    {
        [Fact]
        public void PivotedMatrixGivesSignedDeterminantAndInverse()
        {
            // A zero first pivot forces a row swap, which flips the determinant's sign.
            var a = new double[,] { { 0, 2, 1 }, { 1, 1, 0 }, { 2, 0, 3 } };

            Assert.Equal(-8, MatrixDeterminant.Determinant(a), 9);

            double[,] inverse = (double[,])a.Clone();
            MatrixMath.Normalize(ref inverse);
            double[,] product = MatrixMath.Multiply(a, inverse);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    Assert.Equal(i == j ? 1 : 0, product[i, j], 9);
        }
    }
}
