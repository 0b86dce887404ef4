using System;
using System.Linq;
using zalleLixMath;
using Xunit;

namespace Tests.zalleLixMath
{
    public class FittingTests
    {
        [Fact]
        public void RigidMotionBetweenTwoPointSetsIsRecovered()
        {
            var rotation = new Quaternion(Math.Cos(0.4), 0.3 * Math.Sin(0.4), 0.9 * Math.Sin(0.4), -0.3 * Math.Sin(0.4)).Normalize();
            var shift = new Vector3d(0.5, -1, 2);
            Vector3d[] a = { new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 2, 0), new Vector3d(0, 0, 3), new Vector3d(1, 1, 1) };
            Vector3d[] b = a.Select(p => rotation.Rotate(p) + shift).ToArray();

            var fit = Rotation3DProblem.FindTranslationRotation(a, b);

            for (int i = 0; i < a.Length; i++)
            {
                var mapped = fit.Rotation.Rotate(a[i] - fit.RotationPivot) + fit.RotationPivot + fit.Translation;
                Assert.True((mapped - b[i]).Length < 1e-9);
            }
        }

        [Fact]
        public void RectangleIsFoundInAFilledTurnedPatch()
        {
            // A 0.6 × 0.2 rectangle centred at (0.1, -0.05), turned by 10 degrees.
            double angle = 10 * Math.PI / 180;
            var u = new Vector2d(Math.Cos(angle), Math.Sin(angle));
            var v = new Vector2d(-u.Y, u.X);
            var points = (from i in Enumerable.Range(0, 61)
                          from j in Enumerable.Range(0, 21)
                          select new Vector2d(0.1, -0.05) + u * (i * 0.01 - 0.3) + v * (j * 0.01 - 0.1)).ToArray();

            var rect = Rectangulator.ApplyFor2d(points, Enumerable.Repeat(1, points.Length).ToArray(), 30, 10, 25, 1, 0.01, 0.01);

            Assert.Equal(0.1, rect.Center.X, 2);
            Assert.Equal(-0.05, rect.Center.Y, 2);
            Assert.True((rect.HorizontalAxis - u).Length < 1e-6);
            Assert.Equal(0.3, rect.HorizontalHalfSize, 2);
            Assert.Equal(0.1, rect.VerticalHalfSize, 2);
        }

        [Fact]
        public void KMeansSeparatesDistantGroups()
        {
            var random = new Random(5);
            double[][] data = Enumerable.Range(0, 40)
                .Select(i => new[] { (i < 20 ? 0.2 : 0.8) + random.NextDouble() * 0.01, 0.5 + random.NextDouble() * 0.01 })
                .ToArray();

            int[] clusters = new KMeansClustering(2, data, 100).Cluster(3, out _, out double[][] centroids, out double[] errors);

            Assert.All(clusters.Take(20), c => Assert.Equal(clusters[0], c));
            Assert.All(clusters.Skip(20), c => Assert.Equal(clusters[20], c));
            Assert.NotEqual(clusters[0], clusters[20]);
            Assert.Equal(0.8, centroids[clusters[20]][0], 1);
            Assert.True(errors.All(e => e < 0.02));
        }
    }
}
