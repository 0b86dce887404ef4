/*
 * Converts between physical camera calibration values (fields of view, optical-center shift,
 * rotation about Z, camera spacing) and the coefficients of a depth-to-color mapping, and formats
 * those values as text. ToInternalCalibrationParameters reads the mapping's coefficients together
 * with the depth camera's fields of view, and ToDepthToColorApproximation rebuilds the
 * coefficients from the same quantities. Every field-of-view calculation goes through the tangent
 * of the half-angle, using ToTanArg and FromTanArg. InternalCalibrationParameters is a plain
 * settable holder whose ToString delegates to FormatAsString.
 */
using System;
using System.Globalization;

namespace velveMex
{
    public static class InternalCalibrationParametersExtensions
    {
        /// <summary>
        /// Prints the eight values on five lines joined by "\n", with no trailing newline; the two
        /// optical-center shifts are printed without a unit.
        /// </summary>
        public static string FormatAsString(this IInternalCalibrationParameters calibParams, IFormatProvider formatProvider = null)
        {
            // A null argument gives the literal text "{null}" instead of an exception.
            if (calibParams == null)
                return "{null}";
            // With no provider the current culture is used, so the decimal separator follows the
            // thread's culture settings.
            return string.Format(formatProvider ?? CultureInfo.CurrentCulture,
                "Depth Camera FOV: {0}° x {1}°\n" + "Color Camera FOV: {2}° x {3}°\n" + "Color Camera Optical Center Shift = {4} x {5}\n"
                    + "Color Camera Rotation Around 0Z = {6}°\n" + "Distance Between Cameras = {7} m",
                calibParams.DepthCameraHorizontalFieldOfViewInDegrees, calibParams.DepthCameraVerticalFieldOfViewInDegrees,
                calibParams.ColorCameraHorizontalFieldOfViewInDegrees, calibParams.ColorCameraVerticalFieldOfViewInDegrees,
                calibParams.ColorCameraHorizontalShiftOfOpticalCenter, calibParams.ColorCameraVerticalShiftOfOpticalCenter,
                calibParams.ColorCameraRotationAroundZInDegrees, calibParams.DistanceBetweenCamerasInMeters);
        }

        /// <summary>
        /// Estimates physical camera parameters from a fitted mapping, given the depth camera's
        /// field of view. Coefficients must be nonzero, and the asin argument must lie in [-1, 1]
        /// or the rotation is NaN.
        /// </summary>
        public static IInternalCalibrationParameters ToInternalCalibrationParameters(this IDepthToColorApproximation approximation, double depthCameraHorizontalFieldOfViewInDegrees, double depthCameraVerticalFieldOfViewInDegrees)
        {
            // A null mapping gives the shared static Default instance, so every such call returns
            // the same object.
            if (approximation == null)
                return InternalCalibrationParameters.Default;
            // This is the depth camera's aspect in tangent space; for Default's 58.5° by 45.6°,
            // tan 29.25° / tan 22.8° ≈ 0.560 / 0.420 ≈ 1.33.
            double ratioOfTanHalfFov = Math.Tan(ToTanArg(depthCameraHorizontalFieldOfViewInDegrees)) / Math.Tan(ToTanArg(depthCameraVerticalFieldOfViewInDegrees));
            // The color position of the depth image center at infinite depth defines the
            // optical-center shift.
            approximation.Apply(0.5, 0.5, 0, out double depthOpticalCenterUnitsX, out double depthOpticalCenterUnitsY);
            // Each formula undoes ToDepthToColorApproximation: HorizontalXCoefficient there is
            // tan(depthFov/2)/tan(colorFov/2), so scaling the depth tangent by its reciprocal
            // gives back the color field of view, and
            // 2·DepthCoefficient/HorizontalXCoefficient·tan(depthFov/2) gives back the negated
            // distance, which is why Abs is taken.
            return new InternalCalibrationParameters
            {
                DepthCameraHorizontalFieldOfViewInDegrees = depthCameraHorizontalFieldOfViewInDegrees,
                DepthCameraVerticalFieldOfViewInDegrees = depthCameraVerticalFieldOfViewInDegrees,
                ColorCameraHorizontalFieldOfViewInDegrees = ScaleFov(depthCameraHorizontalFieldOfViewInDegrees, 1 / approximation.HorizontalXCoefficient),
                ColorCameraVerticalFieldOfViewInDegrees = ScaleFov(depthCameraVerticalFieldOfViewInDegrees, 1 / approximation.VerticalYCoefficient),
                ColorCameraHorizontalShiftOfOpticalCenter = depthOpticalCenterUnitsX - 0.5,
                ColorCameraVerticalShiftOfOpticalCenter = depthOpticalCenterUnitsY - 0.5,
                ColorCameraRotationAroundZInDegrees = Math.Asin((approximation.HorizontalYCoefficient / approximation.HorizontalXCoefficient * ratioOfTanHalfFov
                    - approximation.VerticalXCoefficient / approximation.VerticalYCoefficient / ratioOfTanHalfFov) / 2).ToDegrees(),
                DistanceBetweenCamerasInMeters = Math.Abs(2 * approximation.DepthCoefficient / approximation.HorizontalXCoefficient * Math.Tan(ToTanArg(depthCameraHorizontalFieldOfViewInDegrees)))
            };
        }

