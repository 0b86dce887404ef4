namespace velveMex
{
    /// <summary>
    /// Interface for calibration information by which objects are approximated
    /// to map from depth positions to color positions:
    /// colorX = HorizontalOffset + HX·x + HY·y + DepthCoefficient/depth,
    /// and colorY = VerticalOffset + VX·x + VY·y. Only X carries parallax.
    /// </summary>
    public interface IDepthToColorApproximation
    {
        /// <summary>
        /// There is a single depth coefficient here, where the color-to-depth approximation has a
        /// horizontal and a vertical one.
        /// </summary>
        double DepthCoefficient
        {
            get;
            set;
        }

        double HorizontalOffset
        {
            get;
            set;
        }

        double VerticalOffset
        {
            get;
            set;
        }

        double HorizontalXCoefficient
        {
            get;
            set;
        }

        double HorizontalYCoefficient
        {
            get;
            set;
        }

        double VerticalXCoefficient
        {
            get;
            set;
        }

        double VerticalYCoefficient
        {
            get;
            set;
        }

        SpecCalibrationDataKind SpecCalibrationDataKind
        {
            get;
            set;
        }

        byte[] SpecCalibrationData
        {
            get;
            set;
        }

        ICoordinatesRotator CoordinatesRotator
        {
            get;
            set;
        }

        /// <summary>
        /// Clone gives a copy, so a caller can change it without affecting approximations that may
        /// be shared.
        /// </summary>
        IDepthToColorApproximation Clone();
    }
}
