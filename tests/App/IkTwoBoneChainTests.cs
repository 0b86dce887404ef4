using System;
using System.Numerics;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The bone-chain two-bone IK (TwoBoneIkSolver on ChainBase) on a known 3-4 chain.
    /// </summary>
    public class IkTwoBoneChainTests
    {
        private static Bone Joint(int index, BoneId id, Bone parent, Vector3 position)
        {
            var bone = new Bone(index, id, parent, null) { Position = position };
            bone.SetRotation(Quaternion.Identity);
            return bone;
        }

        // Upper bone 3 long up the Y axis, lower bone 4 long along X: a right-angle bend.
        private static TwoBoneIkSolver Chain(Vector3 tip)
        {
            Bone root = Joint(0, BoneId.ShoulderRight, null, Vector3.Zero);
            Bone mid = Joint(1, BoneId.ElbowRight, root, new Vector3(0, 3, 0));
            Bone end = Joint(2, BoneId.WristRight, mid, tip);
            var solver = new TwoBoneIkSolver();
            Assert.Equal(tip != mid.Position, solver.Setup(root, mid, end, root));
            return solver;
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length() < 1e-4f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void TipReachesTheGoalAndTheElbowKeepsItsSide()
        {
            TwoBoneIkSolver solver = Chain(new Vector3(4, 3, 0));
            solver.GoalPosition = new Vector3(0, 5, 0);
            solver.Solve();

            // 3-4-5 triangle: the elbow sits 1.8 along the root-goal line and 2.4 off it, on the
            // side that keeps the bend's plane normal.
            Near(Vector3.Zero, solver.GetJoint(0).SolvedPosition);
            Near(new Vector3(-2.4f, 1.8f, 0), solver.GetJoint(1).SolvedPosition);
            Near(new Vector3(0, 5, 0), solver.GetJoint(2).SolvedPosition);
        }

        [Fact]
        public void GoalOutOfReachStretchesTheChainTowardIt()
        {
            TwoBoneIkSolver solver = Chain(new Vector3(4, 3, 0));
            solver.GoalPosition = new Vector3(0, 10, 0);
            solver.Solve();

            Near(new Vector3(0, 3, 0), solver.GetJoint(1).SolvedPosition);
            Near(new Vector3(0, 7, 0), solver.GetJoint(2).SolvedPosition);
        }

        [Fact]
        public void ChainWithAZeroLengthBoneIsNotReady()
        {
            TwoBoneIkSolver solver = Chain(new Vector3(0, 3, 0));
            Assert.False(solver.IsReady());
        }

        [Fact]
        public void BonesThatAreNotAParentLineAreRefused()
        {
            Bone root = Joint(0, BoneId.ShoulderRight, null, Vector3.Zero);
            Bone mid = Joint(1, BoneId.ElbowRight, root, new Vector3(0, 3, 0));
            Bone stray = Joint(2, BoneId.WristRight, root, new Vector3(4, 3, 0));
            Assert.Throws<ArgumentException>(() => new TwoBoneIkSolver().Setup(root, mid, stray, root));
        }
    }
}
