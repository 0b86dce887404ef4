/*
 * Holds the parameters of a color-to-depth approximation as plain settable properties: per-axis
 * depth coefficients, offsets, cross coefficients, spec calibration data and a coordinates
 * rotator. No validation or computation happens here. ToString delegates to the FormatAsString
 * extension with a null argument.
 */
namespace velveMex
{
    public sealed class ColorToDepthApproximation : IColorToDepthApproximation
    {
        public double HorizontalDepthCoefficient { get; set; }
        public double VerticalDepthCoefficient { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public double HorizontalXCoefficient { get; set; }
        public double HorizontalYCoefficient { get; set; }
        public double VerticalXCoefficient { get; set; }
        public double VerticalYCoefficient { get; set; }
        public SpecCalibrationDataKind SpecCalibrationDataKind { get; set; }
        public byte[] SpecCalibrationData { get; set; }
        public ICoordinatesRotator CoordinatesRotator { get; set; }

        /// <summary>
        /// Default has no coefficients of its own; it is obtained by inverting
        /// DepthToColorApproximation.Default, so both directions start from one calibration.
        /// </summary>
        public static readonly IColorToDepthApproximation Default =
            DepthToColorApproximation.Default.Invert();

        public override string ToString()
        {
            return this.FormatAsString(null);
        }
    }
}
