namespace velveMex
{
    /// <summary>
    /// Interface for objects that provide ability to map from color positions
    /// to depth positions with subpixel position.
    /// </summary>
    public interface ISubpixelColorToDepthMapper
    {
        /// <summary>
        /// Converts a position on a color image to a position on a depth image
        /// with subpixel position. This method perform simulation without
        /// performing actual mapping.
        /// </summary>
        /// <param name="colorX">
        /// The X coordinate, in normalized units, of the
        /// position on the color image.
        /// </param>
        /// <param name="colorY">
        /// The Y coordinate, in normalized units, of the
        /// position on the color image.
        /// </param>
        /// <param name="depthInMm">
        /// The depth, in millimeters.
        /// </param>
        /// <param name="depthX">
        /// When this method returns, contains the X coordinate, in normalized
        /// units, of the position on the depth image with subpixel position.
        /// </param>
        /// <param name="depthY">
        /// When this method returns, contains the Y coordinate, in normalized
        /// units, of the position on the depth image with subpixel position.
        /// </param>
        void Map(
            double colorX,
            double colorY,
            double depthInMm,
            out double depthX,
            out double depthY);
    }
}
