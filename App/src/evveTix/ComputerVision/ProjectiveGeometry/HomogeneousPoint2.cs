/*
 * A 2D point in homogeneous coordinates, stored as a three-component NumericVector with X, Y and Z
 * at indices 0, 1 and 2, that can build its skew-symmetric cross-product matrix.
 */
using System.Xml.Serialization;

namespace evveTix.ComputerVision.ProjectiveGeometry
{
    public class HomogeneousPoint2 : NumericVector
    {
        public HomogeneousPoint2(double x, double y, double z) : base(3)
        {
            this[0] = x;
            this[1] = y;
            this[2] = z;
        }

        #region Properties

        public double X
        {
            get { return this[0]; }
            set { this[0] = value; }
        }

        public double Y
        {
            get { return this[1]; }
            set { this[1] = value; }
        }

        public double Z
        {
            get { return this[2]; }
            set { this[2] = value; }
        }

        #endregion

        #region Skew-symmetric matrix

        /// <summary>
        /// Skew-symmetric matrix method.
        /// </summary>
        /// <returns>Matrix.</returns>
        public Matrix2 GetSkewSymmetricMatrix()
        {
            return GetSkewSymmetricMatrix(this);
        }

        /// <summary>
        /// Static version of skew-symmetric matrix method.
        /// </summary>
        /// <param name="v">Vector.</param>
        /// <returns>Matrix.</returns>
        public static Matrix2 GetSkewSymmetricMatrix(IVector v)
        {
            var ret = new Matrix2();

            // Multiplying the result by a vector w gives v × w; for v = (1, 2, 3), the first row
            // off the diagonal is -3, 2. The diagonal is not set here and keeps what new Matrix2()
            // holds.
            ret[0, 1] = -v[2];
            ret[0, 2] = v[1];
            ret[1, 2] = -v[0];

            // Each lower entry negates its mirror above, so the matrix equals the negative of its
            // transpose.
            ret[1, 0] = v[2];
            ret[2, 0] = -v[1];
            ret[2, 1] = v[0];

            return ret;
        }

        #endregion
    }
}
