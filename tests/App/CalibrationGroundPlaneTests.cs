using System;
using System.Collections.Generic;
using System.Reflection;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Calibration: the ground plane fitted to markers laid on a tilted floor, its
    /// normal turned toward where the wand markers move (GroundPlaneFitter.FitPlane), and the
    /// foot contacts the ground-plane step collects (GroundPlaneDetector).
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

        [Fact]
        public void FootStillBelowThePlaneAtTheRegionEndGivesNoContactToTheNextMarker()
        {
            var project = new MotionProject(new ProjectHeader());
            project.FramesCount = 4;
            var frames = new CalibrationFrame[4];
            for (int f = 0; f < frames.Length; f++)
            {
                frames[f] = new CalibrationFrame(1, 2);
                // Marker 0 dips below the floor in the last frame; marker 1 stays well above it.
                frames[f].MarkerPosition3D[0] = new Vector3(0, f == 3 ? -0.1f : 1, 0);
                frames[f].MarkerPosition3D[1] = new Vector3(0, 1, 0);
                frames[f].MarkerPosition3DValid[0] = frames[f].MarkerPosition3DValid[1] = true;
            }
            project.SetCalibrationFrames(frames);
            // Made without its constructor, whose heel and toe joints come from the session.
            var detector = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(GroundPlaneDetector));
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(GroundPlaneDetector).GetField("project", flags).SetValue(detector, project);
            typeof(GroundPlaneDetector).GetField("markerIndices", flags).SetValue(detector, new[] { 0, 1 });
            typeof(GroundPlaneDetector).GetField("endFrame", flags).SetValue(detector, 3);
            var still = new bool[4, 2];
            for (int f = 0; f < 4; f++)
                still[f, 0] = still[f, 1] = true;
            typeof(GroundPlaneDetector).GetField("stationaryMask", flags).SetValue(detector, still);
            var args = new object[] { new Plane(Vector3.UnitY, 0), 2f };

            var contacts = (Tuple<int, int>[])typeof(GroundPlaneDetector).GetMethod("CollectContactFrames", flags).Invoke(detector, args);

            Assert.Empty(contacts);
        }
    }
}
