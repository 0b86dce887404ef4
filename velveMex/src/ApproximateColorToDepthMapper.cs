/*
 * Maps a color-image pixel and its depth to a depth-image pixel. It normalizes the color
 * coordinates with the color camera and converts millimeters to meters. It then passes both
 * through the approximation and denormalizes the result with the depth camera. The integer and
 * subpixel overloads follow this same path and differ only in which SensorCameraInfo normalize and
 * denormalize methods they call. All three fields are set once by the constructor and are shared
 * by both overloads.
 */
namespace velveMex
{
    public sealed class ApproximateColorToDepthMapper :
        IColorToDepthMapper,
        ISubpixelColorToDepthMapper
    {
        /// <summary>
        /// Normalizes the output coordinates, the target side of the mapping.
        /// </summary>
        private readonly SensorCameraInfo depthCamera;
        /// <summary>
        /// Normalizes the input coordinates, the source side of the mapping.
        /// </summary>
        private readonly SensorCameraInfo colorCamera;
        private readonly IColorToDepthApproximation approximation;

        public ApproximateColorToDepthMapper(
            SensorCameraInfo depthCamera,
            SensorCameraInfo colorCamera,
            IColorToDepthApproximation approximation
        )
        {
            this.depthCamera = depthCamera;
            this.colorCamera = colorCamera;
            this.approximation = approximation;
        }

        private const double MM_IN_METER = 1000;

        /// <summary>
        /// Integer overload; unlike the depth-to-color mapper's integer Map, it reports no success
        /// flag and always writes both outputs.
        /// </summary>
        public void Map(int colorX, int colorY, short depthInMm, out int depthX, out int depthY)
        {
            var ccNormalized = colorCamera.NormalizeX(colorX);
            var crNormalized = colorCamera.NormalizeY(colorY);
            // Dividing by a double constant keeps the fraction: 1500 mm becomes 1.5 m, where
            // integer division would give 1.
            var depthInMeters = depthInMm / MM_IN_METER;
            approximation.Apply(
                ccNormalized,
                crNormalized,
                depthInMeters,
                out var dcNormalized,
                out var drNormalized
            );
            depthX = depthCamera.DenormalizeX(dcNormalized);
            depthY = depthCamera.DenormalizeY(drNormalized);
        }

        /// <summary>
        /// Subpixel overload; the same steps as above, using the Subpixel normalize and denormalize
        /// variants so fractional pixel positions survive both conversions.
        /// </summary>
        public void Map(double colorX, double colorY, double depthInMm, out double depthX, out double depthY)
        {
            var ccNormalized = colorCamera.SubpixelNormalizeX(colorX);
            var crNormalized = colorCamera.SubpixelNormalizeY(colorY);
            var depthInMeters = depthInMm / MM_IN_METER;
            approximation.Apply(
                ccNormalized,
                crNormalized,
                depthInMeters,
                out var dcNormalized,
                out var drNormalized
            );
            depthX = depthCamera.SubpixelDenormalizeX(dcNormalized);
            depthY = depthCamera.SubpixelDenormalizeY(drNormalized);
        }
    }
}
