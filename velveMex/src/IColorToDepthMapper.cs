namespace velveMex
{
    /// <summary>
    /// Interface for objects that provide ability to map from color positions
    /// to depth positions.
    /// </summary>
    public interface IColorToDepthMapper
    {
        /// <summary>
        /// Converts a position on a color image to a position on a depth image.
        /// This method perform simulation without performing actual mapping.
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
        /// units, the position on the depth image.
        /// </param>
        /// <param name="depthY">
        /// When this method returns, contains the Y coordinate, in normalized
        /// units, the position on the depth image.
        /// </param>
        void Map(
            int colorX,
            int colorY,
            short depthInMm,
            out int depthX,
            out int depthY);
    }
}
