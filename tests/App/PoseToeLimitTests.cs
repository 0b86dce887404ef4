using System;
using evveTix.CharacterAnimation;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The toe limit that the feet pass and jitter removal run after solving a foot
    /// (PoseSolverBase.LimitLeftToe: a one-angle search of JointLimitCostFunction under
    /// SimplexOptimizer2).
    /// </summary>
    public class PoseToeLimitTests
    {
        [Theory]
        [InlineData(-90f)]
        [InlineData(60f)]
        public void ToeBentPastItsLimitIsBroughtBackWithinIt(float degrees)
        {
            Character3D body = AnimCharacterModelTests.Body();
            int toe = body.LToe.GetDepth();
            var pose = body.TPose.Clone();
            pose.Rotations[toe] = Quaternion.RotationAxis(Vector3.UnitX, MathUtil.DegreesToRadians(degrees));
            var limits = JointLimits.JointLimitsType.SWING_TWIST;
            Assert.True(body.LToe.Joint.ComputeAxisCost(pose.Rotations[toe], limits) > 0);

            PoseSolverBase.LimitLeftToe(body, limits, pose);

            // Back inside the limit, still turned about X only, and less than it was bent.
            Assert.Equal(0, body.LToe.Joint.ComputeAxisCost(pose.Rotations[toe], limits), 6);
            Assert.Equal(0f, pose.Rotations[toe].Y, 6);
            Assert.Equal(0f, pose.Rotations[toe].Z, 6);
            Assert.True(Math.Abs(pose.Rotations[toe].X) < Math.Abs(Quaternion.RotationAxis(Vector3.UnitX, MathUtil.DegreesToRadians(degrees)).X));
        }
    }
}
