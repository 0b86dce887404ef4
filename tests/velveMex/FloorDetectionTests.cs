using System;
using velveMex;
using zalleLixMath;
using Xunit;

namespace Tests.velveMex
{
    public class FloorDetectionTests
    {
        [Fact]
        public void FloorBelowTheCameraIsDetected()
        {
            const int width = 64, height = 48;
            var table = new DepthToCameraSpaceTable(width, height, 70, 55);
            // A floor 1.2 m below the camera: a ray (rx, ry) at unit depth meets it at depth
            // -1.2 / ry.
            var depthMap = new ushort[width * height];
            for (int y = height / 2 + 1; y < height; y++)
                for (int x = 0; x < width; x++)
                    depthMap[y * width + x] = (ushort)Math.Round(-1.2 / table.Get(x, y).Y * 1000);

            Plane floor = FloorDetector.DetectFloor(depthMap, table, out int floorPointsCount);

            Assert.True(floorPointsCount > width * height / 4);
            Assert.True(floor.Normal.AngleInDegrees(Vector3d.UnitY) < 1.5);
            Assert.Equal(1.2, floor.D, 1);
            Assert.Equal(0, floor.Evaluate(new Vector3d(0.3, -1.2, -2)), 1);
        }

        [Fact]
        public void NoFloorIsReportedWithoutDepth()
        {
            var table = new DepthToCameraSpaceTable(64, 48, 70, 55);

            FloorDetector.DetectFloor(new ushort[64 * 48], table, out int floorPointsCount);

            Assert.Equal(0, floorPointsCount);
        }

        [Fact]
        public void WeightedVotesOutweighMorePoints()
        {
            var range = new DiscreteRange(start: -0.1, end: 0.1, step: 0.05);
            var hough = new HoughTransformForPlaneDetection(range, range, new DiscreteRange(start: 0.5, end: 2.5, step: 0.1));
            Vector3d[] near = { new Vector3d(0, -1, 0), new Vector3d(0.5, -1, -1) };
            Vector3d[] far = { new Vector3d(0, -2, 0), new Vector3d(0.5, -2, -1), new Vector3d(-0.5, -2, -2) };

            hough.Vote(near, near.Length, voteWeight: 2);
            hough.Vote(far, far.Length);

            Assert.Equal(1, hough.BestPlane.D, 1);
        }
    }
}
