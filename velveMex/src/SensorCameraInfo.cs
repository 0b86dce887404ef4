using System;

namespace velveMex
{
    /// <summary>
    /// Manages information about the image of a sensor's camera.
    /// </summary>
    public sealed class SensorCameraInfo
    {
        /// <summary>
        /// The width of the image in pixels.
        /// </summary>
        public readonly int Width;

        /// <summary>
        /// The height of the image in pixels.
        /// </summary>
        public readonly int Height;

        /// <summary>
        /// Initializes a new instance of <see cref="SensorCameraInfo"/>.
        /// </summary>
        /// <param name="width">
        /// The width, in pixels, of the image the sensor's camera acquireds.
        /// </param>
        /// <param name="height">
        /// The height, in pixels, of the image the sensor's camera acquireds.
        /// </param>
        public SensorCameraInfo(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        #region properties
        /// <summary>
        /// Integer division rounds down, so an odd width of 5 gives a center of 2.
        /// </summary>
        public int CenterX
            => this.Width / 2;

        public int CenterY
            => this.Height / 2;
        #endregion // properties

        #region methods
        /// <summary>
        /// Normalizes an X coordinate.
        /// The result is 0 (in left end), 1 (in right end), 0.5 (in center)
        /// if the normalized value is in the range.
        /// If the result is less than 0 or more than 1, the value is out of
        /// the width.
        /// </summary>
        /// <param name="x">
        /// The value, in pixels, for X coordinate to be normalized.
        /// </param>
        /// <returns>
        /// The normalized value.
        /// </returns>
        public double NormalizeX(int x)
            => Normalize(x, this.Width);

        /// <summary>
        /// Normalizing is a plain division by the size, with no half-pixel offset. So pixel Width-1
        /// maps just below 1, not to exactly 1.
        /// </summary>
        public double SubpixelNormalizeX(double x)
            => SubpixelNormalize(x, this.Width);

        /// <summary>
        /// Denormalizes a normalized X coordinate.
        /// </summary>
        /// <param name="x">
        /// The value, in pixels, for normalized X coordinate to be
        /// denormalized.
        /// </param>
        /// <returns>
        /// The deormalized value.
        /// </returns>
        public int DenormalizeX(double x)
            => Denormalize(x, this.Width);

        public double SubpixelDenormalizeX(double x)
            => SubpixelDenormalize(x, this.Width);

        /// <summary>
        /// Normalizes an Y coordinate.
        /// The result is 0 (in top end), 1 (in bottom end), 0.5 (in center)
        /// if the normalized value is in the range. If the result is less than
        /// 0 or more than 1, the value is out of the height.
        /// </summary>
        /// <param name="y">
        /// The value, in pixels, for Y coordinate to be normalized.
        /// </param>
        /// <returns>
        /// The normalized value.
        /// </returns>
        public double NormalizeY(int y)
            => Normalize(y, this.Height);

        public double SubpixelNormalizeY(double y)
            => SubpixelNormalize(y, this.Height);

        /// <summary>
        /// Denormalizes a normalized Y coordinate.
        /// </summary>
        /// <param name="y">
        /// The value, in pixels, for normalized Y coordinate to be
        /// denormalized.
        /// </param>
        /// <returns>
        /// The deormalized value.
        /// </returns>
        public int DenormalizeY(double y)
            => Denormalize(y, this.Height);

        public double SubpixelDenormalizeY(double y)
            => SubpixelDenormalize(y, this.Height);

        /// <summary>
        /// Size is never checked. A size of zero gives infinity or NaN rather than an exception.
        /// </summary>
        private static double Normalize(int value, int size)
            => SubpixelNormalize(value, size);

        private static double SubpixelNormalize(double value, int size)
            => value / size;

        /// <summary>
        /// Math.Round uses banker's rounding by default. For example, 0.5 times 5 gives 2.5, which
        /// rounds to 2.
        /// </summary>
        private static int Denormalize(double value, int size)
            => (int)Math.Round(SubpixelDenormalize(value, size));

        private static double SubpixelDenormalize(double value, int size)
            => value * size;
        #endregion // methods
    }
}
