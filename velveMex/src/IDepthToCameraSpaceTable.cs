using zalleLixMath;

namespace velveMex
{
    /// <summary>
    /// Interface for tables that map from depth image points to corresponding
    /// points in the space of depth camera.
    /// </summary>
    public interface IDepthToCameraSpaceTable
    {
        /// <summary>
        /// Gets the width of depth image.
        /// </summary>
        int Width
        {
            get;
        }

        /// <summary>
        /// Gets the height of depth image.
        /// </summary>
        int Height
        {
            get;
        }

        /// <summary>
        /// Gets the value at specified index.
        /// </summary>
        /// <param name="x">
        /// The X coordinate, in pixels, of a point in depth image.
        /// </param>
        /// <param name="y">
        /// The Y coordinate, in pixels, of a point in depth image.
        /// </param>
        /// <returns>
        /// A coordinates in the space of depth camera corresponding to the
        /// specified point in depth image.
        /// </returns>
        Vector2d Get(int x, int y);


        /// <summary>
        /// Gets the value of all elements as the one-dimension array.
        /// </summary>
        Vector2d[] AsArray
        {
            // The array is in row-major order with Width times Height entries. Rotator relies on
            // this when it builds destination indices from it.
            get;
        }

        /// <summary>
        /// Gets a point in the space of depth camera for the point corresonding
        /// to the point in depth image.
        /// </summary>
        /// <param name="x">
        /// The X coordinate, in pixels, of a point in depth image.
        /// </param>
        /// <param name="y">
        /// The Y coordinate, in pixels, of a point in depth image.
        /// </param>
        /// <param name="depth">
        /// The depth, in meters, of the point in depth image.
        /// </param>
        /// <returns>
        /// The calibrated point in the space of depth camera for the
        /// specified depth point.
        /// </returns>
        Vector3d GetSpaceCoordinates(
            double x,
            double y,
            double depth);

        /// <summary>
        /// Creates a new <see cref="IDepthToCameraSpaceTable"/> that is a copy
        /// of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        IDepthToCameraSpaceTable Clone();
    }
}
