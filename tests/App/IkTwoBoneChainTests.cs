using System.Collections.Generic;
using System.Numerics;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The two-bone IK of the full-body solver (LimbChain over IkChainSolver): an arm of a 3 and
    /// a 4 long bone is posed so its wrist reaches a tracked point.
    /// </summary>
    public class IkTwoBoneChainTests
    {
        private sealed class Target : IPoseTarget
        {
            public readonly Dictionary<int, Quaternion> Rotations = new Dictionary<int, Quaternion>();
            public void ApplyPose(Bone bone) { }
            public void SetRotation(int index, Quaternion rotation) { Rotations[index] = rotation; }
            public void SetPosition(Vector3 position) { }
            public bool IsValid() => true;
        }

        private static Bone Joint(int index, BoneId id, Bone parent, Vector3 position)
        {
            var bone = new Bone(index, id, parent, null) { Position = position };
            bone.SetRotation(Quaternion.Identity);
            return bone;
        }

        [Fact]
        public void WristReachesTheTrackedPointWithTheBonesKeptWhole()
        {
            Bone chest = Joint(0, BoneId.Chest, null, new Vector3(0, -1, 0));
            Bone shoulder = Joint(1, BoneId.ShoulderRight, chest, Vector3.Zero);
            Bone elbow = Joint(2, BoneId.ElbowRight, shoulder, new Vector3(0, 3, 0));
            Bone wrist = Joint(3, BoneId.WristRight, elbow, new Vector3(4, 3, 0));
            var target = new Target();
            var arm = new LimbChain(target, shoulder, elbow, wrist, false, ChainMode.Rigid);

            arm.Reparent(new JointPose { Position = new Vector3(0, 5, 0) }, target);

            // 3-4-5: the elbow sits 1.8 along the shoulder-wrist line and 2.4 off it.
            Assert.True((wrist.Position - new Vector3(0, 5, 0)).Length() < 1e-4f, $"wrist {wrist.Position}");
            Assert.Equal(3f, (elbow.Position - shoulder.Position).Length(), 4);
            Assert.Equal(1.8f, elbow.Position.Y, 4);
            // The shoulder and elbow turns go to the pose; the wrist keeps its own (no orientation).
            Assert.Equal(new[] { 1, 2 }, new List<int>(target.Rotations.Keys).ToArray());
        }

        [Fact]
        public void BentLimbSolvedToItsOwnTipKeepsItsRotations()
        {
            Bone shoulder = Joint(1, BoneId.ShoulderRight, null, Vector3.Zero);
            Bone elbow = Joint(2, BoneId.ElbowRight, shoulder, new Vector3(0, 3, 0));
            Bone wrist = Joint(3, BoneId.WristRight, elbow, new Vector3(4, 3, 0));
            var solver = new TwoBoneIkSolver();
            var twin = new TwoBoneSolver();
            Assert.True(solver.Setup(shoulder, elbow, wrist, shoulder));
            Assert.True(twin.SetJoints(shoulder, elbow, wrist, shoulder));

            solver.Solve();
            twin.Update();

            for (int i = 0; i < 2; i++)
            {
                Assert.True(System.Math.Abs(Quaternion.Dot(solver.GetJoint(i).SolvedRotation, Quaternion.Identity)) > 0.9999f, $"joint {i}: {solver.GetJoint(i).SolvedRotation}");
                Assert.True(System.Math.Abs(Quaternion.Dot(twin.GetJoint(i).GetRotation(), Quaternion.Identity)) > 0.9999f, $"twin joint {i}: {twin.GetJoint(i).GetRotation()}");
            }
        }

        [Fact]
        public void WristWithoutARotationTransformIsTurnedByTheArmJoints()
        {
            Bone elbow = Joint(2, BoneId.ElbowLeft, null, Vector3.Zero);
            Bone wrist = Joint(3, BoneId.WristLeft, elbow, Vector3.UnitX);
            var target = new Target();
            // The hand lies flat along +X, so the wrist keeps the elbow's turn.
            var arms = new TwistSettings.ArmJoints { Origin = Vector3.Zero, Target = -Vector3.UnitX, EndA = new Vector3(1, 0, 1), EndB = new Vector3(1, 0, -1) };

            new TwistSettings(wrist, true).SolveRotation(arms, target);

            Assert.True(System.Math.Abs(Quaternion.Dot(target.Rotations[3], Quaternion.Identity)) > 0.9999f, $"wrist {target.Rotations[3]}");
        }
    }
}
