using System.Linq;
using SharpDX;
using Xunit;

namespace Tests.App
{
    public class GeometryMeshTests
    {
        [Fact]
        public void CubeMeshCoversEachFaceWithTwoTriangles()
        {
            const float size = 2f;
            var vertices = CubeMeshBuilder.CreateCubeVertices(size);

            Assert.Equal(36, vertices.Length);
            var faceAreas = new float[6];
            for (int t = 0; t < 12; t++)
            {
                Vector3 a = vertices[3 * t].Position, b = vertices[3 * t + 1].Position, c = vertices[3 * t + 2].Position;
                // Every triangle lies in one face plane: one coordinate is the same half edge at all corners.
                int face = Enumerable.Range(0, 3)
                    .SelectMany(axis => new[] { -1f, 1f }.Select(sign => (axis, sign)))
                    .Select((f, i) => (f, i))
                    .Single(x => new[] { a, b, c }.All(v => v[x.f.axis] == x.f.sign * size / 2)).i;
                faceAreas[face] += Vector3.Cross(b - a, c - a).Length() / 2;
            }
            Assert.All(faceAreas, area => Assert.Equal(size * size, area, 4));
        }
    }
}
