using System.Linq;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.Tracking;
using SharpDX;
using Xunit;

namespace Tests.App
{
    public class RenderClusterBuilderTests
    {
        [Fact]
        public void BoneGroupLargerThanTheChunkSizeIsCutIntoRunsAlongTheBone()
        {
            Character3D character = AnimCharacterModelTests.Body();
            Bone3D forearm = character[BoneNames.LookupKey09];
            float[] xs = { 0.5f, 0.1f, 0.4f, 0.2f, 0.3f };
            var blobs = xs.Select(x => new GaussianTreeNode(new GaussianObject { Position = new Vector3(x, 1.5f, 0f), Radius = 0.01f }, forearm.GetDepth())).ToList();
            var builder = new ClusterBuilder();
            builder.SetChunkSize(2);

            var clusters = builder.ClusterByBone(blobs, character).ToList();

            var runs = clusters.Select(c => c.GetChildren().Select(n => n.GetGaussian().Position.X).OrderBy(x => x).ToArray()).OrderBy(r => r[0]).ToList();
            Assert.Equal(3, runs.Count);
            Assert.Equal(new[] { 0.1f, 0.2f }, runs[0]);
            Assert.Equal(new[] { 0.3f, 0.4f }, runs[1]);
            Assert.Equal(new[] { 0.5f }, runs[2]);
            Assert.All(clusters, c => Assert.Equal(forearm.GetDepth(), c.GetIndex()));
        }
    }
}
