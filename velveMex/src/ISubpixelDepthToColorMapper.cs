namespace velveMex
{
    /// <summary>
    /// Interface for objects that provide ability to map from depth positions
    /// to color positions with subpixel position.
    /// </summary>
    public interface ISubpixelDepthToColorMapper
    {
        /// <summary>
        /// Converts a position on a depth image to a position on a color image
        /// with subpixel position. This method perform simulation without
        /// performing actual mapping.
        /// </summary>
        /// <param name="depthX">
        /// The X coordinate, in normalized units, of the
        /// position on the depth image with subpixel position.
        /// </param>
        /// <param name="depthY">
        /// The Y coordinate, in normalized units, of the
        /// position on the depth image with subpixel position.
        /// </param>
        /// <param name="depthInMm">
        /// The depth, in millimeters.
        /// </param>
        /// <param name="colorX">
        /// When this method returns, contains the X coordinate, in normalized
        /// units, of the position on the color image with subpixel position.
        /// </param>
        /// <param name="colorY">
        /// When this method returns, contains the Y coordinate, in normalized
        /// units, of the position on the color image with subpixel position.
        /// </param>
        void Map(
            double depthX,
            double depthY,
            double depthInMm,
            out double colorX,
            out double colorY);
    }
}
