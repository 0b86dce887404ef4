using System.Collections.Generic;
using System.Linq;
using evveTix.CharacterAnimation;
using SharpDX;
using Xunit;
using LimitsType = App.Views.JointLimits.JointLimitsType;

namespace Tests.App
{
    /// <summary>
    /// The default body: named bones get their joint limits and limb solvers.
    /// </summary>
    public class AnimCharacterModelTests
    {
        internal static Character3D Body(params string[] handLeaves)
        {
            var c = new Character3D();
            var bones = new Dictionary<string, Bone3D>();
            void Add(string name, string parent, Vector3 offset)
            {
                var b = new Bone3D(c, name);
                c.AddBone(b);
                b.DefaultOffset = offset;
                if (parent != null)
                    bones[parent].AddChild(b);
                bones[name] = b;
            }
            Add(BoneNames.LookupKey01, null, Vector3.Zero);
            Add(BoneNames.LookupKey02, BoneNames.LookupKey01, new Vector3(0, 0.1f, 0));
            Add(BoneNames.LookupKey03, BoneNames.LookupKey02, new Vector3(0, 0.15f, 0));
            Add(BoneNames.LookupKey04, BoneNames.LookupKey03, new Vector3(0, 0.15f, 0));
            Add(BoneNames.LookupKey05, BoneNames.LookupKey04, new Vector3(0, 0.2f, 0));
            Add(BoneNames.LookupKey06, BoneNames.LookupKey05, new Vector3(0, 0.1f, 0));
            Add("HeadEnd", BoneNames.LookupKey06, new Vector3(0, 0.2f, 0));
            foreach (var (clavicle, upper, fore, hand, side) in new[] { (7, 8, 9, 10, 1f), (11, 12, 13, 14, -1f) })
            {
                Add(Key(clavicle), BoneNames.LookupKey04, new Vector3(side * 0.05f, 0.15f, 0));
                Add(Key(upper), Key(clavicle), new Vector3(side * 0.15f, 0, 0));
                Add(Key(fore), Key(upper), new Vector3(side * 0.3f, 0, 0));
                Add(Key(hand), Key(fore), new Vector3(side * 0.25f, 0, 0));
                Add(Key(hand) + "Thumb", Key(hand), new Vector3(side * 0.05f, 0, 0.03f));
                Add(Key(hand) + "End", Key(hand), new Vector3(side * 0.1f, 0, 0));
            }
            foreach (var (thigh, calf, foot, toe, side) in new[] { (15, 16, 17, 18, 1f), (19, 20, 21, 22, -1f) })
            {
                Add(Key(thigh), BoneNames.LookupKey01, new Vector3(side * 0.1f, 0, 0));
                Add(Key(calf), Key(thigh), new Vector3(0, -0.45f, 0));
                Add(Key(foot), Key(calf), new Vector3(0, -0.45f, 0));
                Add(Key(toe), Key(foot), new Vector3(0, -0.05f, 0.12f));
                Add(Key(toe) + "End", Key(toe), new Vector3(0, 0, 0.05f));
            }
            foreach (var name in handLeaves)
                Add(name, Key(10), new Vector3(0.02f, 0, 0));
            c.Root = bones[BoneNames.LookupKey01];
            c.TPose = new Pose3D(new Vector3(0, 1, 0), Enumerable.Repeat(Quaternion.Identity, c.Bones.Count).ToArray());
            c.CurrentPose = c.TPose.Clone();
            c.InitDefaultCharacter();
            return c;
        }

        private static string Key(int i) => (string)typeof(BoneNames).GetField("LookupKey" + i.ToString("00")).GetValue(null);

        [Fact]
        public void DefaultBodyLimitsTheKneeAndBuildsTheLimbSolvers()
        {
            var c = Body();

            Assert.NotNull(c.LeftLeg);
            Assert.Same(c[BoneNames.LookupKey16], c.LeftLeg.GetHingeBone());
            var knee = c[BoneNames.LookupKey16].Joint;
            Assert.True(knee.IsLimited(LimitsType.SWING_TWIST));
            // A shin twisted far past its 75-degree twist limit costs and is brought back.
            var twisted = Quaternion.RotationAxis(knee.GetDir(), MathUtil.DegreesToRadians(170));
            Assert.True(knee.ComputeAxisCost(twisted, LimitsType.SWING_TWIST) > 0);
            Assert.NotEqual(twisted, knee.ConstrainRotation(twisted, LimitsType.SWING_TWIST));
        }

        [Fact]
        public void DefaultShinCapsulesTakeTheAnkleHeightAsRadius()
        {
            var c = Body();

            foreach (var shin in new[] { c.LShin, c.RShin })
                Assert.Equal(shin.Children[0].GetAbsoluteTransform().TranslationVector.Y, shin.CollisionObjects[0].Radius, 4);
        }

        [Fact]
        public void ScalingABoneScalesItsDefaultCapsule()
        {
            var bone = new Bone3D(null, "Upper");
            var child = new Bone3D(null, "Lower");
            bone.AddChild(child);
            child.DefaultOffset = new Vector3(0, 0.5f, 0);
            bone.CreateDefaultCollisionObject();

            bone.Scale = 2f;

            Assert.Equal(0.1f, bone.CollisionObjects[0].Radius, 4);
        }
    }
}
