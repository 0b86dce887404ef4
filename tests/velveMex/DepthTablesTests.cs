using System;
using velveMex;
using Xunit;

namespace Tests.velveMex
{
    public class DepthTablesTests
    {
        [Fact]
        public void CameraSpaceTableGivesPointsOnThePixelRays()
        {
            var table = new DepthToCameraSpaceTable(64, 48, 90, 60);

            var center = table.GetSpaceCoordinates(32, 24, 2.0);
            Assert.Equal(0, center.X, 9);
            Assert.Equal(0, center.Y, 9);
            Assert.Equal(-2.0, center.Z, 9);

            // The left edge lies on the half field of view: tan(45°) · depth.
            Assert.Equal(-2.0, table.GetSpaceCoordinates(0, 24, 2.0).X, 9);
            Assert.Equal(Math.Tan(Math.PI / 6) * 2.0, table.GetSpaceCoordinates(32, 0, 2.0).Y, 9);

            // Between pixels the rays are interpolated.
            var between = table.GetSpaceCoordinates(32.5, 24, 1.0);
            Assert.Equal((table.Get(32, 24).X + table.Get(33, 24).X) / 2, between.X, 9);
        }

        [Fact]
        public void CorrectionShiftsMeasureHowFarTheTableIsFromAPinhole()
        {
            const int width = 40, height = 30;
            var pinhole = new DepthCorrectionShiftsTable(new DepthToCameraSpaceTable(width, height, 60, 45), 60, 45);
            Assert.Equal(0, pinhole.Get(12, 9).Value.X, 6);
            Assert.Equal(0, pinhole.Get(12, 9).Value.Y, 6);

            // A table 10% wider than the pinhole projects pixel x to 20 + 1.1·(x - 20), so the
            // shift at column q is (q - 20)/1.1 - (q - 20).
            double tan = Math.Tan(30 * Math.PI / 180) * 1.1;
            double wider = 2 * Math.Atan(tan) * 180 / Math.PI;
            var shifts = new DepthCorrectionShiftsTable(new DepthToCameraSpaceTable(width, height, wider, 45), 60, 45);
            var shift = shifts.Get(30, 15).Value;
            Assert.Equal(10 / 1.1 - 10, shift.X, 3);
            Assert.Equal(0, shift.Y, 3);
        }
    }
}
