using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using evveTix.CharacterAnimation.Tracking;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The actor's blob cloud (BodyCloudBuilder): a blob inside a larger blob of the same bone is
    /// merged into it, on both sides at once, so only blobs with a mirror counterpart merge.
    /// </summary>
    public class RenderBodyCloudTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void CoveredBlobWithoutMirrorCounterpart_StaysAndTheBuildGoesOn()
        {
            var character = AnimCharacterModelTests.Body("LeftTag", "RightTag");
            int left = character["LeftTag"].GetDepth(), right = character["RightTag"].GetDepth();
            var builder = new BodyCloudBuilder(null);
            typeof(BodyCloudBuilder).GetField("character", Hidden).SetValue(builder, character);
            var gaussians = (List<GaussianTreeNode>)typeof(BodyCloudBuilder).GetField("gaussians", Hidden).GetValue(builder);
            // A blob and its mirror image, and a small blob inside the first with no mirror image.
            gaussians.Add(Blob(new Vector3(0.5f, 1f, 0f), 0.2f, left));
            gaussians.Add(Blob(new Vector3(-0.5f, 1f, 0f), 0.2f, right));
            gaussians.Add(Blob(new Vector3(0.52f, 1f, 0f), 0.05f, left));

            typeof(BodyCloudBuilder).GetMethod("MergeOverlappingGaussians", Hidden).Invoke(builder, null);

            Assert.Equal(3, gaussians.Count);
            Assert.Equal(0.2f, gaussians[0].GetGaussian().Radius);
        }

        [Fact]
        public void BlobsOnOneSideOnly_AreClusteredOnTheirBone()
        {
            var character = AnimCharacterModelTests.Body("LeftTag", "RightTag");
            int left = character["LeftTag"].GetDepth();
            var blobs = new List<GaussianTreeNode> { Blob(new Vector3(0.5f, 1f, 0f), 0.1f, left), Blob(new Vector3(0.5f, 1.1f, 0f), 0.1f, left) };
            var builder = new ClusterBuilder();
            builder.SetChunkSize(2);
            builder.SetRadiusScale(1f);

            var clusters = builder.ClusterByBone(blobs, character).ToList();

            var cluster = Assert.Single(clusters);
            Assert.Equal(left, cluster.GetIndex());
        }

        private static GaussianTreeNode Blob(Vector3 position, float radius, int bone)
        {
            return new GaussianTreeNode(new GaussianObject { Position = position, Radius = radius, Normal = Vector3.UnitZ }, bone);
        }
    }
}
