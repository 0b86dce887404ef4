using System;
using System.Linq;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture.Persistence;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The trajectory filter run after tracking (CharacterPoseController.FilterTrajectory: the
    /// five-tap SplineInterpolator over each steady stretch, its ends mirror-padded).
    /// </summary>
    public class AnimPoseFilterTests
    {
        [Fact]
        public void TrajectoryFilterFlattensAOneFrameBumpAndKeepsAUniformMotion()
        {
            Character3D body = AnimCharacterModelTests.Body();
            int thigh = body.LThigh.GetDepth(), shin = body.LShin.GetDepth();
            var frames = Enumerable.Range(0, 20).Select(f =>
            {
                var rotations = Enumerable.Repeat(Quaternion.Identity, body.Bones.Count).ToArray();
                rotations[thigh] = Quaternion.RotationAxis(Vector3.UnitX, 0.02f * f);
                rotations[shin] = Quaternion.RotationAxis(Vector3.UnitX, f == 10 ? 0.3f : 0f);
                var pose = new Pose3D(new Vector3(0.01f * f, f == 10 ? 1.1f : 1f, 0), rotations);
                return new PoseStore { KeyPose2 = pose };
            }).ToList();
            var header = new ProjectHeader { Characters = new[] { new CharacterHeader() } };
            header.Characters[0].SetFrames(frames);
            var project = new MotionProject(header) { FramesCount = frames.Count, CurrentFrame = 10 };
            project.SetTimePerFrame(TimeSpan.FromSeconds(1 / 30.0));
            project.GetOptions().TrajectoryFilterPasses = 1;

            new CharacterPoseController(project, body, 0).FilterTrajectory();

            // The bump keeps its 6/16 share; the walk along X is kept, the ends included: the stretch
            // around frame 10 is filtered up to its first and last frame.
            Assert.Equal(1.0375f, frames[10].KeyPose1.Translation.Y, 4);
            Assert.Equal(0.1f, frames[10].KeyPose1.Translation.X, 4);
            Assert.Equal(0f, frames[0].KeyPose1.Translation.X, 4);
            Assert.Equal(0.19f, frames[19].KeyPose1.Translation.X, 4);
            // The shin's twitch keeps its 6/16 share too; the thigh's uniform turn stays, the ends
            // included.
            Assert.Equal(0.1125f, Angle(frames[10].KeyPose1.Rotations[shin]), 4);
            foreach (int f in new[] { 0, 10, 19 })
                Assert.Equal(0.02f * f, Angle(frames[f].KeyPose1.Rotations[thigh]), 3);
            // The source poses are left as tracked.
            Assert.Equal(1.1f, frames[10].KeyPose2.Translation.Y, 4);
        }

        [Fact]
        public void WeightedFilterKeepsAConstantPositionAtAnySamplingRate()
        {
            var points = Enumerable.Repeat(new System.Numerics.Vector3(1f, 2f, 3f), 6).ToArray();

            var smoothed = new CatmullRomSpline(24f).ComputeTangents(points);

            Assert.All(smoothed, p => Assert.Equal(new System.Numerics.Vector3(1f, 2f, 3f), p));
        }

        // The turn about X of a rotation about X, signed.
        private static float Angle(Quaternion q) => 2f * (float)Math.Atan2(q.X, q.W);
    }
}
