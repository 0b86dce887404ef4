using System;
using System.Numerics;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// IkChain: the simplex search turns root and middle joints until the end joint meets its target.
    /// </summary>
    public class IkChainBendTests
    {
        /// <summary>Three-float form is the rotation vector (axis times angle) as X, Z, Y: two swings, then the twist about the bone.</summary>
        private sealed class RotationVector : RotationTransform
        {
            protected override Quaternion DoReplaceAxis(Quaternion quat, bool doReverse) => quat;
            public override void ApplyFilter(IPoseTarget target, float? angleDeg) { }

            public override Point3 CaptureState(Quaternion quat)
            {
                var v = new Vector3(quat.X, quat.Y, quat.Z);
                float angle = 2f * (float)Math.Atan2(v.Length(), quat.W);
                Vector3 r = v.Length() < 1e-6f ? Vector3.Zero : Vector3.Normalize(v) * angle;
                return new Point3 { X = r.X, Y = r.Z, Z = r.Y };
            }

            public override Quaternion RestoreState(Point3 state)
            {
                var r = new Vector3(state.X, state.Z, state.Y);
                return r.Length() < 1e-6f ? Quaternion.Identity : Quaternion.CreateFromAxisAngle(Vector3.Normalize(r), r.Length());
            }
        }

        [Fact]
        public void EndJointReachesATargetBentAwayFromTheRestPose()
        {
            var hips = new Bone(0, (BoneId)0, null, null);
            var root = new Bone(1, (BoneId)1, hips, new RotationVector());
            var middle = new Bone(2, (BoneId)2, root, new RotationVector()) { Position = new Vector3(0, 1, 0) };
            var end = new Bone(3, (BoneId)3, middle, null) { Position = new Vector3(0, 2, 0) };
            foreach (Bone bone in new[] { hips, root, middle, end })
                bone.SetRotation(Quaternion.Identity);
            float bend = 20f * (float)Math.PI / 180f;
            var target = new Vector3(0, 1 + (float)Math.Cos(bend), (float)Math.Sin(bend));

            var chain = new IkChain();
            chain.Initialize(root, middle, end, null);
            chain.SetTargets(new Vector3(0, 1, 0), target, null, false);
            chain.Solve();

            Assert.True((chain.GetEnd().GetSolvedPosition().Value - target).Length() < 0.05f, $"{chain.GetEnd().GetSolvedPosition()} vs {target}");
            Assert.True((chain.GetMiddle().GetSolvedPosition().Value - new Vector3(0, 1, 0)).Length() < 0.05f);
        }
    }
}
