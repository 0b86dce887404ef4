using evveTix.CharacterAnimation;
using SharpDX;
using Xunit;
using LimitsType = App.Views.JointLimits.JointLimitsType;

namespace Tests.App
{
    /// <summary>
    /// SwingTwistSolver: takes the twist out of the shoulder of a straight arm.
    /// </summary>
    public class IkSwingTwistTests
    {
        [Fact]
        public void StraightArmLosesItsShoulderTwistAndKeepsItsHand()
        {
            Character3D c = AnimCharacterModelTests.Body();
            Pose3D pose = c.TPose.Clone();
            Bone3D shoulder = c.LShoulder;
            pose.Rotations[shoulder.GetDepth()] = Quaternion.RotationAxis(Vector3.Normalize(c.LForearm.Offset), 0.5f);
            Vector3 hand = c.LForearm.Children[0].GetAbsoluteTransform(pose).TranslationVector;
            float before = shoulder.Joint.GetTwistAngle(pose.Rotations[shoulder.GetDepth()], LimitsType.SWING_TWIST);

            SwingTwistSolver.CreateForward(c.LClavicle, c.LShoulder, c.LForearm).ApplySwingTwist(pose, false);

            float after = shoulder.Joint.GetTwistAngle(pose.Rotations[shoulder.GetDepth()], LimitsType.SWING_TWIST);
            Assert.True(System.Math.Abs(before) > 0.4f, $"before {before}");
            Assert.True(System.Math.Abs(after) < 1e-3f, $"after {after}");
            Assert.True((c.LForearm.Children[0].GetAbsoluteTransform(pose).TranslationVector - hand).Length() < 1e-4f);
        }

        [Fact]
        public void UpperArmTwistIsTakenOutAboutItsOwnAxis()
        {
            Character3D c = AnimCharacterModelTests.Body();
            // The forward solver takes the forearm as its upper arm. Its joint frame here points
            // down, unlike the shoulder's, which points along X.
            Bone3D upperArm = c.LForearm;
            upperArm.Joint.SetDir(-Vector3.UnitY);
            Pose3D pose = c.TPose.Clone();
            // 0.3 rad stays under the 20-degree bend, so only the twist is taken out.
            pose.Rotations[upperArm.GetDepth()] = Quaternion.RotationAxis(Vector3.UnitY, 0.3f);

            SwingTwistSolver.CreateForward(c.LClavicle, c.LShoulder, c.LForearm).ApplySwingTwist(pose, false);

            float after = upperArm.Joint.GetTwistAngle(pose.Rotations[upperArm.GetDepth()], LimitsType.SWING_TWIST);
            Assert.True(System.Math.Abs(after) < 1e-3f, $"after {after}");
        }
    }
}
