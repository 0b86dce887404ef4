using System.Collections.Generic;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Persistence;
using evveTix.Optics;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Calibration: a marker seen by three cameras is triangulated back from its 2D
    /// views (ReprojectionAnalyzer on a project's frames); then the rules the calibration passes
    /// rest on: wrong views, error statistics, scaling the camera system, camera sync delay.
    /// </summary>
    public class CalibrationReprojectionTests
    {
        private static readonly Vector3[] Path = { new Vector3(0, 1, 0), new Vector3(0.2f, 1.1f, -0.1f), new Vector3(0.4f, 1.2f, 0.1f) };

        private static MotionProject Project()
        {
            var project = new MotionProject(new ProjectHeader { SubKind = ProjectSubKind.Calibration });
            var cameras = new List<Camera>();
            foreach (var position in new[] { new Vector3(-3, 1.5f, 4), new Vector3(3, 1.5f, 4), new Vector3(0, 2, -5) })
                cameras.Add(new Camera { Position = position, Target = new Vector3(0, 1, 0), ResolutionWidth = 640, ResolutionHeight = 480 });
            project.SetCameras(cameras);
            project.SetMarkersPerFrame(1);
            project.FramesCount = Path.Length;
            var frames = new CalibrationFrame[Path.Length];
            for (int f = 0; f < frames.Length; f++)
            {
                frames[f] = new CalibrationFrame(cameras.Count);
                for (int c = 0; c < cameras.Count; c++)
                {
                    Vector3 seen = cameras[c].Project(Path[f]);
                    frames[f].MarkerPositions2D[c, 0] = new Vector2(seen.X, seen.Y);
                }
            }
            project.SetCalibrationFrames(frames);
            return project;
        }

        [Fact]
        public void MarkerIsTriangulatedWhereTheCamerasSawIt()
        {
            var project = Project();

            new ReprojectionAnalyzer(project).TriangulateFrames();

            for (int f = 0; f < Path.Length; f++)
            {
                var frame = project.GetCalibrationFrames()[f];
                Assert.True(frame.MarkerPosition3DValid[0]);
                Assert.True((frame.MarkerPosition3D[0] - Path[f]).Length() < 1e-3f);
                for (int c = 0; c < 3; c++)
                    Assert.True(ReprojectionAnalyzer.ReprojectionErrorOf(f, project, c, 0) < 0.05);
            }
        }

        [Fact]
        public void CameraWithAWrongViewIsFlaggedOccluded()
        {
            var project = Project();
            project.GetCalibrationFrames()[1].MarkerPositions2D[2, 0] += new Vector2(80, 0);

            new ReprojectionAnalyzer(project).UpdateOcclusionFlags(0.01f);

            var occlusion = project.GetCalibrationFrames()[1].Occlusion;
            Assert.Equal(new[] { false, false, true }, new[] { occlusion[0, 0], occlusion[1, 0], occlusion[2, 0] });
            Assert.False(project.GetCalibrationFrames()[0].Occlusion[2, 0]);
        }

        [Fact]
        public void ErrorStatisticsSummariseOneCamerasResiduals()
        {
            var project = Project();
            float[] offsets = { 1, 2, 6 };
            for (int f = 0; f < Path.Length; f++)
            {
                var frame = project.GetCalibrationFrames()[f];
                frame.MarkerPosition3D[0] = Path[f];
                frame.MarkerPosition3DValid[0] = true;
                frame.IsInlier[0] = true;
                frame.MarkerPositions2D[1, 0] += new Vector2(0, offsets[f]);
            }

            var stats = new ReprojectionAnalyzer(project).ComputeErrorStatistics(1, out int samples, ReprojectionAnalyzer.GetSyncedPosition2D);

            Assert.Equal(3, samples);
            Assert.Equal(3, stats.validCount);
            Assert.Equal(1, stats.minError, 2);
            Assert.Equal(6, stats.maxError, 2);
            Assert.Equal(3, stats.meanError, 2);
            Assert.Equal((1 + 4 + 36) / 3.0, stats.meanSquaredError, 1);
        }

        [Fact]
        public void ErrorStatisticsKeepTheOtherMarkersWhenOneHasNoValidSample()
        {
            var project = Project();
            var seen = project.GetCalibrationFrames();
            project.SetMarkersPerFrame(2);
            float[] offsets = { 1, 2, 6 };
            var frames = new CalibrationFrame[Path.Length];
            for (int f = 0; f < Path.Length; f++)
            {
                frames[f] = new CalibrationFrame(3, 2);
                frames[f].MarkerPositions2D[1, 0] = seen[f].MarkerPositions2D[1, 0] + new Vector2(0, offsets[f]);
                frames[f].MarkerPosition3D[0] = Path[f];
                frames[f].MarkerPosition3DValid[0] = true;
                frames[f].IsInlier[0] = frames[f].IsInlier[1] = true;
            }
            project.SetCalibrationFrames(frames);

            var stats = new ReprojectionAnalyzer(project).ComputeErrorStatistics(1, out int samples, ReprojectionAnalyzer.GetSyncedPosition2D);

            Assert.Equal(3, stats.validCount);
            Assert.Equal(3, stats.meanError, 2);
            Assert.Equal(6, stats.maxError, 2);
        }

        [Fact]
        public void CalibrationStatisticsOfTwoMarkersAverageTheirTwoViewGaps()
        {
            var project = new MotionProject(new ProjectHeader { SubKind = ProjectSubKind.Calibration });
            var cameras = new List<Camera>();
            foreach (var position in new[] { new Vector3(-3, 1.5f, 4), new Vector3(3, 1.5f, 4), new Vector3(0, 2, -5) })
                cameras.Add(new Camera { Position = position, Target = new Vector3(0, 1, 0), ResolutionWidth = 640, ResolutionHeight = 480 });
            project.SetCameras(cameras);
            project.SetMarkersPerFrame(2);
            project.FramesCount = Path.Length;
            var frames = new CalibrationFrame[Path.Length];
            for (int f = 0; f < frames.Length; f++)
            {
                frames[f] = new CalibrationFrame(cameras.Count, 2);
                for (int m = 0; m < 2; m++)
                {
                    frames[f].IsInlier[m] = true;
                    for (int c = 0; c < cameras.Count; c++)
                    {
                        // Camera 2 sees the second marker 3 cm off, so two of its three pairs are.
                        Vector3 world = Path[f] + new Vector3(0.5f * m, 0, m == 1 && c == 2 ? 0.03f : 0);
                        frames[f].CameraPositions3D[c, m] = Vector3.Transform(world - cameras[c].Position, Quaternion.Invert(cameras[c].Rotation));
                    }
                }
            }
            project.SetCalibrationFrames(frames);

            var result = CalibrationResult.CreateFromData(project);

            Assert.Equal(Path.Length, result.InlierCount);
            Assert.Equal(2 * 0.03 / 6, result.MeanError, 4);
        }

        // The rig fit takes two of the three cameras listed: the first two, so the reference (the
        // first listed) is among them and a camera listed after them keeps its pose.
        [Fact]
        public void RigFitLeavesTheCamerasListedAfterTheFittedOnes()
        {
            var project = Project();
            var frames = new CalibrationFrame[10];
            for (int f = 0; f < frames.Length; f++)
            {
                frames[f] = new CalibrationFrame(3);
                var marker = new Vector3(0.4f * (f % 3) - 0.4f, 0.5f + 0.15f * f, 0.3f * (f % 4) - 0.45f);
                for (int c = 0; c < 3; c++)
                {
                    Vector3 seen = project.GetCameras()[c].Project(marker);
                    frames[f].MarkerPositions2D[c, 0] = new Vector2(seen.X, seen.Y);
                }
            }
            project.SetCalibrationFrames(frames);
            project.FramesCount = frames.Length;
            project.RegionOfInterest.Duration = System.TimeSpan.FromTicks((frames.Length - 1) * project.GetTimePerFrame().Ticks);
            Vector3 third = project.GetCameras()[2].Position;

            for (int run = 0; run < 30; run++)
                new CameraRigFitter(project, new[] { 0, 1, 2 }, 2, 0.01f);

            Assert.Equal(third, project.GetCameras()[2].Position);
        }

        [Fact]
        public void ScalingToASpanMovesCamerasAndMarkersTogether()
        {
            var project = Project();
            new ReprojectionAnalyzer(project).TriangulateFrames();
            foreach (var frame in project.GetCalibrationFrames())
                frame.IsInlier[0] = true;
            float span = ReprojectionAnalyzer.ComputeSpanAlongAxis(project);
            Vector3 camera = project.GetCameras()[2].Position;

            ReprojectionAnalyzer.ScaleToSpan(project, 2 * span);

            Assert.Equal(2 * span, ReprojectionAnalyzer.ComputeSpanAlongAxis(project), 3);
            Assert.True((project.GetCameras()[2].Position - 2 * camera).Length() < 1e-4f);
            Assert.True((project.GetCalibrationFrames()[1].MarkerPosition3D[0] - 2 * Path[1]).Length() < 1e-3f);
            // The views still agree with the scaled scene.
            Assert.True(ReprojectionAnalyzer.ReprojectionErrorOf(1, project, 0, 0) < 0.05);
        }

        [Fact]
        public void EarlyCameraIsReadBetweenItsFrames()
        {
            var project = Project();
            // Camera 1 runs half a frame ahead: its image k shows the marker at time k - 0.5, and
            // its sync delay says so. The marker moves along a line.
            var camera = project.GetCameras()[1];
            camera.SyncDelay = 0.5f;
            for (int f = 0; f < Path.Length; f++)
            {
                Vector3 seen = camera.Project(new Vector3(0.2f * (f - 0.5f), 1, 0));
                project.GetCalibrationFrames()[f].MarkerPositions2D[1, 0] = new Vector2(seen.X, seen.Y);
            }

            Vector2 synced = ReprojectionAnalyzer.GetSyncedPosition2D(1, project, 1, 0);

            Vector3 atFrame = camera.Project(new Vector3(0.2f, 1, 0));
            Assert.True((synced - new Vector2(atFrame.X, atFrame.Y)).Length() < 0.5f);
            Assert.True((project.GetCalibrationFrames()[1].MarkerPositions2D[1, 0] - new Vector2(atFrame.X, atFrame.Y)).Length() > 5);
        }

        [Fact]
        public void FrameWithAWrongViewIsNoInlier()
        {
            var project = Project();
            project.GetCalibrationFrames()[1].MarkerPositions2D[2, 0] += new Vector2(80, 0);
            var analyzer = new ReprojectionAnalyzer(project);
            analyzer.TriangulateFrames();

            analyzer.FlagInlierMarkers(0.01f);

            Assert.Equal(new[] { true, false, true }, System.Array.ConvertAll(project.GetCalibrationFrames(), f => f.IsInlier[0]));
            Assert.Equal(2, analyzer.CountInliers(false));
        }

        [Fact]
        public void FrameWithout2DDataCountsAsMisdetectedAndTheOthersAreChecked()
        {
            var project = Project();
            project.GetCalibrationFrames()[1].MarkerPositions2D = null;

            ReprojectionAnalyzer.ComputeBadMarkerPercent(project, 25, 1, 10);

            Assert.Equal(100f / 3, project.GetCameras()[0].Stats.BadMarkerPercentInitial, 3);
        }
    }
}
