/*
 * Maps a colour-image point to depth-image coordinates with a linear model plus a parallax term
 * inversely proportional to depth, and renders the model's coefficients as text. When a rotator is
 * set, the input is rotated by its inverse before the coefficients apply and the result is rotated
 * back, so the coefficients act in the rotator's unrotated frame.
 */
using System;
using System.Globalization;

namespace velveMex
{
    public static class ColorToDepthApproximationExtensions
    {
        public static void Apply(this IColorToDepthApproximation approximation, double colorX, double colorY, double depthInMeters, out double depthX, out double depthY)
        {
            // A null model is replaced by ColorToDepthApproximation.Default rather than failing.
            if (approximation == null)
                approximation = ColorToDepthApproximation.Default;
            if (approximation.CoordinatesRotator != null)
                (colorX, colorY) = approximation.CoordinatesRotator.Inverse.Rotate(colorX, colorY);
            // Depths under 1 mm, including zero or negative values, drop the parallax term instead
            // of being divided by; e.g. HorizontalDepthCoefficient 0.02 at 2 m adds 0.01, while at
            // 0 m it adds nothing.
            const double depthMin = 0.001;
            depthX = approximation.HorizontalOffset + approximation.HorizontalXCoefficient * colorX + approximation.HorizontalYCoefficient * colorY
                    + (depthInMeters >= depthMin ? approximation.HorizontalDepthCoefficient / depthInMeters : 0);
            depthY = approximation.VerticalOffset + approximation.VerticalXCoefficient * colorX + approximation.VerticalYCoefficient * colorY
                    + (depthInMeters >= depthMin ? approximation.VerticalDepthCoefficient / depthInMeters : 0);
            if (approximation.CoordinatesRotator != null)
                (depthX, depthY) = approximation.CoordinatesRotator.Rotate(depthX, depthY);
        }

        public static string FormatAsString(this IColorToDepthApproximation approximation, IFormatProvider formatProvider = null)
        {
            if (approximation == null)
                return "{null}";
            // Without a provider the current culture sets the number format;
            // SpecCalibrationData?.Length is null when there is no data, and string.Format prints
            // it as empty text.
            return string.Format(formatProvider ?? CultureInfo.CurrentCulture,
                "HorizontalDepthCoefficient = {0}\n" + "VerticalDepthCoefficient = {1}\n" + "HorizontalOffset = {2}\n" + "VerticalOffset = {3}\n"
                    + "HorizontalXCoefficient = {4}\n" + "HorizontalYCoefficient = {5}\n" + "VerticalXCoefficient = {6}\n" + "VerticalYCoefficient = {7}\n" + "SpecCalibrationDataKind = {8}\n" + "SpecCalibrationData.Length = {9}",
                approximation.HorizontalDepthCoefficient, approximation.VerticalDepthCoefficient, approximation.HorizontalOffset, approximation.VerticalOffset,
                approximation.HorizontalXCoefficient, approximation.HorizontalYCoefficient, approximation.VerticalXCoefficient, approximation.VerticalYCoefficient, approximation.SpecCalibrationDataKind, approximation.SpecCalibrationData?.Length);
        }
    }
}
