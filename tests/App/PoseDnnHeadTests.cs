using System;
using brideRo;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.DnnIK;
using SharpDX;
using Xunit;
using Joints = brideRo.PoseModel.BodyNvar34.JointIndicies;

namespace Tests.App
{
    /// <summary>
    /// The head pass of the AI tracking (InverseKinematics.ApplyHeadRGB, as the session's
    /// ApplyHeadPose calls it for ordinary video): the face keypoints of the body-pose network
    /// turn the neck and head of the character toward the nose (seen failing with the nose slot
    /// read from another keypoint).
    /// </summary>
    public class PoseDnnHeadTests
    {
        /// <summary>
        /// A network pose whose face looks along the given yaw (radians about +Y; 0 looks along +Z,
        /// the body's front; the left ear and eye are on +X).
        /// </summary>
        private static PoseData3 Face(float yaw)
        {
            var pose = new PoseData3(PoseModels.BodyNvar34);
            var center = new System.Numerics.Vector3(0f, 1.8f, 0f);
            var turn = System.Numerics.Quaternion.CreateFromAxisAngle(System.Numerics.Vector3.UnitY, yaw);
            void Set(int joint, float x, float y, float z)
            {
                pose.JointPositionsM[joint] = center + System.Numerics.Vector3.Transform(new System.Numerics.Vector3(x, y, z), turn);
                pose.JointConfidences[joint] = 1f;
            }
            Set(Joints.Nose, 0f, 0f, 0.1f);
            Set(Joints.LeftEye, 0.03f, 0.02f, 0.08f);
            Set(Joints.RightEye, -0.03f, 0.02f, 0.08f);
            Set(Joints.LeftEar, 0.07f, 0f, 0f);
            Set(Joints.RightEar, -0.07f, 0f, 0f);
            return pose;
        }

        private static float HeadYaw(float faceYaw)
        {
            Character3D c = AnimCharacterModelTests.Body();
            Pose3D pose = c.TPose.Clone();
            new InverseKinematics().ApplyHeadRGB(pose, 0, c, Face(faceYaw));
            Vector3 forward = Vector3.Transform(Vector3.UnitZ, c.Head.GetAbsoluteRotation(pose));
            return (float)Math.Atan2(forward.X, forward.Z);
        }

        [Fact]
        public void HeadTurnsTheWayTheFaceLooks()
        {
            float left = HeadYaw(MathUtil.DegreesToRadians(30f));
            float right = HeadYaw(MathUtil.DegreesToRadians(-30f));
            Assert.True(left > 0.1f, left.ToString());
            Assert.True(right < -0.1f, right.ToString());
            Assert.Equal(0f, HeadYaw(0f), 2);
        }

        [Fact]
        public void TurnedHeadKeepsItsSideAxisOnTheEars()
        {
            // The head, tilted toward the nose, is twisted about its own up axis (seen 9 degrees
            // off the ears when twisted about the neck's).
            Character3D c = AnimCharacterModelTests.Body();
            Pose3D pose = c.TPose.Clone();
            float yaw = MathUtil.DegreesToRadians(30f);
            new InverseKinematics().ApplyHeadRGB(pose, 0, c, Face(yaw));
            Vector3 side = Vector3.Transform(Vector3.UnitX, c.Head.GetAbsoluteRotation(pose));
            Vector3 ears = Vector3.Transform(Vector3.UnitX, Quaternion.RotationAxis(Vector3.UnitY, yaw));
            float degrees = MathUtil.RadiansToDegrees((float)Math.Acos(Math.Min(1f, Vector3.Dot(side, ears))));
            Assert.True(degrees < 4f, degrees.ToString());
        }
    }
}
