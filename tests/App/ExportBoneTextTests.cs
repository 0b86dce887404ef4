using System;
using System.IO;
using System.Linq;
using evveTix.CharacterAnimation;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// A clip of a two-bone skeleton written through the exporters the format factory hands out,
    /// and a motion file read by the importer of the same format (AnimationLoader).
    /// </summary>
    public class ExportBoneTextTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");

        public void Dispose()
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        private static PlaybackState Clip()
        {
            var skeleton = new Skeleton();
            var hip = new SkeletonJoint(skeleton, "Hip");
            var knee = new SkeletonJoint(skeleton, "Knee") { LocalTranslation = new Vector3(0, -0.5f, 0) };
            skeleton.AddBone(hip);
            skeleton.AddBone(knee);
            hip.AddChild(knee);
            skeleton.RootBone = hip;
            skeleton.EndEffector = hip;
            skeleton.RefPose = new Pose3D(Vector3.Zero, new[] { Quaternion.Identity, Quaternion.Identity });
            var poses = Enumerable.Range(0, 3).Select(i => new Pose3D(new Vector3(i, 1, 0),
                new[] { Quaternion.Identity, Quaternion.RotationAxis(Vector3.UnitX, MathUtil.DegreesToRadians(30 * i)) })).ToArray();
            return new PlaybackState(skeleton, poses, null, TimeSpan.FromSeconds(1 / 30.0), null);
        }

        [Fact]
        public void BoneTextHoldsHierarchyAndOnePoseBlockPerFrame()
        {
            new BoneExporter().Initialize(path, Clip());

            string[] lines = File.ReadAllLines(path);
            Assert.Equal("ISPB 6", lines[0]);
            Assert.Equal(new[] { "0 Hip -1", "1 Knee 0" }, lines.Skip(2).Take(2));
            Assert.Equal(3, lines.Count(l => l.StartsWith("POSE FOR FRAME")));
            // Each pose line names its bone; the end effector takes the pose translation, the knee
            // keeps its offset and turns 30 degrees (in radians) per frame about X.
            int frame2 = Array.IndexOf(lines, "POSE FOR FRAME 2");
            Assert.Equal("BONE 0 X2.000 Y1.000 Z0.000X0.000 Y0.000 Z0.000", lines[frame2 + 1]);
            Assert.Equal("BONE 1 X0.000 Y-0.500 Z0.000X1.047 Y0.000 Z0.000", lines[frame2 + 2]);
        }

        [Fact]
        public void DmxClipHasADagPerBoneAndARotationChannelEach()
        {
            new FrameExporter().Initialize(path, Clip());

            // Names and framing go through the hidden strings; the element types do not.
            string text = File.ReadAllText(path);
            Assert.Equal(2, CountOf(text, "DmeDag"));
            // One rotation channel per bone and one position channel for the end effector.
            Assert.Equal(3, CountOf(text, "DmeChannel") - CountOf(text, "DmeChannelsClip"));
        }

        [Fact]
        public void MotionTextIsReadIntoARigAndOnePosePerFrame()
        {
            var loader = new AnimationLoader();
            loader.Load(new StringReader(string.Join("\n",
                "mode", "mocap3d",
                "0 Hip -1", "1 Knee 0 # the shin", "end",
                "mocap",
                "frame 0", "0 0 1 0 0 0 0", "1 0 -0.5 0 0.5 0 0",
                "frame 1", "0 0.2 1 0 0 0.3 0", "1 0 -0.5 0 0.25 0 0",
                "end")));

            Skeleton rig = loader.GetRig();
            Assert.Equal(new[] { "Hip", "Knee" }, rig.Bones.Select(b => b.Name));
            Assert.Same(rig.Bones[0], rig.Bones[1].Parent);
            Assert.Same(rig.Bones[0], rig.RootBone);
            // The first frame's translations are the rest offsets; later frames move only the root.
            Assert.Equal(new Vector3(0, -0.5f, 0), rig.Bones[1].LocalTranslation);
            Pose3D[] poses = loader.GetPoses();
            Assert.Equal(2, poses.Length);
            Assert.Equal(new Vector3(0.2f, 1, 0), poses[1].Translation);
            Assert.Equal(Quaternion.RotationAxis(Vector3.UnitX, 0.25f), poses[1].Rotations[1]);
            Assert.Equal(Quaternion.RotationAxis(Vector3.UnitY, 0.3f), poses[1].Rotations[0]);
        }

        private static int CountOf(string text, string word)
        {
            return (text.Length - text.Replace(word, string.Empty).Length) / word.Length;
        }
    }
}
