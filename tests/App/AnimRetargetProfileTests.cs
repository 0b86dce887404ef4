using System.Linq;
using System.Reflection;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.MotionTransfer;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// A retarget profile is imported into a retargeter, edited and cleared; poses are retargeted.
    /// </summary>
    public class AnimRetargetProfileTests
    {
        // A target skeleton with the same bones, names and offsets as the source body.
        private static Skeleton TargetOf(Character3D body)
        {
            var skeleton = new Skeleton();
            foreach (var bone in body.Bones)
            {
                var joint = new SkeletonJoint(skeleton, bone.Name) { LocalTranslation = bone.Offset };
                skeleton.AddBone(joint);
                if (bone.Parent == null)
                    skeleton.RootBone = joint;
                else
                    skeleton.Bones[bone.Parent.GetDepth()].AddChild(joint);
            }
            skeleton.RefPose = new Pose3D(new Vector3(0, 1, 0), Enumerable.Repeat(Quaternion.Identity, body.Bones.Count).ToArray());
            skeleton.CurrentPose = skeleton.RefPose.Clone();
            return skeleton;
        }

        // A retargeter mapping each bone of the body to the same bone of its copy.
        private static MotionRetargeter Retargeter(float twistWeight, out Character3D body, out Skeleton target)
        {
            // The retargeter swings the finger chains by name, so the body carries those bones.
            var fingerIds = (int[])typeof(MotionRetargeter).GetField("ExtraChainBoneNameIds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            body = AnimCharacterModelTests.Body(fingerIds.Select(ResourceStrings4.GetString).ToArray());
            var profile = new MotionTransferProfile();
            foreach (var bone in body.Bones)
                profile.AddItem(bone, bone.Name, 1, twistWeight);
            target = TargetOf(body);
            return new MotionRetargeter(body, target, profile);
        }

        // Saving and loading a profile file rest on hidden strings (the XML declaration's version
        // and the element names), which the stand-in gives as numbers, so they don't run here; this
        // is the import of a profile's items into a retargeter, which its load ends in.
        [Fact]
        public void ImportedProfileFillsTheBoneMapAndClears()
        {
            var retargeter = Retargeter(0.5f, out _, out _);

            Assert.False(retargeter.IsEmpty());
            foreach (var entry in retargeter.EditableBoneMap)
            {
                var target = Assert.Single(entry.Targets);
                Assert.Equal(entry.SourceBone.Trim(), target.BoneName.Trim());
                Assert.Equal(0.5f, target.TwistWeight);
            }
            // A rebuild from the edited map keeps the mapping.
            retargeter.Rebuild();
            Assert.False(retargeter.IsEmpty());

            retargeter.ClearProfile();
            Assert.True(retargeter.IsEmpty());
        }

        // The bone map editor lets two source bones pick the same target bone; the rebuild from
        // the edited map keeps the mapping.
        [Fact]
        public void TwoSourceBonesPickingOneTargetBoneRebuild()
        {
            var retargeter = Retargeter(1, out var body, out _);
            retargeter.EditableBoneMap.Single(entry => entry.SourceBone.Trim() == "HeadEnd").Targets[0].BoneName = body.Head.Name;

            retargeter.Rebuild();

            Assert.False(retargeter.IsEmpty());
        }

        // The bone map's entries name their mirror source bone, onto whose entry the bone map
        // editor copies a changed entry's targets mirrored (its automatic symmetric assignment).
        [Fact]
        public void BoneMapEntryNamesTheMirrorSourceBone()
        {
            var body = AnimCharacterModelTests.Body("Left Index", "Right Index");
            var noItems = new MotionTransferProfileItem[0].ToLookup(item => body.Root);

            var map = EditableBoneMap.Create(body, TargetOf(body), noItems);

            Assert.Equal("Right Index", map.Single(entry => entry.SourceBone.Trim() == "Left Index").GetTargetBoneName().Trim());
            Assert.Null(map.Single(entry => entry.SourceBone.Trim() == body.Root.Name).GetTargetBoneName());
        }

        // The leg fit of the retargeter's pose solver, over the simplex optimizer: from the rest
        // pose it bends the target's left leg towards the joint positions of a bent leg.
        [Fact]
        public void LegSolverBringsTheKneeAndFootTowardsTrackedPositions()
        {
            var retargeter = Retargeter(0, out var body, out var target);
            var thigh = target.Bones[body.LeftLeg.GetRootBone().GetDepth()];
            var knee = target.Bones[body.LeftLeg.GetHingeBone().GetDepth()];
            var foot = target.Bones[body.LeftLeg.GetEndBone().GetDepth()];

            var bent = target.RefPose.Clone();
            bent.Rotations[thigh.GetDepth()] = Quaternion.RotationAxis(Vector3.UnitX, MathUtil.DegreesToRadians(-40));
            bent.Rotations[knee.GetDepth()] = Quaternion.RotationAxis(Vector3.UnitX, MathUtil.DegreesToRadians(50));
            var tracked = target.Bones.Select(j => j.GetWorldMatrix(bent).TranslationVector).ToArray();
            float Miss(Pose3D pose) => (knee.GetWorldMatrix(pose).TranslationVector - tracked[knee.GetDepth()]).Length()
                + (foot.GetWorldMatrix(pose).TranslationVector - tracked[foot.GetDepth()]).Length();

            var pose = target.RefPose.Clone();
            float before = Miss(pose);
            new AsyncPoseSolver(body.LeftLeg, retargeter).Solve(tracked, pose);

            Assert.True(Miss(pose) < 0.5f * before, $"{Miss(pose)} vs {before}");
        }

        // The session's retarget: a source pose with a bent knee and elbow, put onto a target that
        // copies the body, gives the target the same joint positions.
        [Fact]
        public void RetargetedPosePutsTheTargetJointsWhereTheSourceJointsAre()
        {
            var retargeter = Retargeter(1, out var body, out var target);
            var pose = body.TPose.Clone();
            pose.Rotations[body.LShin.GetDepth()] = Quaternion.RotationAxis(Vector3.UnitX, MathUtil.DegreesToRadians(60));
            pose.Rotations[body.LForearm.GetDepth()] = Quaternion.RotationAxis(Vector3.UnitY, MathUtil.DegreesToRadians(45));

            Pose3D result = retargeter.RetargetPose(pose);

            Matrix[] source = body.ToAbsolutePose(pose);
            foreach (var bone in new[] { body.LFoot, body.LHand, body.RFoot, body.Head })
            {
                var expected = source[bone.GetDepth()].TranslationVector - source[body.Root.GetDepth()].TranslationVector;
                var joint = target.Bones[bone.GetDepth()];
                var actual = joint.GetWorldMatrix(result).TranslationVector - target.Bones[body.Root.GetDepth()].GetWorldMatrix(result).TranslationVector;
                Assert.True((expected - actual).Length() < 1e-3f, $"{bone.Name}: {actual} vs {expected}");
            }
        }

        // A target whose reference pose bends the knees gets its legs straightened to the body's;
        // the root is raised by the feet's drop, so they stay on the reference pose's floor.
        [Fact]
        public void StraightenedLegsKeepTheFeetOnTheReferenceFloor()
        {
            var retargeter = Retargeter(1, out var body, out var target);
            foreach (var shin in new[] { body.LShin, body.RShin })
                target.RefPose.Rotations[shin.GetDepth()] = Quaternion.RotationAxis(Vector3.UnitX, MathUtil.DegreesToRadians(60));
            retargeter.Rebuild();
            var foot = target.Bones[body.LFoot.GetDepth()];
            float floor = foot.GetWorldMatrix(target.RefPose).TranslationVector.Y;

            Pose3D result = retargeter.RetargetPose(body.TPose);

            Assert.Equal(floor, foot.GetWorldMatrix(result).TranslationVector.Y, 3);
        }

        // A target lying with its up along +Z gets the root rotation that stands it up on +Y.
        [Fact]
        public void DetectedRootRotationTurnsTheTargetsUpOntoY()
        {
            var retargeter = Retargeter(1, out var body, out var target);
            // Turns X to Y, Y to Z and Z to X, so the arms lie along Y.
            var turn = Quaternion.RotationAxis(Vector3.Normalize(Vector3.One), MathUtil.TwoPi / 3);
            target.RefPose.Rotations[body.Root.GetDepth()] = turn;

            Assert.True(retargeter.DetectRootRotation());

            var up = Vector3.Transform(Vector3.Transform(Vector3.UnitY, turn), target.CoordinateSystemRotation);
            Assert.True((up - Vector3.UnitY).Length() < 1e-3f, up.ToString());
        }

        // The root translation taken out of an exported clip is an offset: a shift of the target's
        // coordinate system leaves it as it is.
        [Fact]
        public void RemovedRootOffsetIsNotMovedByTheCoordinateSystemShift()
        {
            var retargeter = Retargeter(1, out var body, out var target);
            target.CoordinateSystemTranslation = new Vector3(0, 0, 2);
            var offsets = new[] { new Vector3(0.5f, 0, 0) };

            retargeter.RetargetPoses(new[] { body.TPose.Clone() }, ref offsets);

            Assert.True((offsets[0] - new Vector3(0.5f, 0, 0)).Length() < 1e-5f, offsets[0].ToString());
        }
    }
}
