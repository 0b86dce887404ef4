using System;
using System.Numerics;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The two-bone (neck and head) IK that turns the head toward a tracked target.
    /// </summary>
    public class AnimIkSolverTests
    {
        private static readonly Vector3 Center = new Vector3(0.2f, 3f, 0.1f);

        // The target's front points to -Z, which gives a facing along +X for a target above.
        private static TwoBoneIkSolver2.IkTargetGroup Target(float frontZ) => new TwoBoneIkSolver2.IkTargetGroup
        {
            Primary = new TwoBoneIkSolver2.IkSample
            {
                Center = Center,
                FrontLeft = Center + new Vector3(-0.1f, 0, frontZ),
                FrontRight = Center + new Vector3(0.1f, 0, frontZ),
            }
        };

        [Fact]
        public void HeadEndsPointingAtTheTarget()
        {
            var offset = new Vector3(0, 1, 0);
            TwoBoneIkSolver2.ComputeRotationsCore(Vector3.Zero, Quaternion.Identity, Target(-1f), offset, 1f, (joint, q) => q,
                out Quaternion baseRotation, out Quaternion headRotation);

            Assert.NotEqual(Quaternion.Identity, baseRotation);
            Vector3 headPosition = Vector3.Transform(offset, baseRotation);
            Vector3 aim = Vector3.Transform(new Vector3(0f, 0.3f, 0.7f), baseRotation * headRotation);
            Vector3 expected = Vector3.Normalize(Center - headPosition);
            Assert.Equal(1f, Vector3.Dot(Vector3.Normalize(aim), expected), 4);
        }

        [Fact]
        public void JointLimitsApplyToBothBones()
        {
            var limited = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, 0.1f);
            TwoBoneIkSolver2.ComputeRotationsCore(Vector3.Zero, Quaternion.Identity, Target(-1f), new Vector3(0, 1, 0), 1f, (joint, q) => limited,
                out Quaternion baseRotation, out Quaternion headRotation);

            Assert.Equal(limited, baseRotation);
            Assert.Equal(limited, headRotation);
        }

        [Fact]
        public void TargetFacingAwayOrMissingLeavesTheBonesAlone()
        {
            TwoBoneIkSolver2.ComputeRotationsCore(Vector3.Zero, Quaternion.Identity, Target(1f), new Vector3(0, 1, 0), 1f, (joint, q) => q,
                out Quaternion baseRotation, out Quaternion headRotation);
            Assert.Equal(Quaternion.Identity, baseRotation);
            Assert.Equal(Quaternion.Identity, headRotation);

            TwoBoneIkSolver2.ComputeRotationsCore(Vector3.Zero, Quaternion.Identity, new TwoBoneIkSolver2.IkTargetGroup(), new Vector3(0, 1, 0), 1f, (joint, q) => q,
                out baseRotation, out headRotation);
            Assert.Equal(Quaternion.Identity, baseRotation);
            Assert.Equal(Quaternion.Identity, headRotation);
        }
    }
}
