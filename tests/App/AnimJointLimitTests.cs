using evveTix.CharacterAnimation;
using SharpDX;
using Xunit;
using LimitsType = App.Views.JointLimits.JointLimitsType;

namespace Tests.App
{
    /// <summary>
    /// The swing-twist joint limits every bone starts with.
    /// </summary>
    public class AnimJointLimitTests
    {
        private static SwingTwistJointLimits Limits()
        {
            var limits = new SwingTwistJointLimits();
            limits.SetDir(Vector3.UnitX);
            // Twist (about X) between -20 and 30 degrees, swings between -45 and 45.
            limits.TwistLimits(45f, 45f, 30f, -45f, -45f, -20f, 1f);
            return limits;
        }

        [Fact]
        public void TwistPastTheLimitIsClampedAndCosts()
        {
            var limits = Limits();
            var twisted = Quaternion.RotationAxis(Vector3.UnitX, MathUtil.DegreesToRadians(70));

            Assert.True(limits.ComputeAxisCost(twisted, LimitsType.SWING_TWIST) > 1);
            var clamped = limits.ConstrainRotation(twisted, LimitsType.SWING_TWIST);
            float twist = limits.GetSwingAndTwist(clamped, LimitsType.SWING_TWIST).Twist;
            Assert.InRange(MathUtil.RadiansToDegrees(twist), 29f, 30f);
        }

        [Fact]
        public void RotationInsideTheLimitsStaysAndCostsNothing()
        {
            var limits = Limits();
            var q = Quaternion.RotationAxis(Vector3.UnitX, MathUtil.DegreesToRadians(5));

            Assert.Equal(0, limits.ComputeAxisCost(q, LimitsType.SWING_TWIST));
            Assert.Equal(q, limits.ConstrainRotation(q, LimitsType.SWING_TWIST));
        }

        [Fact]
        public void FixedJointKeepsTheRestRotation()
        {
            var source = Limits();
            var rest = Quaternion.RotationAxis(Vector3.UnitY, 0.3f);
            source.SetOrientation(rest);

            var fixedJoint = new JointLimits(source);
            Assert.Equal(rest, fixedJoint.ConstrainRotation(Quaternion.RotationAxis(Vector3.UnitZ, 1f), LimitsType.SWING_TWIST));
        }

        [Fact]
        public void BoneAlongMinusZIsMappedOntoX()
        {
            var limits = new SwingTwistJointLimits();
            var dir = Vector3.Normalize(new Vector3(0, -0.01f, -1));
            limits.SetDir(dir);

            Assert.True(Vector3.Transform(dir, limits.GetCNCGG()).X > 0.99f);
        }

        [Fact]
        public void RestOrientationSetBeforeTheDirectionReadsAsZeroTwist()
        {
            var limits = new SwingTwistJointLimits();
            var rest = Quaternion.RotationAxis(Vector3.UnitX, 0.4f);
            limits.SetOrientation(rest);
            limits.SetDir(Vector3.UnitX);

            Assert.InRange(limits.GetTwistAngle(rest, LimitsType.SWING_TWIST), -1e-4f, 1e-4f);
        }
    }
}
