/*
 * Maps each VideoRotation to a shared, stateless rotator that transforms normalized coordinates in
 * the unit square. Each rotator exposes its Inverse, so a mapping can be undone. None and
 * UpsideDown are their own inverses, while Clockwise and CounterClockwise are each other's
 * inverse. Get returns the singleton instances, and any value outside the four cases throws
 * NotSupportedException.
 */
namespace velveMex
{
    public static class CoordinatesRotators
    {
        /// <summary>
        /// The same instance is returned on every call for a given rotation, so callers may compare
        /// rotators by reference.
        /// </summary>
        public static ICoordinatesRotator Get(VideoRotation rotation)
        {
            switch (rotation)
            {
                case VideoRotation.None:
                    return None;
                case VideoRotation.Clockwise:
                    return Clockwise;
                case VideoRotation.CounterClockwise:
                    return CounterClockwise;
                case VideoRotation.UpsideDown:
                    return UpsideDown;
            }
            // Reached only for enum values without a case above, such as a cast integer.
            throw new System.NotSupportedException();
        }

        public static readonly ICoordinatesRotator None =
            new NoneRotator();

        public static readonly ICoordinatesRotator Clockwise =
            new ClockwiseRotator();

        public static readonly ICoordinatesRotator CounterClockwise =
            new CounterClockwiseRotator();

        public static readonly ICoordinatesRotator UpsideDown =
            new UpsideDownRotator();

        private sealed class NoneRotator : ICoordinatesRotator
        {
            public VideoRotation Rotation { get { return VideoRotation.None; } }
            /// <summary>
            /// The identity is its own inverse.
            /// </summary>
            public ICoordinatesRotator Inverse { get { return this; } }
            public (double, double) Rotate(double normalizedX, double normalizedY)
            {
                return (normalizedX, normalizedY);
            }
        }

        private sealed class UpsideDownRotator : ICoordinatesRotator
        {
            public VideoRotation Rotation { get { return VideoRotation.UpsideDown; } }
            /// <summary>
            /// Flipping both axes twice restores the point, so this rotator inverts itself; for
            /// example, (0.2, 0.1) becomes (0.8, 0.9) and then (0.2, 0.1) again.
            /// </summary>
            public ICoordinatesRotator Inverse { get { return this; } }
            public (double, double) Rotate(double normalizedX, double normalizedY)
            {
                const double one = 1;
                return (one - normalizedX, one - normalizedY);
            }
        }

        private sealed class ClockwiseRotator : ICoordinatesRotator
        {
            public VideoRotation Rotation { get { return VideoRotation.Clockwise; } }
            public ICoordinatesRotator Inverse { get { return CounterClockwise; } }
            public (double, double) Rotate(double normalizedX, double normalizedY)
            {
                const double one = 1;
                // (x, y) becomes (1 - y, x); for example, (0.2, 0.1) becomes (0.9, 0.2), and
                // CounterClockwise maps that back to (0.2, 0.1).
                return (one - normalizedY, normalizedX);
            }
        }

        private sealed class CounterClockwiseRotator : ICoordinatesRotator
        {
            public VideoRotation Rotation { get { return VideoRotation.CounterClockwise; } }
            public ICoordinatesRotator Inverse { get { return Clockwise; } }
            public (double, double) Rotate(double normalizedX, double normalizedY)
            {
                const double one = 1;
                // (x, y) becomes (y, 1 - x); for example, (0.9, 0.2) becomes (0.2, 0.1), which
                // undoes the Clockwise example.
                return (normalizedY, one - normalizedX);
            }
        }
    }
}
