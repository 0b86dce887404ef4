using SharpDX;
using Xunit;

namespace Tests.App
{
    public class RenderMeshTests
    {
        [Fact]
        public void SphereMeshPutsEveryVertexOnTheSphereFromPoleToPole()
        {
            var vertices = SphereMesh.CreateSphereVertices(Color.Red, 2f, 3);

            // 3 latitude bands, 7 longitude columns (seam included), two triangles per quad.
            Assert.Equal(3 * 7 * 6, vertices.Length);
            Assert.All(vertices, v => Assert.Equal(1f, v.Position.Length(), 4));
            Assert.Contains(vertices, v => Vector3.Distance(v.Position, Vector3.UnitY) < 1e-4f);
            Assert.Contains(vertices, v => Vector3.Distance(v.Position, -Vector3.UnitY) < 1e-4f);
            Assert.All(vertices, v => Assert.Equal(Color.Red, v.Color));
        }
    }
}
