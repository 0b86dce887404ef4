using System.Collections.Generic;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Issue #10, calibration: the ground plane fitted to markers laid on a tilted floor, its
    /// normal turned toward where the wand markers move (GroundPlaneFitter.FitPlane).
    /// </summary>
    public class CalibrationGroundPlaneTests
    {
        [Fact]
        public void PlaneGoesThroughTheFloorMarkersAndFacesTheMovingOnes()
        {
            // Floor y = 0.1 x + 0.2; the wand moves above it.
            var floor = new List<Vector3>();
            foreach (var xz in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1), new Vector2(0, 0.5f) })
                floor.Add(new Vector3(xz.X, 0.1f * xz.X + 0.2f, xz.Y));
            var project = new MotionProject(new ProjectHeader());
            project.SetMarkersPerFrame(1);
            project.FramesCount = 4;
            var frames = new CalibrationFrame[4];
            for (int f = 0; f < frames.Length; f++)
            {
                frames[f] = new CalibrationFrame(2);
                frames[f].MarkerPosition3D[0] = new Vector3(0.3f * f, 1 + 0.2f * f, 0);
                frames[f].MarkerPosition3DValid[0] = true;
                frames[f].IsInlier[0] = true;
            }
            project.SetCalibrationFrames(frames);

            Plane plane = GroundPlaneFitter.FitPlane(project, floor);

            foreach (var point in floor)
                Assert.True(System.Math.Abs(Vector3.Dot(plane.Normal, point) + plane.D) < 1e-4f);
            Vector3 up = Vector3.Normalize(new Vector3(-0.1f, 1, 0));
            Assert.True(Vector3.Dot(plane.Normal, up) > 0.9999f);
        }
    }
}
