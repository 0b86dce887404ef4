using System;
using System.IO;
using System.Linq;
using evveTix.CharacterAnimation;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// A three-frame clip of a two-bone skeleton written through BvhExporter.
    /// </summary>
    public class ExportBvhTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bvh");

        public void Dispose()
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        [Fact]
        public void BvhHoldsTheHierarchyThenOneLinePerFrame()
        {
            var skeleton = new Skeleton();
            var hip = new SkeletonJoint(skeleton, "Left Hip");
            var knee = new SkeletonJoint(skeleton, "Knee") { LocalTranslation = new Vector3(0, -0.5f, 0) };
            skeleton.AddBone(hip);
            skeleton.AddBone(knee);
            hip.AddChild(knee);
            skeleton.RootBone = hip;
            skeleton.EndEffector = hip;
            var poses = Enumerable.Range(0, 3).Select(i => new Pose3D(new Vector3(i, 1, 0),
                new[] { Quaternion.Identity, Quaternion.Identity })).ToArray();

            new BvhExporter().Initialize(path, new PlaybackState(skeleton, poses, null, TimeSpan.FromSeconds(1 / 30.0), null));

            string[] lines = File.ReadAllLines(path);
            Assert.Equal("FBX", lines[0]);
            Assert.Equal("FbxLimbNode: \"Left_Hip\"", lines[1]);
            Assert.Contains("\tFbxNode: \"Knee\"", lines);
            int animations = Array.IndexOf(lines, "Animations");
            Assert.Equal("  FPS 3", lines[animations + 1]);
            string[] frames = lines.Skip(animations + 3).Where(l => l.Length > 0).ToArray();
            Assert.Equal(3, frames.Length);
            // The end effector's translation (closed by a brace) leads each frame, then one angle
            // triple per joint, each value followed by a comma.
            string[] values = frames[2].Split(',');
            Assert.Equal(3 + 3 + 3 + 1, values.Length);
            Assert.EndsWith("}", values[2]);
        }
    }
}
