/*
 * Declares a read-only set of calibration values: eight doubles in horizontal and vertical pairs
 * (depth coefficients, offsets, X coefficients and Y coefficients), a spec calibration kind with
 * its raw bytes, and an ICoordinatesRotator. Only getters are declared, so this interface offers
 * no way to change any of them.
 */
namespace velveMex
{
    /// <summary>
    /// Interface for calibration information by which objects are approximated
    /// to map from color positions to depth positions.
    /// </summary>
    public interface IColorToDepthApproximation
    {
        double HorizontalDepthCoefficient
        {
            get;
        }

        double VerticalDepthCoefficient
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
    }
}
