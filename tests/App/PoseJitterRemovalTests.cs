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
    /// Issue #10, pose filtering: a character standing still whose root shakes by a few millimetres
    /// has the shake averaged out (JitterRemover over the character's CharacterPoseController).
    /// </summary>
    public class PoseJitterRemovalTests
    {
        [Fact]
        public void ShakingRootIsAveragedToItsSteadyPosition()
        {
            Character3D body = AnimCharacterModelTests.Body();
            var random = new Random(3);
            var frames = Enumerable.Range(0, 40).Select(f => new PoseStore
            {
                KeyPose2 = new Pose3D(new Vector3(0, 1, 0) + 0.004f * new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, 0),
                    Enumerable.Repeat(Quaternion.Identity, body.Bones.Count).ToArray()),
            }).ToList();
            var header = new ProjectHeader { Characters = new[] { new CharacterHeader() } };
            header.Characters[0].SetFrames(frames);
            var project = new MotionProject(header);
            project.FramesCount = frames.Count;
            project.SetTimePerFrame(TimeSpan.FromSeconds(1 / 30.0));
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
        }
    }
}
