/*
 * Builds the vertex data for an axis-aligned cube centred on the origin as a plain triangle list
 * with no index buffer. The cube has eight corners, and each of its six faces is two triangles of
 * three vertices. All vertices share a black colour and a zero texture coordinate, so any shading
 * or texturing must come from elsewhere.
 */
using evveTix.SceneGraph;
using SharpDX;

public sealed class CubeMeshBuilder
{
	public static VertexPositionNormalColorTexture[] CreateCubeVertices( float size )
    {
        // 36 = 6 faces × 2 triangles × 3 vertices, and the sequence below fills the array exactly.
        var data = new VertexPositionNormalColorTexture[36];
        int i = 0;
        // Half the edge length, so size is the full edge. For size 2, every corner coordinate is
        // +1 or -1. A size of 0 gives a degenerate cube where all 36 vertices sit at the origin.
        float ha = .5f * size;

        // The four bottom corners, all with y = -ha, going around the square.
        Vector3 vtx0 = new Vector3( ha, -ha, ha );
        Vector3 vtx1 = new Vector3( ha, -ha, -ha );
        Vector3 vtx2 = new Vector3( -ha, -ha, -ha );
        Vector3 vtx3 = new Vector3( -ha, -ha, ha );

        // The four top corners, all with y = +ha, each directly above the bottom corner with the
        // same index offset by four.
        Vector3 vtx4 = new Vector3( ha, ha, ha );
        Vector3 vtx5 = new Vector3( ha, ha, -ha );
        Vector3 vtx6 = new Vector3( -ha, ha, -ha );
        Vector3 vtx7 = new Vector3( -ha, ha, ha );

        // Shared by every vertex, so the mesh has no meaningful texture mapping.
        Vector2 uv = Vector2.Zero;

        // X = ha
        data[i++] = new VertexPositionNormalColorTexture( vtx0, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx4, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx1, SharpDX.Color.Black, uv );

        // The second triangle of this face. It shares the vtx4–vtx1 diagonal with the first, so
        // together the two cover the square.
        data[i++] = new VertexPositionNormalColorTexture( vtx5, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx4, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx1, SharpDX.Color.Black, uv );

        // Z = ha
        data[i++] = new VertexPositionNormalColorTexture( vtx0, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx4, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx3, SharpDX.Color.Black, uv );

        data[i++] = new VertexPositionNormalColorTexture( vtx7, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx4, SharpDX.Color.Black, uv );
        // Together with the triangle above, this covers the face through the diagonal from vtx4 to
        // vtx3.
        data[i++] = new VertexPositionNormalColorTexture( vtx3, SharpDX.Color.Black, uv );

        // Y = -ha
        data[i++] = new VertexPositionNormalColorTexture( vtx0, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx2, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx1, SharpDX.Color.Black, uv );

        data[i++] = new VertexPositionNormalColorTexture( vtx0, SharpDX.Color.Black, uv );
        // Both bottom triangles pivot on the vtx0–vtx2 diagonal.
        data[i++] = new VertexPositionNormalColorTexture( vtx2, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx3, SharpDX.Color.Black, uv );

        // Y = ha
        data[i++] = new VertexPositionNormalColorTexture( vtx6, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx4, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx5, SharpDX.Color.Black, uv );

        data[i++] = new VertexPositionNormalColorTexture( vtx6, SharpDX.Color.Black, uv );
        // Both top triangles share the vtx6–vtx4 diagonal.
        data[i++] = new VertexPositionNormalColorTexture( vtx4, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx7, SharpDX.Color.Black, uv );

        // Z = -ha
        data[i++] = new VertexPositionNormalColorTexture( vtx6, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx1, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx5, SharpDX.Color.Black, uv );

        data[i++] = new VertexPositionNormalColorTexture( vtx6, SharpDX.Color.Black, uv );
        // Both back-face triangles share the vtx6–vtx1 diagonal.
        data[i++] = new VertexPositionNormalColorTexture( vtx1, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx2, SharpDX.Color.Black, uv );

        // X = -ha
        data[i++] = new VertexPositionNormalColorTexture( vtx6, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx3, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx2, SharpDX.Color.Black, uv );

        data[i++] = new VertexPositionNormalColorTexture( vtx6, SharpDX.Color.Black, uv );
        // The last face shares the vtx6–vtx3 diagonal, and after it i equals 36.
        data[i++] = new VertexPositionNormalColorTexture( vtx3, SharpDX.Color.Black, uv );
        data[i++] = new VertexPositionNormalColorTexture( vtx7, SharpDX.Color.Black, uv );

        return data;
    }
}
