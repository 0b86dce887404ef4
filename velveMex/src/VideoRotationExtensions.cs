using System;

namespace velveMex
{
    /// <summary>
    /// Extensions for the <see cref="VideoRotation"/> type.
    /// </summary>
    public static class VideoRotationExtensions
    {
        /// <summary>
        /// Gets the degrees of the rotation.
        /// </summary>
        /// <param name="rotation">
        /// The rotation angle.
        /// </param>
        /// <returns>
        /// The degrees of the rotation.
        /// </returns>
        public static int ToDegrees(this VideoRotation rotation)
            => (int)rotation;

        /// <summary>
        /// Gets whether the rotation is portrait or not.
        /// </summary>
        /// <param name="rotation">
        /// The rotation angle.
        /// </param>
        /// <returns>
        /// <c>true</c> if portrait; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPortrait(this VideoRotation rotation)
        {
            // Only the quarter turns swap the axes, so UpsideDown counts as landscape.
            return (rotation == VideoRotation.Clockwise)
                || (rotation == VideoRotation.CounterClockwise);
        }

        /// <summary>
        /// Gets whether the rotation is landscape or not.
        /// </summary>
        /// <param name="rotation">
        /// The rotation angle.
        /// </param>
        /// <returns>
        /// <c>true</c> if landscape; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsLandscape(this VideoRotation rotation)
            => !rotation.IsPortrait();

        /// <summary>
        /// Exchanges the order of the paired horizontal and vertical values
        /// according to the rotation angle.
        /// </summary>
        /// <param name="rotation">
        /// The rotation angle.
        /// </param>
        /// <param name="horizontalValue">
        /// The horizontal value to be swapped.
        /// </param>
        /// <param name="verticalValue">
        /// The vertical value to be swapped.
        /// </param>
        /// <returns>
        /// The new pair of values in horizontal and vertical order.
        /// </returns>
        public static (T, T) SwapHorizontalAndVerticalIfNeeded<T>(
            this VideoRotation rotation, T horizontalValue, T verticalValue)
        {
            // For example, a 640 by 480 source turned a quarter turn becomes 480 by 640. None and
            // UpsideDown keep the order.
            return rotation.IsLandscape()
                ? (horizontalValue, verticalValue)
                : (verticalValue, horizontalValue);
        }

        /// <summary>
        /// Gets an inversed rotation angle.
        /// </summary>
        /// <param name="rotation">
        /// The rotation angle.
        /// </param>
        /// <returns>
        /// An inversed rotation angle.
        /// </returns>
        public static VideoRotation Inverse(this VideoRotation rotation)
        {
            // A quarter turn is undone by the opposite quarter turn, and both None and UpsideDown
            // are their own inverses.
            switch (rotation)
            {
                case VideoRotation.None:
                    return VideoRotation.None;

                case VideoRotation.Clockwise:
                    return VideoRotation.CounterClockwise;

                case VideoRotation.CounterClockwise:
                    return VideoRotation.Clockwise;

                case VideoRotation.UpsideDown:
                    return VideoRotation.UpsideDown;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets a rotation angle flipped vertically.
        /// </summary>
        /// <param name="rotation">
        /// The rotation angle.
        /// </param>
        /// <returns>
        /// A rotation angle flipped vertically.
        /// </returns>
        public static VideoRotation FlipVertically(this VideoRotation rotation)
        {
            // Any angle not declared in VideoRotation reaches the default branch and throws
            // instead of being passed through.
            switch (rotation)
            {
                case VideoRotation.None:
                    return VideoRotation.UpsideDown;

                case VideoRotation.Clockwise:
                    return VideoRotation.CounterClockwise;

                case VideoRotation.CounterClockwise:
                    return VideoRotation.Clockwise;

                case VideoRotation.UpsideDown:
                    return VideoRotation.None;

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
