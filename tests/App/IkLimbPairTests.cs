using evveTix.CharacterAnimation;
using SharpDX;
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
    }
}
