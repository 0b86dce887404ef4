/*
 * Maps a depth-image pixel and its depth to a color-image pixel, which is the reverse direction of
 * ApproximateColorToDepthMapper. It normalizes the pixel with the depth camera and converts the
 * depth from millimeters to meters. It then applies the depth-to-color approximation and
 * denormalizes the result with the color camera. The integer overload returns a bool and the
 * subpixel overload returns void. Otherwise the two overloads run identical steps over the same
 * fields, which are set once in the constructor.
 */
namespace velveMex
{
    public sealed class ApproximateDepthToColorMapper :
        IDepthToColorMapper,
        ISubpixelDepthToColorMapper
    {
        private readonly SensorCameraInfo depthCamera;
        private readonly SensorCameraInfo colorCamera;
        private readonly IDepthToColorApproximation approximation;

        public ApproximateDepthToColorMapper(
            SensorCameraInfo depthCamera,
            SensorCameraInfo colorCamera,
            IDepthToColorApproximation approximation
        )
        {
            this.depthCamera = depthCamera;
            this.colorCamera = colorCamera;
            this.approximation = approximation;
        }

        private const double MM_IN_METER = 1000;

        /// <summary>
        /// The integer overload returns true whatever the inputs are, so callers that test the flag
        /// never see a failed mapping from this class.
        /// </summary>
        public bool Map(int depthX, int depthY, short depthInMm, out int colorX, out int colorY)
        {
            var dcNormalized = depthCamera.NormalizeX(depthX);
            var drNormalized = depthCamera.NormalizeY(depthY);
            // The double constant keeps this a floating-point division; for example, 750 mm gives
            // 0.75 m.
            var depthInMeters = depthInMm / MM_IN_METER;
            approximation.Apply(
                dcNormalized,
                drNormalized,
                depthInMeters,
                out var ccNormalized,
                out var crNormalized
            );
            // Whether the resulting pixel falls inside the color image is left to the caller,
            // because no range check is made here.
            colorX = colorCamera.DenormalizeX(ccNormalized);
            colorY = colorCamera.DenormalizeY(crNormalized);
            return true;
        }

        /// <summary>
        /// The subpixel overload keeps fractional positions by using the Subpixel normalize and
        /// denormalize variants on both cameras.
        /// </summary>
        public void Map(double depthX, double depthY, double depthInMm, out double colorX, out double colorY)
        {
            var dcNormalized = depthCamera.SubpixelNormalizeX(depthX);
            var drNormalized = depthCamera.SubpixelNormalizeY(depthY);
            var depthInMeters = depthInMm / MM_IN_METER;
            approximation.Apply(
                dcNormalized,
                drNormalized,
                depthInMeters,
                out var ccNormalized,
                out var crNormalized
            );
            colorX = colorCamera.SubpixelDenormalizeX(ccNormalized);
            colorY = colorCamera.SubpixelDenormalizeY(crNormalized);
        }
    }
}
