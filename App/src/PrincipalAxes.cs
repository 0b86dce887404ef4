using System;
using zalleLixMath;

public static class PrincipalAxes
{
    /// <summary>
    /// Every point gets weight 1, so TotalWeight equals data.Length.
    /// </summary>
    public static AxisFit ComputePrincipalAxes(Vector3d[] data)
    {
        return ComputePrincipalAxes(data, null, data.Length);
    }

    /// <summary>
    /// Only the first n entries of data and weights are used. Weights may be null, which counts
    /// every point once.
    /// </summary>
    public static AxisFit ComputePrincipalAxes(Vector3d[] data, double[] weights, int n)
    {
        if (data == null)
            throw new ArgumentNullException("data");
        // n may be zero. The centroid and covariance then divide by a zero total weight and give
        // NaN.
        if (n < 0 || n > data.Length || (weights != null && n > weights.Length))
            throw new ArgumentOutOfRangeException("n");

        var matrix = new double[3, 3];

        AxisFit result;
        result.TotalWeight = 0;
        result.Centroid = new Vector3d();

        Vector3d r;
        for (int i = 0; i < n; i++)
        {
            r = data[i];
            double weight = weights == null ? 1 : weights[i];
            result.TotalWeight += weight;
            result.Centroid += r * weight;

            // Only the lower triangle is accumulated. The upper triangle is mirrored from it after
            // the means are removed.
            matrix[0, 0] += r.X * r.X * weight;
            matrix[1, 1] += r.Y * r.Y * weight;
            matrix[2, 2] += r.Z * r.Z * weight;
            matrix[1, 0] += r.Y * r.X * weight;
            matrix[2, 0] += r.Z * r.X * weight;
            matrix[2, 1] += r.Z * r.Y * weight;
        }

        result.Centroid /= result.TotalWeight;
        // Variance is E[x²] minus mean². For example, points at x=0 and x=2 with weight 1 give
        // E[x²]=2 and mean 1, so the variance is 1 and the axis length is 1.
        matrix[0, 0] = matrix[0, 0] / result.TotalWeight - result.Centroid.X * result.Centroid.X;
        matrix[1, 1] = matrix[1, 1] / result.TotalWeight - result.Centroid.Y * result.Centroid.Y;
        matrix[2, 2] = matrix[2, 2] / result.TotalWeight - result.Centroid.Z * result.Centroid.Z;
        // The chained assignment keeps the matrix symmetric, which the eigen decomposition relies
        // on.
        matrix[1, 0] = matrix[0, 1] = matrix[1, 0] / result.TotalWeight - result.Centroid.Y * result.Centroid.X;
        matrix[2, 0] = matrix[0, 2] = matrix[2, 0] / result.TotalWeight - result.Centroid.Z * result.Centroid.X;
        matrix[2, 1] = matrix[1, 2] = matrix[2, 1] / result.TotalWeight - result.Centroid.Z * result.Centroid.Y;

        double[,] ev = new double[3, 3];
        double[] d = new double[3];
        double[,] temp = new double[3, 3];

        MatrixDecomposition.DecomposeZeroBased(matrix, 3, 3, 2, 2, 2, ref d, ref ev, ref temp);

        // Each eigenvector is a column of ev, and d holds its eigenvalue. The length is the square
        // root of that variance, so it is a standard deviation in data units.
        result.Axis1 = new Vector3d(ev[0, 0], ev[1, 0], ev[2, 0]);
        result.Length1 = Math.Sqrt(d[0]);
        result.Axis2 = new Vector3d(ev[0, 1], ev[1, 1], ev[2, 1]);
        result.Length2 = Math.Sqrt(d[1]);
        result.Axis3 = new Vector3d(ev[0, 2], ev[1, 2], ev[2, 2]);
        result.Length3 = Math.Sqrt(d[2]);

        return result;
    }

    public struct AxisFit
    {
        /// <summary>
        /// The number of items, or sum of all item weights in the case of weighting.
        /// </summary>
        public double TotalWeight;

        /// <summary>
        /// The mass center of the data points, in other words, mean value of the coordinates.
        /// </summary>
        public Vector3d Centroid;

        /// <summary>
        /// The first component: eigenvector of the covariance matrix.
        /// </summary>
        public Vector3d Axis1;

        /// <summary>
        /// Square root of the dispersion (variance) of the data points along the first component <see cref="Axis1"/>.
        /// </summary>
        public double Length1;

        /// <summary>
        /// The second component: eigenvector of the covariance matrix.
        /// </summary>
        public Vector3d Axis2;

        /// <summary>
        /// Square root of the dispersion (variance) of the data points along the second component <see cref="Axis2"/>.
        /// </summary>
        public double Length2;

        /// <summary>
        /// The third component: eigenvector of the covariance matrix.
        /// </summary>
        public Vector3d Axis3;

        /// <summary>
        /// Square root of the dispersion (variance) of the data points along the third component <see cref="Axis3"/>.
        /// </summary>
        public double Length3;

        private static readonly double Sqrt3 = Math.Sqrt(3);
        /// <summary>
        /// A uniform spread over [-a, a] has standard deviation a/√3. Multiplying a Length value by
        /// √3 therefore gives the half-width, e.g. 1 → 1.732.
        /// </summary>
        public static double ScaleBySqrt3(double range) => range * Sqrt3;
    }
}
