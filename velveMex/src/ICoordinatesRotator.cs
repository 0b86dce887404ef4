namespace velveMex
{
    /// <summary>
    /// Interface for objects that converts a position on an image to a position
    /// on the rotated one.
    /// </summary>
    public interface ICoordinatesRotator
    {
        /// <summary>
        /// Gets the rotation angle.
        /// </summary>
        VideoRotation Rotation
        {
            get;
        }

        /// <summary>
        /// Gets an instance of <see cref="ICoordinatesRotator"/> that rotates
        /// in the inverse direction of the current instance.
        /// </summary>
        ICoordinatesRotator Inverse
        {
            // Applying this inverse to the result of Rotate should give back the original
            // normalized position.
            get;
        }

        /// <summary>
        /// Converts a position on an image to a position on the rotated one.
        /// </summary>
        /// <param name="normalizedX">
        /// The X coordinate, in normalized units, of the position.
        /// </param>
        /// <param name="normalizedY">
        /// The Y coordinate, in normalized units, of the position.
        /// </param>
        /// <returns>
        /// The converted position in the normalized units.
        /// </returns>
        (double, double) Rotate(double normalizedX, double normalizedY);
    }
}
