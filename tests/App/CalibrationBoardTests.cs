using System.Collections.Generic;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Persistence;
using evveTix.Optics;
using SharpDX;
using Xunit;
using Vector3d = zalleLixMath.Vector3d;

namespace Tests.App
{
    /// <summary>
    /// Calibration (extrinsics): two depth cameras see a board, each in its own space;
    /// the second camera's pose is off. The board solver (CalibrationOptimizer under the
    /// differential evolution CalibrationSolver2 runs) moves it back so that both views of each
    /// board coincide, and the board summary's mean distance drops to zero.
    /// </summary>
    public class CalibrationBoardTests
    {
        private static readonly Vector3[] Boards = { new Vector3(0, 1, 3), new Vector3(1, 0.5f, 4), new Vector3(-1, 1.5f, 3.5f), new Vector3(0.5f, 1, 2.5f), new Vector3(-0.5f, 0.8f, 4.5f) };

        private static BlobFinder.BlobEllipse Seen(Camera camera, Vector3 centre, Vector3 normal)
        {
            Quaternion back = Quaternion.Invert(camera.Rotation);
            Vector3 origin = Vector3.Transform(centre - camera.Position, back);
            Vector3 axis = Vector3.Transform(normal, back);
            return new BlobFinder.BlobEllipse { Origin = new Vector3d(origin.X, origin.Y, origin.Z), Normal = new Vector3d(axis.X, axis.Y, axis.Z), HalfSizeU = 0.2, HalfSizeV = 0.15 };
        }

        [Fact]
        public void SecondCameraIsMovedBackOntoTheBoards()
        {
            var cameras = new List<Camera> { new Camera(), new Camera() };
            cameras[1].Position = new Vector3(3, 0.5f, 1);
            cameras[1].Rotation = Quaternion.RotationAxis(Vector3.UnitY, 1.2f);
            var project = new MotionProject(new ProjectHeader { SubKind = ProjectSubKind.Calibration });
            project.SetCameras(cameras);
            project.SetMarkersPerFrame(1);
            project.FramesCount = Boards.Length;
            var frames = new CalibrationFrame[Boards.Length];
            for (int f = 0; f < frames.Length; f++)
            {
                Vector3 normal = Vector3.Normalize(new Vector3(0.2f * f - 0.4f, 0.3f, -1));
                frames[f] = new CalibrationFrame(2)
                {
                    DetectedBlobs = new[] { new[] { Seen(cameras[0], Boards[f], normal) }, new[] { Seen(cameras[1], Boards[f], normal) } },
                    DetectedBlobFlags = new[] { new bool[1], new bool[1] },
                };
            }
            project.SetCalibrationFrames(frames);
            Vector3 truePosition = cameras[1].Position;
            Quaternion trueRotation = cameras[1].Rotation;
            cameras[1].Position += new Vector3(0.4f, 0, -0.3f);
            cameras[1].Rotation = Quaternion.RotationAxis(Vector3.UnitY, 0.15f) * cameras[1].Rotation;
            Assert.True(CalibrationSummary.Compute(project).MeanDistance > 0.3);

            var optimizer = new CalibrationOptimizer(project, false);
            var solver = new EvaluationContext(optimizer, new DifferentialMutator()) { InitRange = 1, PopulationSize = optimizer.GetOutputCount(), MutationScale = 0.8, CrossoverRate = 0.9 };
            for (int i = 0; i < 300; i++)
                solver.ContinueRunning();
            optimizer.ApplyCurrentParameters();

            Assert.True((cameras[1].Position - truePosition).Length() < 1e-3f);
            Assert.True(System.Math.Abs(Quaternion.Dot(cameras[1].Rotation, trueRotation)) > 0.99999f);
            Assert.True(CalibrationSummary.Compute(project).MeanDistance < 1e-3);
        }
    }
}
