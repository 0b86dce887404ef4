using System.Collections.Generic;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Calibration: the ground plane fitted to markers laid on a tilted floor, its
    /// normal turned toward where the wand markers move (GroundPlaneFitter.FitPlane).
    /// </summary>
    public class CalibrationGroundPlaneTests
    {
        // Floor y = 0.1 x + 0.2.
        private static readonly Vector3 FloorUp = Vector3.Normalize(new Vector3(-0.1f, 1, 0));

        private static List<Vector3> Floor()
        {
            var floor = new List<Vector3>();
            foreach (var xz in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1), new Vector2(0, 0.5f) })
                floor.Add(new Vector3(xz.X, 0.1f * xz.X + 0.2f, xz.Y));
            return floor;
        }

        private static MotionProject ProjectWithWandAt(float height)
        {
            var project = new MotionProject(new ProjectHeader());
            project.SetMarkersPerFrame(1);
            project.FramesCount = 4;
            var frames = new CalibrationFrame[4];
            for (int f = 0; f < frames.Length; f++)
            {
                frames[f] = new CalibrationFrame(2);
                frames[f].MarkerPosition3D[0] = new Vector3(0.3f * f, height + 0.2f * f, 0);
                frames[f].MarkerPosition3DValid[0] = true;
                frames[f].IsInlier[0] = true;
            }
            project.SetCalibrationFrames(frames);
            return project;
        }

        [Fact]
        public void PlaneGoesThroughTheFloorMarkersAndFacesTheMovingOnes()
        {
            var floor = Floor();

            Plane plane = GroundPlaneFitter.FitPlane(ProjectWithWandAt(1), floor);

            foreach (var point in floor)
                Assert.True(System.Math.Abs(Vector3.Dot(plane.Normal, point) + plane.D) < 1e-4f);
            Assert.True(Vector3.Dot(plane.Normal, FloorUp) > 0.9999f);

            // A wand moving below the floor turns the normal down.
            Plane below = GroundPlaneFitter.FitPlane(ProjectWithWandAt(-2), floor);
            Assert.True(Vector3.Dot(below.Normal, FloorUp) < -0.9999f);
            Assert.True(System.Math.Abs(Vector3.Dot(below.Normal, floor[0]) + below.D) < 1e-4f);
        }
    }
}
