namespace velveMex
{
    /// <summary>
    /// Interface for calibration information by which objects are approximated
    /// to map from depth positions to color positions.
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
        }

        double HorizontalOffset
        {
            get;
        }

        double VerticalOffset
        {
            get;
        }

        double HorizontalXCoefficient
        {
            get;
        }

        double HorizontalYCoefficient
        {
            get;
        }

        double VerticalXCoefficient
        {
            get;
        }

        double VerticalYCoefficient
        {
            get;
        }

        SpecCalibrationDataKind SpecCalibrationDataKind
        {
            get;
        }

        byte[] SpecCalibrationData
        {
            get;
        }

        ICoordinatesRotator CoordinatesRotator
        {
            get;
        }

        /// <summary>
        /// Clone gives a copy, so a caller can change it without affecting approximations that may
        /// be shared.
        /// </summary>
        IDepthToColorApproximation Clone();
    }
}
