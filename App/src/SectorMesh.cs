/*
 * Builds one flat vertex array, once at construction, for a given number of unit discs, all
 * centred at the origin in the XY plane.
 */
using System;

using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Pre-calculated disc visualization geometry.
/// </summary>
/// <remarks>
/// Each disc consists of 16 triangles fanned around the origin;
/// the texture coordinate of each vertex holds the index of its disc.
/// </remarks>
internal sealed class SectorMesh
{
    private readonly int count;

    public readonly VertexPositionTexture[] vertices;

    public SectorMesh(int a)
    {
        this.count = a;
        this.vertices = BuildVertices(a);
    }

    private static VertexPositionTexture[] BuildVertices(int a)
    {
        // Each disc takes 48 vertices, so 2 discs need 96.
        var array = new VertexPositionTexture[a * 16 * 3];
        for (var i = 0; i < a; i++)
        {
            AddDisc(array, i);
        }

        return array;
    }

    private static void AddDisc(VertexPositionTexture[] a, int c)
    {
        // The angle step is 2π/16, so the 16 triangles close the full circle.
        float num = (float)Math.PI / 16f * 2f;
        for (var i = 0; i < 16; i++)
        {
            var center = new Vector3(0f, 0f, 0f);
            Vector3 vector = PointOnCircle(num * i);
            Vector3 vector2 = PointOnCircle(num * (i + 1));
            // For example, disc 1, triangle 2 starts at (16 + 2) * 3 = 54.
            var num2 = (c * 16 + i) * 3;
            a[num2].Position = center;
            a[num2 + 1].Position = vector;
            a[num2 + 2].Position = vector2;
            a[num2].TextureCoordinate = new Vector2(c);
            a[num2 + 1].TextureCoordinate = new Vector2(c);
            a[num2 + 2].TextureCoordinate = new Vector2(c);
        }
    }

    private static Vector3 PointOnCircle(float a)
    {
        // Sine gives X and cosine gives Y, so angle 0 lies at (0, 1) and π/2 at (1, 0): points
        // advance clockwise seen from +Z.
        return new Vector3((float)Math.Sin((double)a), (float)Math.Cos((double)a), 0f);
    }
}