        /// <summary>
        /// Inverse of ToInternalCalibrationParameters: builds the linear terms first, then chooses
        /// offsets so the depth center maps to 0.5 plus the configured shift.
        /// </summary>
        public static IDepthToColorApproximation ToDepthToColorApproximation(this IInternalCalibrationParameters calibParams)
        {
            if (calibParams == null)
                return null;
            // Ratio of depth to color half-angle tangents per axis; this ratio becomes the
            // mapping's main scale coefficient for that axis.
            double ratioOfTanHalfFovHor = Math.Tan(ToTanArg(calibParams.DepthCameraHorizontalFieldOfViewInDegrees)) / Math.Tan(ToTanArg(calibParams.ColorCameraHorizontalFieldOfViewInDegrees));
            double ratioOfTanHalfFovVert = Math.Tan(ToTanArg(calibParams.DepthCameraVerticalFieldOfViewInDegrees)) / Math.Tan(ToTanArg(calibParams.ColorCameraVerticalFieldOfViewInDegrees));
            double ratioOfTanHalfFovDepths = Math.Tan(ToTanArg(calibParams.DepthCameraHorizontalFieldOfViewInDegrees)) / Math.Tan(ToTanArg(calibParams.DepthCameraVerticalFieldOfViewInDegrees));
            // The rotation enters the mapping only through its sine, so angles outside [-90°, 90°]
            // cannot be recovered by the Asin in the reverse conversion.
            double rotZ = Math.Sin(ToRadians(calibParams.ColorCameraRotationAroundZInDegrees));
            // The aspect factors are chosen so the reverse formula cancels them: with r the depth
            // aspect, HorizontalY/HorizontalX·r = rotZ and VerticalX/VerticalY/r = -rotZ, so their
            // difference halved is rotZ again.
            double rotZHor = rotZ * ratioOfTanHalfFovHor / ratioOfTanHalfFovDepths;
            double rotZVert = -rotZ * ratioOfTanHalfFovVert * ratioOfTanHalfFovDepths;
            // DepthCoefficient is negative for a positive camera distance, and the reverse
            // conversion takes the absolute value of the recovered distance.
            var res = new DepthToColorApproximation
            {
                DepthCoefficient = -calibParams.DistanceBetweenCamerasInMeters * ratioOfTanHalfFovHor / 2 / Math.Tan(ToTanArg(calibParams.DepthCameraHorizontalFieldOfViewInDegrees)),
                HorizontalXCoefficient = ratioOfTanHalfFovHor,
                HorizontalYCoefficient = rotZHor,
                VerticalXCoefficient = rotZVert,
                VerticalYCoefficient = ratioOfTanHalfFovVert
            };
            // The offsets are still 0 here, so Apply returns only the linear part at the center.
            // The additions then move it to the target position.
            res.Apply(0.5, 0.5, 0, out double depthOpticalCenterUnitsX, out double depthOpticalCenterUnitsY);
            // Adding the difference from the center-mapped point to the target moves the output at
            // depth-image coordinates (0.5, 0.5, 0) to exactly 0.5 plus the configured shift.
            res.HorizontalOffset += 0.5 + calibParams.ColorCameraHorizontalShiftOfOpticalCenter - depthOpticalCenterUnitsX;
            res.VerticalOffset += 0.5 + calibParams.ColorCameraVerticalShiftOfOpticalCenter - depthOpticalCenterUnitsY;
            return res;
        }

