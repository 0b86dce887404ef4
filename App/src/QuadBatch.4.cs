/*
 * Draws textured quads with XNA from a vertex array holding four corners per quad and an index
 * array holding six indices per quad, which split each quad into two triangles. The constructor
 * fills every quad to cover the full width by height target with the whole texture, then
 * CreateBuffers copies both arrays into GPU buffers. BuildQuads and BuildQuadAt rewrite only the
 * CPU vertex array, so their changes are drawn only after CreateBuffers runs again. Draw and
 * DrawPrimitives render stored quads from the buffers, while DrawRegion builds one temporary quad
 * against the viewport size and draws it from memory. Both paths rely on FillQuadVertices to map
 * pixel rectangles to clip space and texture coordinates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;

public sealed class QuadBatch
{
    /// <summary>
    /// Pixel size of the target that BuildQuadAt maps destination rectangles against; the
    /// constructor also uses it as the texture size.
    /// </summary>
    private int width;

    private int height;

    /// <summary>
    /// Two triangles, 0-1-3 and 1-2-3, over the corners in the order FillQuadVertices writes them
    /// (top-left, top-right, bottom-right, bottom-left); DrawViewportRegion uses this array
    /// directly as its index list.
    /// </summary>
    private int[] quadIndexPattern = new int[] { 0, 1, 3, 1, 2, 3 };

    protected VertexPositionTextureIndex[] vertices;

    protected VertexBuffer vertexBuffer;

    protected int[] indices;

    protected IndexBuffer indexBuffer;

    protected GraphicsDevice graphicsDevice;

    protected VertexDeclaration vertexDeclaration;

    protected readonly int vertexStride;

    public QuadBatch(GraphicsDevice device, int width, int height, int quadCount)
    {
        this.width = width;
        this.height = height;
        graphicsDevice = device;
        vertexStride = VertexPositionTextureIndex.SizeInBytes;
        vertexDeclaration = new VertexDeclaration(device, VertexPositionTextureIndex.VertexElements);
        // For quadCount 3 this gives 12 vertices and 18 indices.
        vertices = new VertexPositionTextureIndex[4 * quadCount];
        indices = new int[quadIndexPattern.Length * quadCount];
        for (int quad = 0; quad < quadCount; quad++)
        {
            int i;
            for (i = 0; i < quadIndexPattern.Length; i++)
            {
                // Each quad's indices are offset by its first vertex, so quad 2 gets 8, 9, 11, 9,
                // 10, 11.
                indices[quad * quadIndexPattern.Length + i] = quad * 4 + quadIndexPattern[i];
            }
            Rectangle rectangle = new Rectangle(0, 0, width, height);
            // Passing width and height as the texture size makes the full rectangle map to texture
            // coordinates 0 to 1 on texture slot 0.
            BuildQuads(width, height, rectangle, rectangle, quad);
        }
        CreateBuffers();
    }

    public int GetQuadCount()
    {
        return vertices.Length / 4;
    }

    /// <summary>
    /// Only pass 0 of the current technique is begun; with a null effect the quads draw with
    /// whatever state the device already has.
    /// </summary>
    public void Draw(Effect effect)
    {
        if (effect != null)
        {
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
        }
        DrawAll();
        if (effect != null)
        {
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
    }

    public void DrawRegion(Effect effect, int textureWidth, int textureHeight, Rectangle destination, Rectangle source)
    {
        if (effect != null)
        {
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
        }
        DrawViewportRegion(textureWidth, textureHeight, destination, source);
        if (effect != null)
        {
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
    }

    public void DrawAll()
    {
        DrawPrimitives(GetQuadCount());
    }

    /// <summary>
    /// quadCount may be less than GetQuadCount, which draws only the first quads; each quad is 4
    /// vertices and 2 triangles, so 3 quads draw 12 vertices as 6 triangles. Culling is off, so
    /// winding has no effect here.
    /// </summary>
    public void DrawPrimitives(int quadCount)
    {
        graphicsDevice.RenderState.CullMode = CullMode.None;
        graphicsDevice.RenderState.DepthBufferEnable = false;
        graphicsDevice.RenderState.MultiSampleAntiAlias = false;
        graphicsDevice.VertexDeclaration = vertexDeclaration;
        graphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, vertexStride);
        graphicsDevice.Indices = indexBuffer;
        int num = quadCount * 4;
        int num2 = num / 2;
        graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, num, 0, num2);
    }

    public void DrawViewportRegion(int textureWidth, int textureHeight, Rectangle destination, Rectangle source)
    {
        // The corners go into a separate four-vertex array, sized to the viewport rather than to
        // width and height, and are drawn straight from it, so the stored quads stay as they are.
        VertexPositionTextureIndex[] userVertices = new VertexPositionTextureIndex[4];
        FillQuadVertices(userVertices, 0, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height, textureWidth, textureHeight, destination, source, 0);
        // Unlike DrawPrimitives, this culls counterclockwise faces. The corners come out clockwise
        // while destination has Left < Right and Top < Bottom, so mirroring just one axis makes
        // the quad disappear.
        graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        graphicsDevice.RenderState.DepthBufferEnable = false;
        graphicsDevice.RenderState.MultiSampleAntiAlias = false;
        graphicsDevice.VertexDeclaration = vertexDeclaration;
        var primitiveType = PrimitiveType.TriangleList;
        VertexPositionTextureIndex[] vertexData = userVertices;
        int vertexOffset = 0;
        int numVertices = 4;
        var indexData = quadIndexPattern;
        int indexOffset = 0;
        // Two triangles make up the one quad.
        int primitiveCount = numVertices / 2;
        graphicsDevice.DrawUserIndexedPrimitives(primitiveType, vertexData, vertexOffset, numVertices, indexData, indexOffset, primitiveCount);
    }

    /// <summary>
    /// Previous buffers are disposed first, so this can run again after vertices change; the index
    /// buffer takes 4 bytes per index to match ThirtyTwoBits.
    /// </summary>
    public void CreateBuffers()
    {
        if (vertexBuffer != null)
            vertexBuffer.Dispose();
        if (indexBuffer != null)
            indexBuffer.Dispose();
        vertexBuffer = new VertexBuffer(graphicsDevice, vertexStride * vertices.Length, BufferUsage.WriteOnly);
        vertexBuffer.SetData(vertices);
        indexBuffer = new IndexBuffer(graphicsDevice, indices.Length * 4, BufferUsage.WriteOnly, IndexElementSize.ThirtyTwoBits);
        indexBuffer.SetData(indices);
    }

    public void BuildQuads(int textureWidth, int textureHeight, Rectangle destination, Rectangle source, int quadIndex)
    {
        BuildQuadAt(textureWidth, textureHeight, destination, source, quadIndex, 0);
    }

    public void BuildQuadAt(int textureWidth, int textureHeight, Rectangle destination, Rectangle source, int quadIndex, int textureIndex)
    {
        // Quad n occupies vertices 4n to 4n+3 and is sized against the batch's width and height,
        // not against the viewport.
        FillQuadVertices(vertices, quadIndex * 4, width, height, textureWidth, textureHeight, destination, source, textureIndex);
    }

    /// <summary>
    /// Maps pixels to clip space with y flipped and shifts the result half a pixel left and up,
    /// then divides source by the texture size to get coordinates. For an 800 by 600 target and
    /// destination 0,0,800,600, x runs from -1.00125 to 0.99875 and y from about 1.00167 down to
    /// -0.99833. The texture index is stored in the Z of each texture coordinate.
    /// </summary>
    public static void FillQuadVertices(VertexPositionTextureIndex[] target, int offset, int targetWidth, int targetHeight, int textureWidth, int textureHeight, Rectangle destination, Rectangle source, int textureIndex)
    {
        float num = (float)targetWidth / 2f;
        float num2 = (float)targetHeight / 2f;
        float num3 = -0.5f / num;
        float num4 = -0.5f / num2;
        float num5 = ((float)destination.Left - num) / num + num3;
        float num6 = (num2 - (float)destination.Top) / num2 - num4;
        float num7 = ((float)destination.Right - num) / num + num3;
        float num8 = (num2 - (float)destination.Bottom) / num2 - num4;
        float num9 = (float)source.Left / (float)textureWidth;
        float num10 = (float)source.Top / (float)textureHeight;
        float num11 = (float)source.Right / (float)textureWidth;
        float num12 = (float)source.Bottom / (float)textureHeight;
        target[offset].Position = new Vector3(num5, num6, 0f);
        target[offset].TextureCoordinate = new Vector3(num9, num10, (float)textureIndex);
        target[offset + 1].Position = new Vector3(num7, num6, 0f);
        target[offset + 1].TextureCoordinate = new Vector3(num11, num10, (float)textureIndex);
        target[offset + 2].Position = new Vector3(num7, num8, 0f);
        target[offset + 2].TextureCoordinate = new Vector3(num11, num12, (float)textureIndex);
        target[offset + 3].Position = new Vector3(num5, num8, 0f);
        target[offset + 3].TextureCoordinate = new Vector3(num9, num12, (float)textureIndex);
    }

    /// <summary>
    /// Laid out as two Vector3 fields, so Marshal.SizeOf gives 24 bytes per vertex, the stride used
    /// for the vertex buffer and for stream 0.
    /// </summary>
    public struct VertexPositionTextureIndex
    {
        public Vector3 Position;

        public Vector3 TextureCoordinate;

        public static VertexElement[] VertexElements;

        public static int SizeInBytes => Marshal.SizeOf(typeof(VertexPositionTextureIndex));

        static VertexPositionTextureIndex()
        {
            var position = new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0);
            // Offset 12 skips the three 4-byte floats of Position; both elements read from stream
            // 0, the stream that DrawPrimitives binds.
            var textureCoordinate = new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0);
            VertexElements = new VertexElement[2] { position, textureCoordinate };
        }
    }
}
