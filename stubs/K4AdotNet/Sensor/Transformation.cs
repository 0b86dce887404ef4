// Stand-in for the K4AdotNet depth-sensor library (not served by the registry): maps images between the
// depth and colour cameras of a calibration.
using System;

namespace K4AdotNet.Sensor
{
    public sealed class Transformation : IDisposable
    {
        private readonly Calibration calibration;

        public Transformation(in Calibration calibration)
        {
            this.calibration = calibration;
        }

        /// <summary>
        /// For each depth pixel with a depth, takes the colour pixel that sees the same point; pixels
        /// without depth or outside the colour image become zero.
        /// </summary>
        public void ColorImageToDepthCamera(Image depthImage, Image colorImage, Image transformedColorImage)
        {
            for (int y = 0; y < depthImage.HeightPixels; y++)
            {
                for (int x = 0; x < depthImage.WidthPixels; x++)
                {
                    uint value = 0;
                    int depth = depthImage.GetDepth(x, y);
                    if (depth > 0)
                    {
                        var c = calibration.Convert2DTo2D(new Float2(x, y), depth, CalibrationGeometry.Depth, CalibrationGeometry.Color);
                        if (c.HasValue)
                        {
                            int cx = (int)Math.Round(c.Value.X), cy = (int)Math.Round(c.Value.Y);
                            if (cx >= 0 && cy >= 0 && cx < colorImage.WidthPixels && cy < colorImage.HeightPixels)
                                value = colorImage.GetPixel32(cx, cy);
                        }
                    }
                    transformedColorImage.SetPixel32(x, y, value);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
