// Stand-in for the maker's math library (zalleLixMath): the best rigid motion between two point sets, written from its callers.
using System;

namespace zalleLixMath
{
    /// <summary>
    /// Finds the rotation and translation that best map one set of 3D points onto another, in the
    /// least-squares sense (Horn's quaternion method).
    /// </summary>
    public static class Rotation3DProblem
    {
        /// <summary>
        /// b ≈ Rotation.Rotate(a - RotationPivot) + RotationPivot + Translation.
        /// </summary>
        public struct TranslationRotation
        {
            public Quaternion Rotation;
            public Vector3d RotationPivot;
            public Vector3d Translation;
        }

        /// <summary>
        /// Maps pointsA[i] onto pointsB[i]; the pivot is the centroid of pointsA.
        /// </summary>
        public static TranslationRotation FindTranslationRotation(Vector3d[] pointsA, Vector3d[] pointsB)
        {
            if (pointsA.Length != pointsB.Length)
                throw new ArgumentException("Both point sets must have the same length.");
            Vector3d centerA = Vector3d.Zero, centerB = Vector3d.Zero;
            for (int i = 0; i < pointsA.Length; i++)
            {
                centerA += pointsA[i];
                centerB += pointsB[i];
            }
            centerA /= pointsA.Length;
            centerB /= pointsB.Length;

            // Cross-covariance s[r, c] = Σ a_r·b_c of the centred points.
            var s = new double[3, 3];
            for (int i = 0; i < pointsA.Length; i++)
            {
                var a = pointsA[i] - centerA;
                var b = pointsB[i] - centerB;
                double[] av = { a.X, a.Y, a.Z }, bv = { b.X, b.Y, b.Z };
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 3; c++)
                        s[r, c] += av[r] * bv[c];
            }
            var n = new double[4, 4]
            {
                { s[0, 0] + s[1, 1] + s[2, 2], s[1, 2] - s[2, 1], s[2, 0] - s[0, 2], s[0, 1] - s[1, 0] },
                { s[1, 2] - s[2, 1], s[0, 0] - s[1, 1] - s[2, 2], s[0, 1] + s[1, 0], s[2, 0] + s[0, 2] },
                { s[2, 0] - s[0, 2], s[0, 1] + s[1, 0], -s[0, 0] + s[1, 1] - s[2, 2], s[1, 2] + s[2, 1] },
                { s[0, 1] - s[1, 0], s[2, 0] + s[0, 2], s[1, 2] + s[2, 1], -s[0, 0] - s[1, 1] + s[2, 2] }
            };
            // The eigenvector of the largest eigenvalue is the rotation quaternion (W, X, Y, Z).
            double[] q = LargestEigenvector(n);
            return new TranslationRotation
            {
                Rotation = new Quaternion(q[0], q[1], q[2], q[3]).Normalize(),
                RotationPivot = centerA,
                Translation = centerB - centerA
            };
        }

        /// <summary>
        /// Cyclic Jacobi rotations on a symmetric matrix until it is diagonal.
        /// </summary>
        private static double[] LargestEigenvector(double[,] m)
        {
            int size = m.GetLength(0);
            var v = new double[size, size];
            for (int i = 0; i < size; i++)
                v[i, i] = 1;
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = 0;
                for (int p = 0; p < size; p++)
                    for (int q = p + 1; q < size; q++)
                        off += m[p, q] * m[p, q];
                if (off < 1e-24)
                    break;
                for (int p = 0; p < size; p++)
                    for (int q = p + 1; q < size; q++)
                    {
                        if (m[p, q] == 0)
                            continue;
                        double theta = (m[q, q] - m[p, p]) / (2 * m[p, q]);
                        double t = Math.Sign(theta == 0 ? 1 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double c = 1 / Math.Sqrt(t * t + 1), sn = t * c;
                        for (int k = 0; k < size; k++)
                        {
                            double mkp = m[k, p], mkq = m[k, q];
                            m[k, p] = c * mkp - sn * mkq;
                            m[k, q] = sn * mkp + c * mkq;
                        }
                        for (int k = 0; k < size; k++)
                        {
                            double mpk = m[p, k], mqk = m[q, k];
                            m[p, k] = c * mpk - sn * mqk;
                            m[q, k] = sn * mpk + c * mqk;
                        }
                        for (int k = 0; k < size; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = c * vkp - sn * vkq;
                            v[k, q] = sn * vkp + c * vkq;
                        }
                    }
            }
            int best = 0;
            for (int i = 1; i < size; i++)
                if (m[i, i] > m[best, best])
                    best = i;
            var result = new double[size];
            for (int k = 0; k < size; k++)
                result[k] = v[k, best];
            return result;
        }
    }
}
