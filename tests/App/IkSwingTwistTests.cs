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
    }
}
