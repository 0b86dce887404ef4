using System;
using Xunit;
using zalleLixMath;

namespace Tests.App
{
    /// <summary>
    /// Principal axes of a point cloud (the body fit of the pose estimator) and the singular value
    /// decomposition under them.
    /// </summary>
    public class SolverPrincipalAxesTests
    {
        [Fact]
        public void FlatCloudGivesItsSpreadsAndNormal()
        {
            var centre = new Vector3d(1, 2, 3);
            var along = new Vector3d(1, 1, 0) / Math.Sqrt(2);
            var across = new Vector3d(-1, 1, 0) / Math.Sqrt(2);
            var points = new[]
            {
                centre + along * 3 + across, centre + along * 3 - across,
                centre - along * 3 + across, centre - along * 3 - across,
            };

            PrincipalAxes.AxisFit fit = PrincipalAxes.ComputePrincipalAxes(points);

            Assert.Equal(4, fit.TotalWeight);
            Assert.Equal(0, (fit.Centroid - centre).Length, 9);
            Assert.Equal(3, fit.Length1, 6);
            Assert.Equal(1, fit.Length2, 6);
            Assert.Equal(0, fit.Length3, 6);
            Assert.Equal(1, Math.Abs(fit.Axis1 | along), 9);
            Assert.Equal(1, Math.Abs(fit.Axis2 | across), 9);
            Assert.Equal(1, Math.Abs(fit.Axis3.Z), 9);
        }

        [Theory]
        [InlineData(7, 2)] // very tall: QR first
        [InlineData(2, 6)] // very wide: LQ first
        [InlineData(5, 4)]
        public void DecompositionRebuildsTheMatrix(int rows, int columns)
        {
            var random = new Random(rows * 10 + columns);
            var a = new double[rows, columns];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    a[i, j] = random.NextDouble() * 2 - 1;
            double[] w = new double[0];
            double[,] u = new double[0, 0], vt = new double[0, 0];

            Assert.True(MatrixDecomposition.DecomposeZeroBased(a, rows, columns, 1, 1, 2, ref w, ref u, ref vt));

            int k = Math.Min(rows, columns);
            for (int i = 1; i < k; i++)
                Assert.True(w[i - 1] >= w[i]);
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                {
                    double sum = 0;
                    for (int m = 0; m < k; m++)
                        sum += u[i, m] * w[m] * vt[m, j];
                    Assert.Equal(a[i, j], sum, 9);
                }
        }
    }
}
