using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture.Persistence;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Pose filtering: a character standing still whose root shakes by a few millimetres
    /// and whose chest shakes by a fraction of a degree has both shakes averaged out (JitterRemover
    /// over the character's CharacterPoseController).
    /// </summary>
    public class PoseJitterRemovalTests
    {
        private static MotionProject Project(Character3D body, List<PoseStore> frames)
        {
            var header = new ProjectHeader { Characters = new[] { new CharacterHeader() } };
            header.Characters[0].SetFrames(frames);
            var project = new MotionProject(header);
            project.FramesCount = frames.Count;
            project.SetTimePerFrame(TimeSpan.FromSeconds(1 / 30.0));
            return project;
        }

        [Fact]
        public void ShakingRootAndChestAreAveragedToTheirSteadyPose()
        {
            Character3D body = AnimCharacterModelTests.Body();
            int chest = body.Chest.GetDepth();
            var random = new Random(3);
            var frames = Enumerable.Range(0, 40).Select(f => new PoseStore
            {
                KeyPose2 = new Pose3D(new Vector3(0, 1, 0) + 0.004f * new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, 0),
                    Enumerable.Range(0, body.Bones.Count).Select(b => b == chest ? Quaternion.RotationAxis(Vector3.UnitZ, 0.02f * ((float)random.NextDouble() - 0.5f)) : Quaternion.Identity).ToArray()),
            }).ToList();
            var project = Project(body, frames);
            var options = project.GetOptions().JitterRemovalOptions;
            options.Torso = 1;
            options.Head = options.LeftArm = options.RightArm = options.LeftLeg = options.RightLeg = 0;

            JitterRemover.SmoothJointsInRange(new CharacterPoseController(project, body, 0), JointLimits.JointLimitsType.SWING_TWIST, true, out int begin, out int end);

            Assert.Equal(0, begin);
            Assert.Equal(39, end);
            int root = body.Root.GetDepth();
            Vector3 raw = frames[20].KeyPose2.Translation;
            Vector3 smoothed = frames[20].JointPositions[root];
            Assert.True((smoothed - new Vector3(0, 1, 0)).Length() < (raw - new Vector3(0, 1, 0)).Length() / 2);
            // The chest turns about Z only, so the quaternions' Z parts measure the turn.
            float rawTurn = Enumerable.Range(10, 20).Max(f => Math.Abs(frames[f].KeyPose2.Rotations[chest].Z));
            float smoothedTurn = Enumerable.Range(10, 20).Max(f => Math.Abs(frames[f].JointRotations[chest].Value.Z));
            Assert.True(smoothedTurn < rawTurn / 2);
        }

        [Fact]
        public void RangeWidensByThreeFramesUpToAMissingPose()
        {
            Character3D body = AnimCharacterModelTests.Body();
            var frames = Enumerable.Range(0, 20).Select(f => new PoseStore
            {
                KeyPose2 = f == 3 ? null : new Pose3D(Vector3.Zero, Enumerable.Repeat(Quaternion.Identity, body.Bones.Count).ToArray()),
            }).ToList();
            var project = Project(body, frames);
            project.RegionOfInterest.BeginTime = TimeSpan.FromTicks(5 * project.GetTimePerFrame().Ticks);
            project.RegionOfInterest.Duration = TimeSpan.FromTicks(5 * project.GetTimePerFrame().Ticks);

            JitterRemover.FindExtendedRange(new CharacterPoseController(project, body, 0), out int begin, out int end);

            Assert.Equal(4, begin);
            Assert.Equal(13, end);
        }

        // The gap filler before smoothing (PoseGapFiller.SmoothPoses): a track whose first value is
        // missing takes the first valid value there and stays one piece.
        [Fact]
        public void MissingFirstValueIsFilledFromTheNextOne()
        {
            var values = Enumerable.Range(0, 10).Select(f => f == 0 ? new System.Numerics.Vector3(float.NaN) : new System.Numerics.Vector3(f, 0, 0)).ToArray();

            var segment = Assert.Single(PoseGapFiller.SmoothPoses(values, 30, new bool[values.Length]));

            Assert.Equal(new System.Numerics.Vector3(1, 0, 0), values[0]);
            Assert.Equal(0, segment.BeginFrame2);
            Assert.Equal(9, segment.EndFrame2);
        }
    }
}
