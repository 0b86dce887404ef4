using System;
using velveMex;
using zalleLixMath;
using Xunit;

namespace Tests.velveMex
{
    public class MatchingAndRotationTests
    {
        [Fact]
        public void MatcherFindsTheShiftBetweenTwoDepthImages()
        {
            const int width = 40, height = 30;
            var source = new short[width * height];
            var target = new short[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    source[y * width + x] = Bowl(x, y);
                    // target(x, y) = source(x - 3, y + 2)
                    target[y * width + x] = Bowl(x - 3, y + 2);
                }

            Point2d offset = DepthImageMatcher.MatchByOffset(source, target, width, height, new Point2d(5, 5));

            Assert.Equal(new Point2d(3, -2), offset);
        }

        private static short Bowl(int x, int y) => (short)(1000 + 3 * ((x - 20) * (x - 20) + (y - 15) * (y - 15)));

        [Fact]
        public void RotatorTurnsFramesTheWayTheCoordinateRotatorsDo()
        {
            const int width = 4, height = 3;
            var frame = new ushort[width * height];
            frame[1 * width + 3] = 7; // pixel (3, 1)
            var rotator = new Rotator(VideoRotation.Clockwise, width, height);

            ushort[] rotated = rotator.Rotate(frame);

            Assert.Equal(3, rotator.DstWidth);
            Assert.Equal(4, rotator.DstHeight);
            // Pixel centres in normalized units: (3.5/4, 1.5/3) turns clockwise to (1 - 0.5, 0.875).
            (double nx, double ny) = CoordinatesRotators.Get(VideoRotation.Clockwise).Rotate(3.5 / width, 1.5 / height);
            int dstX = (int)(nx * rotator.DstWidth), dstY = (int)(ny * rotator.DstHeight);
            Assert.Equal(7, rotated[dstY * rotator.DstWidth + dstX]);

            var back = new Rotator(VideoRotation.Clockwise.Inverse(), rotator.DstWidth, rotator.DstHeight).Rotate(rotated);
            Assert.Equal(frame, back);
        }

        [Fact]
        public void RotatedCameraSpaceTableKeepsEachPixelsRay()
        {
            var table = new DepthToCameraSpaceTable(4, 3, 60, 45);

            var rotated = new Rotator(VideoRotation.Clockwise, 4, 3).Rotate(table);

            // Source (x, y) goes to (h - 1 - y, x); its ray turns a quarter clockwise with it.
            Assert.Equal(3, rotated.Width);
            var src = table.Get(3, 0);
            var dst = rotated.Get(2, 3);
            Assert.Equal(src.Y, dst.X, 12);
            Assert.Equal(-src.X, dst.Y, 12);
        }

        [Theory]
        [InlineData(VideoRotation.None)]
        [InlineData(VideoRotation.Clockwise)]
        [InlineData(VideoRotation.CounterClockwise)]
        [InlineData(VideoRotation.UpsideDown)]
        public void CoordinateRotatorsAreUndoneByTheirInverse(VideoRotation rotation)
        {
            var rotator = CoordinatesRotators.Get(rotation);
            (double x, double y) = rotator.Rotate(0.2, 0.3);
            (x, y) = rotator.Inverse.Rotate(x, y);

            Assert.Equal(rotation, rotator.Rotation);
            Assert.Equal(rotation.Inverse(), rotator.Inverse.Rotation);
            Assert.Equal(0.2, x, 12);
            Assert.Equal(0.3, y, 12);
        }
    }
}
