using System;
using zalleLixMath;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Depth-camera calibration finds the board in each camera's depth grid (ProjectSession's
    /// DetectBlobs: BlobFinder.FindEllipses, whose refinement fits the rectangle with
    /// Rectangulator).
    /// </summary>
    public class CalibrationBlobFinderTests
    {
        [Fact]
        public void TurnedBoardIsFoundWithItsCentreNormalAndSize()
        {
            // A 0.6 × 0.5 board 2 m away, turned by 20 degrees about the vertical.
            var grid = new HeightGrid(256, 212, 70, 60);
            double angle = 20 * Math.PI / 180;
            var centre = new Vector3d(0.1, 0, -2);
            var normal = new Vector3d(Math.Sin(angle), 0, Math.Cos(angle));
            var across = new Vector3d(Math.Cos(angle), 0, -Math.Sin(angle));
            for (int y = 0; y < grid.Height; y++)
                for (int x = 0; x < grid.Width; x++)
                {
                    var ray = grid.GetRayDirection(x, y);
                    var d = ray * ((centre | normal) / (ray | normal)) - centre;
                    if (Math.Abs(d | across) <= 0.3 && Math.Abs(d.Y) <= 0.25)
                        grid.Heights[x + y * grid.Width] = (short)Math.Round((d + centre).Z * 1000);
                }

            var blob = Assert.Single(new BlobFinder(grid).FindEllipses());

            Assert.True((blob.Origin - centre).Length < 0.02);
            Assert.True(Math.Abs(blob.Normal | normal) > 0.99);
            Assert.True(Math.Abs(blob.HalfSizeU - 0.3) < 0.03 && Math.Abs(blob.HalfSizeV - 0.25) < 0.03, blob.HalfSizeU + " " + blob.HalfSizeV);
        }
    }
}
