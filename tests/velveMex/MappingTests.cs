using velveMex;
using Xunit;

namespace Tests.velveMex
{
    public class MappingTests
    {
        private static readonly SensorCameraInfo DepthCamera = new SensorCameraInfo(640, 480);
        private static readonly SensorCameraInfo ColorCamera = new SensorCameraInfo(1280, 960);

        [Fact]
        public void DepthPixelMapsToColorAndBackToTheSameDepthPixel()
        {
            IDepthToColorApproximation toColor = new InternalCalibrationParameters
            {
                DepthCameraHorizontalFieldOfViewInDegrees = 58.5,
                DepthCameraVerticalFieldOfViewInDegrees = 45.6,
                ColorCameraHorizontalFieldOfViewInDegrees = 62.5,
                ColorCameraVerticalFieldOfViewInDegrees = 49.2,
                ColorCameraVerticalShiftOfOpticalCenter = 0.048,
                ColorCameraRotationAroundZInDegrees = 2,
                DistanceBetweenCamerasInMeters = 0.025
            }.ToDepthToColorApproximation();
            var depthToColor = new ApproximateDepthToColorMapper(DepthCamera, ColorCamera, toColor);
            var colorToDepth = new ApproximateColorToDepthMapper(DepthCamera, ColorCamera, toColor.Invert());

            depthToColor.Map(100.0, 400.0, 1500.0, out double colorX, out double colorY);
            colorToDepth.Map(colorX, colorY, 1500.0, out double depthX, out double depthY);

            Assert.Equal(100.0, depthX, 6);
            Assert.Equal(400.0, depthY, 6);
            // Parallax: the same pixel seen nearer lands elsewhere in the colour image.
            depthToColor.Map(100.0, 400.0, 700.0, out double nearColorX, out _);
            Assert.NotEqual(colorX, nearColorX, 3);
        }

        [Fact]
        public void ApproximatorRecoversTheApproximationAMapperFollows()
        {
            IDepthToColorApproximation truth = DepthToColorApproximation.Default;
            var mapper = new ApproximateDepthToColorMapper(DepthCamera, ColorCamera, truth);

            IDepthToColorApproximation fitted = new DepthToColorApproximator(DepthCamera, ColorCamera, mapper).Approximate();

            Assert.Equal(truth.HorizontalXCoefficient, fitted.HorizontalXCoefficient, 3);
            Assert.Equal(truth.HorizontalYCoefficient, fitted.HorizontalYCoefficient, 3);
            Assert.Equal(truth.VerticalXCoefficient, fitted.VerticalXCoefficient, 3);
            Assert.Equal(truth.VerticalYCoefficient, fitted.VerticalYCoefficient, 3);
            Assert.Equal(truth.HorizontalOffset, fitted.HorizontalOffset, 3);
            Assert.Equal(truth.VerticalOffset, fitted.VerticalOffset, 3);
            Assert.Equal(truth.DepthCoefficient, fitted.DepthCoefficient, 3);
        }

        [Fact]
        public void CalibrationParametersSurviveTheTripThroughAnApproximation()
        {
            var parameters = new InternalCalibrationParameters
            {
                DepthCameraHorizontalFieldOfViewInDegrees = 70,
                DepthCameraVerticalFieldOfViewInDegrees = 60,
                ColorCameraHorizontalFieldOfViewInDegrees = 90,
                ColorCameraVerticalFieldOfViewInDegrees = 59,
                ColorCameraHorizontalShiftOfOpticalCenter = -0.01,
                ColorCameraVerticalShiftOfOpticalCenter = 0.03,
                ColorCameraRotationAroundZInDegrees = 1.5,
                DistanceBetweenCamerasInMeters = 0.032
            };

            var back = parameters.ToDepthToColorApproximation().ToInternalCalibrationParameters(70, 60);

            Assert.Equal(90, back.ColorCameraHorizontalFieldOfViewInDegrees, 1);
            Assert.Equal(59, back.ColorCameraVerticalFieldOfViewInDegrees, 1);
            Assert.Equal(-0.01, back.ColorCameraHorizontalShiftOfOpticalCenter, 3);
            Assert.Equal(0.03, back.ColorCameraVerticalShiftOfOpticalCenter, 3);
            Assert.Equal(1.5, back.ColorCameraRotationAroundZInDegrees, 1);
            Assert.Equal(0.032, back.DistanceBetweenCamerasInMeters, 4);
        }

        [Fact]
        public void RotatedApproximationMapsInTheRotatedImage()
        {
            var plain = (DepthToColorApproximation)DepthToColorApproximation.Default.Clone();
            var rotated = new DepthToColorApproximation(plain) { CoordinatesRotator = CoordinatesRotators.Clockwise };

            plain.Apply(0.2, 0.3, 2.0, out double plainX, out double plainY);
            // The same point, given in the clockwise-rotated image, lands at the rotated colour
            // position.
            (double rx, double ry) = CoordinatesRotators.Clockwise.Rotate(0.2, 0.3);
            rotated.Apply(rx, ry, 2.0, out double colorX, out double colorY);

            (double expectedX, double expectedY) = CoordinatesRotators.Clockwise.Rotate(plainX, plainY);
            Assert.Equal(expectedX, colorX, 9);
            Assert.Equal(expectedY, colorY, 9);
        }
    }
}