        /// <summary>
        /// Scales the tangent of the half-angle, not the angle. For example, a 60° field of view
        /// scaled by 2 gives 2·atan(2·tan 30°) ≈ 98.2°.
        /// </summary>
        private static double ScaleFov(this double srcFov, double scale)
        {
            return Math.Atan(Math.Tan(ToTanArg(srcFov)) * scale).FromTanArg();
        }

        private static double ToRadians(this double angle)
        {
            return angle * Math.PI / 180;
        }

        private static double ToDegrees(this double angle)
        {
            return angle * 180 / Math.PI;
        }

        /// <summary>
        /// Degrees to radians of half the angle, as used for tan(FOV/2).
        /// </summary>
        private static double ToTanArg(this double angle)
        {
            return angle.ToRadians() / 2;
        }

        /// <summary>
        /// Reverses ToTanArg by turning a half-angle in radians into a full angle in degrees; for
        /// example, 0.5236 rad gives 60°.
        /// </summary>
        private static double FromTanArg(this double tanArg)
        {
            return tanArg.ToDegrees() * 2;
        }
    }

    /// <summary>
    /// Holds the values with no checks on range or consistency; any combination can be set.
    /// </summary>
    public class InternalCalibrationParameters : IInternalCalibrationParameters
    {
        public double DepthCameraHorizontalFieldOfViewInDegrees { get; set; }
        public double DepthCameraVerticalFieldOfViewInDegrees { get; set; }
        public double ColorCameraHorizontalFieldOfViewInDegrees { get; set; }
        public double ColorCameraVerticalFieldOfViewInDegrees { get; set; }
        public double ColorCameraHorizontalShiftOfOpticalCenter { get; set; }
        public double ColorCameraVerticalShiftOfOpticalCenter { get; set; }
        public double ColorCameraRotationAroundZInDegrees { get; set; }
        public double DistanceBetweenCamerasInMeters { get; set; }

        /// <summary>
        /// Uses the current culture, because FormatAsString gets a null provider.
        /// </summary>
        public override string ToString()
        {
            return InternalCalibrationParametersExtensions.FormatAsString(this, null);
        }

        /// <summary>
        /// Returned by ToInternalCalibrationParameters when the mapping is null, and used for
        /// display through ToString like any other instance.
        /// </summary>
        public static readonly IInternalCalibrationParameters Default = new InternalCalibrationParameters
        {
            DepthCameraHorizontalFieldOfViewInDegrees = 58.5,
            DepthCameraVerticalFieldOfViewInDegrees = 45.6,
            ColorCameraHorizontalFieldOfViewInDegrees = 62.5,
            ColorCameraVerticalFieldOfViewInDegrees = 49.2,
            ColorCameraHorizontalShiftOfOpticalCenter = 0,
            ColorCameraVerticalShiftOfOpticalCenter = 0.048,
            ColorCameraRotationAroundZInDegrees = 0,
            DistanceBetweenCamerasInMeters = 0.025
        };
    }
}
