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
    /// The bake that ends each tracking pass (KeyframeBaker.InvokeWithDispatcher, as
    /// MotionCaptureProcessor.ProcessMotionChunks runs it over a character's CharacterPoseController):
    /// the asked range widens to its steady stretch, whose tracked poses are copied to KeyPose1 and
    /// smoothed; frames beyond a jump are left alone; a straight tracked limb takes the twist of
    /// its last bent frame (PoseConstraintApplier).
    /// </summary>
    public class PoseKeyframeBakeTests
    {
        // What the session hands the bake: the character's controller and the current frame.
        private sealed class Session : ITrackingSession
        {
            public IMotionSource[] ICharacterMocaps { get; set; }
            public TrackingOptions TrackingOptions { get; set; }
            public int CharacterCount => ICharacterMocaps.Length;
            public JointLimits.JointLimitsType JointLimitsTypeAsEnum => JointLimits.JointLimitsType.SWING_TWIST;
            public int GetCurrentFrameIndex() => 10;
            public PoseStore CurrentMocapFrame => ICharacterMocaps[0].GetFrames()[10];
            public int TrajectoryFilterPasses => 1;
            public bool HasDepth => false;
        }

        private static Session Bake(Character3D body, List<PoseStore> frames, TrackingFlags tracked)
        {
            var header = new ProjectHeader { Characters = new[] { new CharacterHeader() } };
            header.Characters[0].SetFrames(frames);
            var project = new MotionProject(header) { FramesCount = frames.Count };
            project.SetTimePerFrame(TimeSpan.FromSeconds(1 / 30.0));
            return new Session
            {
                ICharacterMocaps = new IMotionSource[] { new CharacterPoseController(project, body, 0) },
                TrackingOptions = new TrackingOptions { Calibration = tracked },
            };
        }

        [Fact]
        public void BakeWidensToTheSteadyStretchAndSmoothsItsTrackedPoses()
        {
            Character3D body = AnimCharacterModelTests.Body();
            int shin = body.LShin.GetDepth();
            // Frames 0..2 stand a metre away: the jump to frame 3 ends the stretch. Frame 10 has
            // a one-frame bump of the root and a twitch of the shin; frame 12 also has a refined
            // pose (KeyPose3), which the bake takes over the tracked one.
            var frames = Enumerable.Range(0, 20).Select(f =>
            {
                var rotations = Enumerable.Repeat(Quaternion.Identity, body.Bones.Count).ToArray();
                rotations[shin] = Quaternion.RotationAxis(Vector3.UnitX, f == 10 ? 0.3f : 0f);
                var pose = new Pose3D(new Vector3(f < 3 ? -1f : 0.01f * f, f == 10 ? 1.1f : 1f, 0), rotations);
                var store = new PoseStore { KeyPose2 = pose };
                if (f == 12)
                {
                    store.KeyPose3 = pose.Clone();
                    store.KeyPose3.Translation.Z = 0.16f;
                }
                return store;
            }).ToList();

            new KeyframeBaker(Bake(body, frames, default(TrackingFlags))).InvokeWithDispatcher(8, 14, 1, null);

            // The stretch is 3..19: every frame of it is baked, none before the jump.
            Assert.All(Enumerable.Range(0, 3), f => Assert.Null(frames[f].KeyPose1));
            Assert.All(Enumerable.Range(3, 17), f => Assert.NotNull(frames[f].KeyPose1));
            // The bump and the twitch keep their 6/16 share; the walk along X is kept to the
            // stretch's ends.
            Assert.Equal(1.0375f, frames[10].KeyPose1.Translation.Y, 4);
            Assert.Equal(0.1f, frames[10].KeyPose1.Translation.X, 4);
            Assert.Equal(0.03f, frames[3].KeyPose1.Translation.X, 4);
            Assert.Equal(0.19f, frames[19].KeyPose1.Translation.X, 4);
            Assert.Equal(0.1125f, 2f * (float)Math.Atan2(frames[10].KeyPose1.Rotations[shin].X, frames[10].KeyPose1.Rotations[shin].W), 4);
            // Frame 12's refined pose is the one smoothed (6/16 of its 0.16 step).
            Assert.Equal(0.06f, frames[12].KeyPose1.Translation.Z, 4);
            // The tracked poses stay as tracked; the character shows the current frame's bake.
            Assert.Equal(1.1f, frames[10].KeyPose2.Translation.Y, 4);
            Assert.Same(frames[10].KeyPose1, body.CurrentPose);
        }

        [Fact]
        public void EachCharacterWidensTheAskedRangeOnItsOwn()
        {
            // The first character is steady over all 20 frames, so its stretch reaches frame 0;
            // the second stands a metre away in frames 0..2, which its bake leaves alone.
            var bodies = new[] { AnimCharacterModelTests.Body(), AnimCharacterModelTests.Body() };
            var frames = bodies.Select((body, c) => Enumerable.Range(0, 20).Select(f => new PoseStore
            {
                KeyPose2 = new Pose3D(new Vector3(c == 1 && f < 3 ? -1f : 0.01f * f, 1f, 0),
                    Enumerable.Repeat(Quaternion.Identity, body.Bones.Count).ToArray())
            }).ToList()).ToArray();
            var header = new ProjectHeader { Characters = new[] { new CharacterHeader(), new CharacterHeader() } };
            header.Characters[0].SetFrames(frames[0]);
            header.Characters[1].SetFrames(frames[1]);
            var project = new MotionProject(header) { FramesCount = 20 };
            project.SetTimePerFrame(TimeSpan.FromSeconds(1 / 30.0));
            var session = new Session
            {
                ICharacterMocaps = bodies.Select((body, c) => (IMotionSource)new CharacterPoseController(project, body, c)).ToArray(),
                TrackingOptions = new TrackingOptions(),
            };

            new KeyframeBaker(session).InvokeWithDispatcher(8, 14, 1, null);

            Assert.All(frames[0], f => Assert.NotNull(f.KeyPose1));
            Assert.All(frames[1].Take(3), f => Assert.Null(f.KeyPose1));
            Assert.All(frames[1].Skip(3), f => Assert.NotNull(f.KeyPose1));
        }

        [Fact]
        public void StraightTrackedLegTakesTheThighTwistOfItsLastBentFrame()
        {
            Character3D body = AnimCharacterModelTests.Body();
            int thigh = body.LThigh.GetDepth(), shin = body.LShin.GetDepth();
            // The knee is bent in frames 0..4 and straight after, where the thigh's turn about its
            // own axis (a twist a straight leg doesn't show) jumps from 0.2 to 0.6: the bake keeps
            // the bent frames' 0.2 throughout.
            var frames = Enumerable.Range(0, 20).Select(f =>
            {
                var rotations = Enumerable.Repeat(Quaternion.Identity, body.Bones.Count).ToArray();
                rotations[shin] = Quaternion.RotationAxis(Vector3.UnitX, f < 5 ? 0.8f : 0f);
                rotations[thigh] = Quaternion.RotationAxis(Vector3.UnitY, f < 5 ? 0.2f : 0.6f);
                return new PoseStore { KeyPose2 = new Pose3D(new Vector3(0, 1, 0), rotations) };
            }).ToList();

            new KeyframeBaker(Bake(body, frames, new TrackingFlags { LeftLeg = true })).InvokeWithDispatcher(0, 19, 1, null);

            foreach (int f in new[] { 0, 4, 5, 19 })
                Assert.Equal(0.2f, 2f * (float)Math.Atan2(frames[f].KeyPose1.Rotations[thigh].Y, frames[f].KeyPose1.Rotations[thigh].W), 3);
        }
    }
}
