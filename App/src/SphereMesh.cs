/*
 * Generates an origin-centred UV sphere of coloured, textured vertices for an immutable shape
 * primitive. The constructors only store the colour, diameter and tessellation, which
 * CreateVertices passes to CreateSphereVertices; CreateDefaultVertices uses the parameterless
 * defaults. The builder first lays out a latitude-longitude grid, then expands each grid cell into
 * two triangles of six vertices with no index buffer.
 */
using System;
using SharpDX;
using evveTix.SceneGraph;

public sealed class SphereMesh : ShapePrimitive
{
    private static Color defaultColor = Color.DarkOrchid;
    private Color color;
    private float diameter;
    private int tessellation;

    public SphereMesh() : base(SharpDX.Direct3D11.ResourceUsage.Immutable)
    {
        color = defaultColor;
        diameter = 0.01f;
        tessellation = 32;
    }

    public SphereMesh(Color color, float diameter, int tessellation) : base(SharpDX.Direct3D11.ResourceUsage.Immutable)
    {
        this.color = color;
        this.diameter = diameter;
        this.tessellation = tessellation;
    }

    protected override VertexPositionNormalColorTexture[] CreateVertices()
    {
        return CreateSphereVertices(color, diameter, tessellation);
    }

    public static VertexPositionNormalColorTexture[] CreateDefaultVertices()
    {
        return CreateSphereVertices(defaultColor, 0.01f, 32);
    }

    public static VertexPositionNormalColorTexture[] CreateSphereVertices(Color color, float diameter, int tessellation)
    {
        // Values below three are rejected before any array is allocated.
        if (tessellation < 3)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194608575), ResourceStrings4.GetString(-194608548));
        }
        int verticalSegments = tessellation;
        int horizontalSegments = tessellation * 2;
        // Tessellation 32 gives 32 latitude bands and 64 longitude steps, so 33 × 65 = 2145 grid
        // vertices and 32 × 65 × 6 = 12480 output vertices.
        var vertices = new VertexPositionNormalColorTexture[(verticalSegments + 1) * (horizontalSegments + 1)];
        float radius = diameter / 2f;
        int vertexCount = 0;
        for (int i = 0; i <= verticalSegments; i++)
        {
            float v = 1f - i / (float)verticalSegments;
            // Latitude runs from −π/2 at row 0 (v = 1) to π/2 at the last row (v = 0), so rows go
            // from the bottom pole to the top.
            float latitude = (float)(i * Math.PI / verticalSegments - Math.PI / 2);
            float dy = (float)Math.Sin(latitude);
            float dxz = (float)Math.Cos(latitude);
            // Column horizontalSegments repeats column 0's position at longitude 2π but with u =
            // 1, so the texture seam has its own vertices.
            for (int j = 0; j <= horizontalSegments; j++)
            {
                float u = j / (float)horizontalSegments;
                float longitude = (float)(j * 2.0 * Math.PI / horizontalSegments);
                float dx = (float)Math.Sin(longitude) * dxz;
                float dz = (float)Math.Cos(longitude) * dxz;
                // The unit direction is scaled by the radius to place the vertex on the sphere.
                var normal = new Vector3(dx, dy, dz);
                var texCoord = new Vector2(u, v);
                vertices[vertexCount++] = new VertexPositionNormalColorTexture(normal * radius, color, texCoord);
            }
        }
        int stride = horizontalSegments + 1;
        var result = new VertexPositionNormalColorTexture[verticalSegments * (horizontalSegments + 1) * 6];
        int index = 0;
        for (int i = 0; i < verticalSegments; i++)
        {
            for (int j = 0; j <= horizontalSegments; j++)
            {
                int nextI = i + 1;
                // The modulo sends the last column's neighbour back to column 0.
                int nextJ = (j + 1) % stride;
                // Each cell becomes two triangles that share the edge from (i, nextJ) to (nextI,
                // j).
                result[index++] = vertices[i * stride + j];
                result[index++] = vertices[nextI * stride + j];
                result[index++] = vertices[i * stride + nextJ];
                result[index++] = vertices[i * stride + nextJ];
                result[index++] = vertices[nextI * stride + j];
                result[index++] = vertices[nextI * stride + nextJ];
            }
        }
        return result;
    }
}
