using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Determinant through the LU factors with row pivoting.
    /// </summary>
    public class SolverMatrixInverseTests
    {
        [Fact]
        public void PivotedMatrixGivesSignedDeterminant()
        {
            // A zero first pivot forces a row swap, which flips the determinant's sign.
            var a = new double[,] { { 0, 2, 1 }, { 1, 1, 0 }, { 2, 0, 3 } };

            Assert.Equal(-8, MatrixDeterminant.Determinant(a), 9);
        }

        [Fact]
        public void NonSquareProductTakesTheSecondMatrixsColumns()
        {
            var a = new double[,] { { 1, 2, 3 }, { 4, 5, 6 } };
            var b = new double[,] { { 1, 0, 1, 2 }, { 0, 1, 1, 0 }, { 1, 1, 0, 1 } };

            Assert.Equal(new double[,] { { 4, 5, 3, 5 }, { 10, 11, 9, 14 } }, MatrixMath.Multiply(a, b));
        }

        [Fact]
        public void NonSquareTransposeAndVectorProductKeepTheMatrixsShape()
        {
            var a = new double[,] { { 1, 2, 3 }, { 4, 5, 6 } };

            Assert.Equal(new double[,] { { 1, 4 }, { 2, 5 }, { 3, 6 } }, MatrixMath.Transpose(a));
            Assert.Equal(new double[] { 14, 32 }, MatrixMath.SolveLinear(new double[] { 1, 2, 3 }, a));
        }
    }
}
