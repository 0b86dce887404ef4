namespace velveMex
{
    /// <summary>
    /// Interface for objects that provide ability to map from depth positions
    /// to color positions.
    /// </summary>
    public interface IDepthToColorMapper
    {
        /// <summary>
        /// Converts a position on a depth image to a position on a color image.
        /// This method perform simulation without performing actual mapping.
        /// </summary>
        /// <param name="depthX">
        /// The X coordinate, in normalized units, of the
        /// position on the depth image.
        /// </param>
        /// <param name="depthY">
        /// The Y coordinate, in normalized units, of the
        /// position on the depth image.
        /// </param>
        /// <param name="depthInMm">
        /// The depth, in millimeters.
        /// </param>
        /// <param name="colorX">
        /// When this method returns, contains the X coordinate, in normalized
        /// units, of the position on the color image.
        /// </param>
        /// <param name="colorY">
        /// When this method returns, contains the Y coordinate, in normalized
        /// units, of the position on the color image.
        /// </param>
        /// <returns>
        /// <c>true</c> if the operation succeeded; otherwise, <c>false</c>.
        /// </returns>
        bool Map(
            int depthX,
            int depthY,
            short depthInMm,
            out int colorX,
            out int colorY);
    }
}
