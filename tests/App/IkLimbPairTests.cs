using System;
using System.Reflection;
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// ShinTracker and ArmSolver: pose a thigh and shin, an upper arm and forearm, from the
    /// directions they read off a bent limb.
    /// </summary>
    public class IkLimbPairTests
    {
        private static Vector3 At(Bone3D bone, Pose3D pose) => bone.GetAbsoluteTransform(pose).TranslationVector;

        [Fact]
        public void LegIsRebuiltFromTheDirectionsReadOffABentPose()
        {
            Character3D c = AnimCharacterModelTests.Body();
            var leg = new ShinTracker(c.LShin, 1f);
            Pose3D bent = c.TPose.Clone();
            bent.Rotations[leg.ParentBone.GetDepth()] = Quaternion.RotationYawPitchRoll(0.4f, 0.6f, 0.2f);
            bent.Rotations[leg.ChildBone.GetDepth()] = Quaternion.RotationAxis(Vector3.UnitX, -1.1f);

            leg.UpdateAngle(bent);
            Pose3D rebuilt = c.TPose.Clone();
            int position = 0;
            leg.ApplyValues(new double[4], ref position, rebuilt);

            Assert.Equal(4, position);
            Bone3D foot = leg.ChildBone.Children[0];
            Assert.True((At(leg.ChildBone, rebuilt) - At(leg.ChildBone, bent)).Length() < 1e-4f);
            Assert.True((At(foot, rebuilt) - At(foot, bent)).Length() < 1e-4f);
        }

        [Fact]
        public void ArmIsRebuiltFromTheDirectionsReadOffABentPose()
        {
            Character3D c = AnimCharacterModelTests.Body();
            var arm = new ArmSolver(c.LForearm, 1f);
            Pose3D bent = c.TPose.Clone();
            bent.Rotations[c.LShoulder.GetDepth()] = Quaternion.RotationYawPitchRoll(0.3f, 0.5f, -0.4f);
            bent.Rotations[c.LForearm.GetDepth()] = Quaternion.RotationAxis(Vector3.UnitY, -1.2f);

            arm.SolveClavicle(bent);
            Pose3D rebuilt = c.TPose.Clone();
            int position = 0;
            arm.ReadHandTarget(new double[4], ref position, rebuilt);

            Assert.Equal(4, position);
            Assert.True((At(c.LForearm, rebuilt) - At(c.LForearm, bent)).Length() < 1e-4f);
            Assert.True((At(c.LHand, rebuilt) - At(c.LHand, bent)).Length() < 1e-4f);
        }

        [Fact]
        public void NewAxisFramesSwingAsAfterApplyingTheTPose()
        {
            Character3D c = AnimCharacterModelTests.Body();
            foreach (var frame in new[] { new BoneAxisFrame(c.LShoulder, 10f), new BoneAxisFrame(c.LClavicle, Vector3.UnitY, Vector3.UnitZ, 10f) })
            {
                Quaternion fresh = frame.ComputeRotation(1f, 1f);
                frame.ApplyPose(c.TPose);
                Quaternion applied = frame.ComputeRotation(1f, 1f);
                Assert.True(Math.Abs(Quaternion.Dot(fresh, applied)) > 0.99999f, $"{fresh} vs {applied}");
            }
        }

        // Both arms lowered alike, the left one turned down about -Z and the right about +Z.
        private static Pose3D ArmsDown(Character3D c)
        {
            Pose3D pose = c.TPose.Clone();
            pose.Rotations[c.LShoulder.GetDepth()] = Quaternion.RotationAxis(Vector3.UnitZ, -0.6f);
            pose.Rotations[c.RShoulder.GetDepth()] = Quaternion.RotationAxis(Vector3.UnitZ, 0.6f);
            return pose;
        }

        private static SessionSnapshot Snapshot(Character3D c, Pose3D pose)
        {
            var session = (SessionSnapshot)Activator.CreateInstance(typeof(SessionSnapshot), true);
            typeof(SessionSnapshot).GetMethod("SetCharacter3Ds", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(session, new object[] { new[] { c } });
            session.SetCharacterFrames(new[] { new PoseStore { KeyPose1 = pose } });
            return session;
        }

        [Fact]
        public void ClavicleBindingBendsTheRightClavicleByItsOwnArm()
        {
            Character3D c = AnimCharacterModelTests.Body();
            Pose3D pose = ArmsDown(c);
            var content = new ContentManager(new System.ComponentModel.Design.ServiceContainer());
            content.Resolvers.Add(new RenderMeshTests.EmptyAsset());

            new ClavicleAngleBinder(Snapshot(c, pose), content, null, 1, false).PrepareBatch(0);

            float expected = c.GetPreferedClavicleAngleInDegrees(c.RClavicle, pose) / 38f;
            Assert.True(Math.Abs(expected) > 0.1f);
            Assert.Equal(expected, content.Load<Effect>(nameof(ClavicleAngleBinder)).Parameters["RClavicleBend"].GetValue<float>(), 5);
        }

        [Fact]
        public void ClaviclesAtTheirPreferredAnglesCostNothing()
        {
            Character3D c = AnimCharacterModelTests.Body();
            Pose3D pose = ArmsDown(c);
            var controller = new ClavicleController(Snapshot(c, pose));
            controller.PrepareBatch(1);
            Pose3D preferred = pose.Clone();
            foreach (Bone3D clavicle in new[] { c.LClavicle, c.RClavicle })
                preferred.Rotations[clavicle.GetDepth()] = new EulerAngles123 { RZDegrees = c.GetPreferedClavicleAngleInDegrees(clavicle, pose) }.ToQuaternion();

            var costs = new double[1];
            controller.Evaluate(new[] { new PoseStore { KeyPose1 = preferred } }, costs);

            Assert.True(costs[0] < 1e-5, $"cost {costs[0]}");
        }
    }
}
