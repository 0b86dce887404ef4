/*
 * Maps depth-image points to colour-image points with a linear model whose X part adds a parallax
 * term inversely proportional to depth, formats the coefficients as text, and builds the inverse
 * colour-to-depth model. Apply rotates the input by the rotator's inverse and the result back
 * again. Invert keeps the same rotator, so the inverse runs in the same unrotated frame as its
 * source. It solves the 2×2 linear part analytically, which spreads the parallax into a depth
 * coefficient on both output axes.
 */
using System;
using System.Globalization;
using zalleLixMath;

namespace velveMex
{
    public static class DepthToColorApproximationExtensions
    {
        public static void Apply(this IDepthToColorApproximation approximation, double depthX, double depthY, double depthInMeters, out double colorX, out double colorY)
        {
            // A null model falls back to DepthToColorApproximation.Default.
            if (approximation == null)
                approximation = DepthToColorApproximation.Default;
            if (approximation.CoordinatesRotator != null)
                (depthX, depthY) = approximation.CoordinatesRotator.Inverse.Rotate(depthX, depthY);
            // Below 1 mm of depth the parallax term is dropped; colorY never receives one.
            colorX = approximation.HorizontalOffset + approximation.HorizontalXCoefficient * depthX + approximation.HorizontalYCoefficient * depthY
                    + (depthInMeters >= 0.001 ? approximation.DepthCoefficient / depthInMeters : 0);
            colorY = approximation.VerticalOffset + approximation.VerticalXCoefficient * depthX + approximation.VerticalYCoefficient * depthY;
            if (approximation.CoordinatesRotator != null)
                (colorX, colorY) = approximation.CoordinatesRotator.Rotate(colorX, colorY);
        }

        public static string FormatAsString(this IDepthToColorApproximation approximation, IFormatProvider formatProvider = null)
        {
            if (approximation == null)
                return "{null}";
            // Formatting matches the colour-to-depth version: the current culture by default, and
            // empty text for the length when SpecCalibrationData is null.
            return string.Format(formatProvider ?? CultureInfo.CurrentCulture,
                "DepthCoefficient = {0}\n" + "HorizontalOffset = {1}\n" + "VerticalOffset = {2}\n" + "HorizontalXCoefficient = {3}\n"
                    + "HorizontalYCoefficient = {4}\n" + "VerticalXCoefficient = {5}\n" + "VerticalYCoefficient = {6}\n" + "SpecCalibrationDataKind = {7}\n" + "SpecCalibrationData.Length = {8}",
                approximation.DepthCoefficient, approximation.HorizontalOffset, approximation.VerticalOffset,
                approximation.HorizontalXCoefficient, approximation.HorizontalYCoefficient, approximation.VerticalXCoefficient, approximation.VerticalYCoefficient, approximation.SpecCalibrationDataKind, approximation.SpecCalibrationData?.Length);
        }

        public static IColorToDepthApproximation Invert(this IDepthToColorApproximation approximation)
        {
            // A null model yields ColorToDepthApproximation.Default.
            if (approximation == null)
                return ColorToDepthApproximation.Default;
            double depthCoeff = approximation.DepthCoefficient;
            double horiDx = approximation.HorizontalXCoefficient;
            double horiDy = approximation.HorizontalYCoefficient;
            double horiX0 = approximation.HorizontalOffset;
            double vertDx = approximation.VerticalXCoefficient;
            double vertDy = approximation.VerticalYCoefficient;
            double vertY0 = approximation.VerticalOffset;
            // det is the negative of the usual HX·VY - HY·VX, and the signs below carry that flip.
            // Example: HX = VY = 1, HY = VX = 0, HorizontalOffset 0.1 and DepthCoefficient 0.02
            // give det = -1. The inverse then has unit X and Y coefficients, HorizontalOffset -0.1
            // and HorizontalDepthCoefficient -0.02, so it subtracts both the shift and the
            // parallax.
            double det = horiDy * vertDx - horiDx * vertDy;
            // The calibration bytes go into a new array so the inverse does not share a buffer
            // with its source; null stays null.
            byte[] specCalibrationData = approximation.SpecCalibrationData != null ? new byte[approximation.SpecCalibrationData.Length] : null;
            if (specCalibrationData != null && specCalibrationData.Length > 0)
                Array.Copy(approximation.SpecCalibrationData, specCalibrationData, specCalibrationData.Length);
            // Only a zero or subnormal determinant counts as singular; the result then has NaN
            // coefficients, so its Apply yields NaN.
            if (Math.Abs(det) <= double.Epsilon)
                return new ColorToDepthApproximation
                {
                    HorizontalDepthCoefficient = double.NaN,
                    HorizontalOffset = double.NaN,
                    HorizontalXCoefficient = double.NaN,
                    HorizontalYCoefficient = double.NaN,
                    VerticalDepthCoefficient = double.NaN,
                    VerticalOffset = double.NaN,
                    VerticalXCoefficient = double.NaN,
                    VerticalYCoefficient = double.NaN,
                    SpecCalibrationDataKind = approximation.SpecCalibrationDataKind,
                    SpecCalibrationData = specCalibrationData,
                    CoordinatesRotator = approximation.CoordinatesRotator
                };
            // Inverted coordinate transformation
            return new ColorToDepthApproximation
            {
                HorizontalDepthCoefficient = vertDy * depthCoeff / det,
                VerticalDepthCoefficient = -vertDx * depthCoeff / det,
                HorizontalOffset = (vertDy * horiX0 - horiDy * vertY0) / det,
                VerticalOffset = (horiDx * vertY0 - vertDx * horiX0) / det,
                HorizontalXCoefficient = -vertDy / det,
                HorizontalYCoefficient = horiDy / det,
                VerticalXCoefficient = vertDx / det,
                VerticalYCoefficient = -horiDx / det,
                SpecCalibrationDataKind = approximation.SpecCalibrationDataKind,
                SpecCalibrationData = specCalibrationData,
                CoordinatesRotator = approximation.CoordinatesRotator
            };
        }
    }
}
