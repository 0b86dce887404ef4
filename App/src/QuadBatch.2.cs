using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

/// <summary>
/// This class will be instantiated on the XNA Framework Graphics Device and populated
/// with quads to render.  Calling Draw on this class will draw all
/// the quads in sequence.
/// </summary>
public sealed class QuadBatch
{
    /// <summary>
    /// Two triangles per quad, 0-1-3 and 1-2-3, share the 1-3 diagonal. Vertex 0 is at (Left, Top)
    /// and vertex 2 is at the opposite corner.
    /// </summary>
    int[] newIndex = new int[] { 0, 1, 3, 1, 2, 3 };

    /// <summary>
    /// This size maps positions in SetQuadVertices and is fixed at construction.
    /// </summary>
    int width;
    int height;
    protected VertexPositionTextureIndex[] vertices;
    protected VertexBuffer vertexBuffer;
    protected int[] indices;
    protected IndexBuffer indexBuffer;
    protected GraphicsDevice graphicsDevice;
    protected VertexDeclaration vertexDeclaration;
    protected readonly int vertexStride;

    /// <summary>
    /// Create the vertex buffer, index buffer, and vertex declaration to house up
    /// to num_sprites of quads.
    /// </summary>
    /// <param name="device">Reference to the graphics device.</param>
    /// <param name="screenWidth">Width of the screen we are targetting.</param>
    /// <param name="screenHeight">Height of the screen we are targetting.</param>
    /// <param name="num_sprites">Number of quads that will be drawn.</param>
    public QuadBatch(GraphicsDevice device, int screenWidth, int screenHeight, int num_sprites)
    {
        width = screenWidth;
        height = screenHeight;

        graphicsDevice = device;
        vertexStride = VertexPositionTextureIndex.SizeInBytes;
        vertexDeclaration = new VertexDeclaration(device, VertexPositionTextureIndex.VertexElements);

        vertices = new VertexPositionTextureIndex[4 * num_sprites];
        indices = new int[newIndex.Length * num_sprites];

        for (int i = 0; i < num_sprites; i++)
        {
            // Quad i uses vertices 4i to 4i+3, so quad 2 gets indices 8, 9, 11, 9, 10, 11.
            for (int j = 0; j < newIndex.Length; j++)
                indices[i * newIndex.Length + j] = i * 4 + newIndex[j];

            // Every quad starts out covering the whole screen with the whole texture. Passing the
            // screen size as the texture size makes u and v run from 0 to 1.
            FloatRect r = new FloatRect(0f, 0f, (float)screenWidth, (float)screenHeight);
            SetQuadRegion(screenWidth, screenHeight, r, r, i);
        }
        CreateBuffers();
    }

    /// <summary>
    /// How many quads can be rendered in our buffer.
    /// </summary>
    public int GetQuadCount()
    {
        // This is the capacity fixed at construction, not the number of quads that were set.
        return vertices.Length / 4;
    }

    /// <summary>
    /// Draw all the quads in the batch.
    /// </summary>
    public void Draw(Effect effect)
    {
        // With a null effect, drawing uses whatever shader state the device already holds. Only
        // pass 0 of the current technique is applied.
        if (effect != null)
        {
            effect.Begin(SaveStateMode.None);
            effect.CurrentTechnique.Passes[0].Begin();
        }

        // Draw the batch.
        DrawAll();

        if (effect != null)
        {
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
    }

    public void DrawRegion(Effect effect, int textureWidth, int textureHeight, Rectangle dstRect, Rectangle srcRect)
    {
        DrawWithEffect(effect, textureWidth, textureHeight, new FloatRect(dstRect), new FloatRect(srcRect));
    }

    public void DrawWithEffect(Effect effect, int textureWidth, int textureHeight, FloatRect dstRect, FloatRect srcRect)
    {
        if (effect != null)
        {
            effect.Begin(SaveStateMode.None);
            effect.CurrentTechnique.Passes[0].Begin();
        }

        // Draw the single quad.
        DrawUserPrimitives(textureWidth, textureHeight, dstRect, srcRect);

        if (effect != null)
        {
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
    }

    /// <summary>
    /// Draw all the quads in the batch.
    /// </summary>
    public void DrawAll()
    {
        DrawQuads(GetQuadCount());
    }

    public void DrawQuads(int quantity)
    {
        graphicsDevice.RenderState.CullMode = CullMode.None;
        graphicsDevice.RenderState.DepthBufferEnable = false;
        graphicsDevice.RenderState.MultiSampleAntiAlias = false;

        // Set the vertex source as our buffer.
        graphicsDevice.VertexDeclaration = vertexDeclaration;
        graphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, vertexStride);
        graphicsDevice.Indices = indexBuffer;

        int numOfVertices = quantity * 4;
        // Each quad has two triangles, so quantity 3 gives 12 vertices and 6 triangles. Quads are
        // drawn from 0 onward, and quantity must not exceed GetQuadCount.
        int numOfTriangles = numOfVertices / 2;

        graphicsDevice.DrawIndexedPrimitives(
               PrimitiveType.TriangleList, 0, 0, numOfVertices, 0, numOfTriangles);
    }

    public void DrawUserPrimitives(int textureWidth, int textureHeight, FloatRect dstRect, FloatRect srcRect)
    {
        Viewport viewport = graphicsDevice.Viewport;
        // The corners go into a separate four-vertex array, so the stored quads stay as they are.
        // Positions are mapped against the current viewport, not the size given at construction.
        VertexPositionTextureIndex[] userVertices = new VertexPositionTextureIndex[4];
        WriteQuadVertices(userVertices, 0, viewport.Width, viewport.Height, textureWidth, textureHeight, dstRect, srcRect, 0);

        // Culling is on here, unlike in DrawQuads, so a quad whose corners turn counterclockwise
        // on screen is not drawn.
        graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        graphicsDevice.RenderState.DepthBufferEnable = false;
        graphicsDevice.RenderState.MultiSampleAntiAlias = false;
        graphicsDevice.VertexDeclaration = vertexDeclaration;

        int numOfVertices = 4;
        int numOfTriangles = numOfVertices / 2;

        graphicsDevice.DrawUserIndexedPrimitives<VertexPositionTextureIndex>(
               PrimitiveType.TriangleList, userVertices, 0, numOfVertices, newIndex, 0, numOfTriangles);
    }

    /// <summary>
    /// Create our vertex buffers for ability to render.
    /// </summary>
    public void CreateBuffers()
    {
        if (vertexBuffer != null)
            vertexBuffer.Dispose();
        if (indexBuffer != null)
            indexBuffer.Dispose();

        vertexBuffer = new VertexBuffer(this.graphicsDevice,
            vertexStride * vertices.Length,
            BufferUsage.WriteOnly);

        vertexBuffer.SetData(vertices);

        // The size is in bytes, at 4 per 32-bit index.
        indexBuffer = new IndexBuffer(this.graphicsDevice,
            4 * indices.Length,
            BufferUsage.WriteOnly,
            IndexElementSize.ThirtyTwoBits);

        indexBuffer.SetData(indices);
    }

    public void UpdateQuad(int textureWidth, int textureHeight, Rectangle dstRect, Rectangle srcRect, int quad)
    {
        SetQuadRegion(textureWidth, textureHeight, new FloatRect(dstRect), new FloatRect(srcRect), quad);
    }

    public void SetQuadRegion(int textureWidth, int textureHeight, FloatRect dstRect, FloatRect srcRect, int quad)
    {
        SetQuadVertices(textureWidth, textureHeight, dstRect, srcRect, quad, 0);
    }

    public void SetQuadLayer(int textureWidth, int textureHeight, Rectangle dstRect, Rectangle srcRect, int quad, int textureIndex)
    {
        SetQuadVertices(textureWidth, textureHeight, new FloatRect(dstRect), new FloatRect(srcRect), quad, textureIndex);
    }

    /// <summary>
    /// Writes only the vertices array. DrawQuads reads vertexBuffer, which gets these values only
    /// when CreateBuffers runs again. quad must be below GetQuadCount.
    /// </summary>
    public void SetQuadVertices(int textureWidth, int textureHeight, FloatRect dstRect, FloatRect srcRect, int quad, int textureIndex)
    {
        int quadVertex = quad * 4;
        WriteQuadVertices(vertices, quadVertex, width, height, textureWidth, textureHeight, dstRect, srcRect, textureIndex);
    }

    public static void WriteQuadVertices(VertexPositionTextureIndex[] target, int quadVertex, int bufferWidth, int bufferHeight,
        int textureWidth, int textureHeight, FloatRect dstRect, FloatRect srcRect, int textureIndex)
    {
        // Precompute floating point width/height.
        float halfWidth = bufferWidth / 2f, halfHeight = bufferHeight / 2f;

        // Precompute stuff.
        float uPixel = -0.5f / halfWidth;
        // Clip space runs from -1 to 1, and uPixel and vPixel are half a pixel in those units.
        // Moving x left and y up by half a pixel lines pixel centres up with texel centres under
        // Direct3D 9 rasterisation.
        float vPixel = -0.5f / halfHeight;

        // Resize the destination vertices.
        float x0 = (dstRect.Left - halfWidth) / halfWidth + uPixel;
        // For a 640x480 buffer, Left 0 gives x0 = -1 - 0.5/320 = -1.0015625, and Top 0 gives y0 =
        // 1 + 0.5/240, about 1.00208. Y is flipped because pixel rows go down while clip y goes
        // up.
        float y0 = (halfHeight - dstRect.Top) / halfHeight - vPixel;
        float x1 = (dstRect.fnc() - halfWidth) / halfWidth + uPixel;
        float y1 = (halfHeight - dstRect.fnd()) / halfHeight - vPixel;

        // Resize the source vertices.
        float u0 = srcRect.Left / (float)textureWidth;
        // Texture and buffer sizes must be nonzero, or the divisions give infinite or NaN
        // coordinates.
        float v0 = srcRect.Top / (float)textureHeight;
        float u1 = srcRect.fnc() / (float)textureWidth;
        float v1 = srcRect.fnd() / (float)textureHeight;

        target[quadVertex + 0].Position           = new Vector3(x0, y0, 0);
        // The z component carries textureIndex, the texture layer, as a float.
        target[quadVertex + 0].TextureCoordinate  = new Vector3(u0, v0, textureIndex);

        target[quadVertex + 1].Position           = new Vector3(x1, y0, 0);
        target[quadVertex + 1].TextureCoordinate  = new Vector3(u1, v0, textureIndex);

        target[quadVertex + 2].Position           = new Vector3(x1, y1, 0);
        target[quadVertex + 2].TextureCoordinate  = new Vector3(u1, v1, textureIndex);

        target[quadVertex + 3].Position           = new Vector3(x0, y1, 0);
        target[quadVertex + 3].TextureCoordinate  = new Vector3(u0, v1, textureIndex);
    }

    /// <summary>
    /// Structure for our vertices.  This stores the position
    /// of a vertex as well as the texture coordinates
    /// and the texture index.
    /// </summary>
    public struct VertexPositionTextureIndex
    {

        #region Public Fields

        public Vector3 Position;
        public Vector3 TextureCoordinate;

        /// <summary>
        /// Offsets must follow the field order. TextureCoordinate starts 12 bytes in, after the
        /// three floats of Position, which makes SizeInBytes 24.
        /// </summary>
        public static VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3,
                VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) *3, VertexElementFormat.Vector3,
                VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };

        /// <summary>
        /// Number of bytes in the structure
        /// </summary>
        /// <remarks>
        /// Useful for declaring vertex strides
        /// </remarks>
        public static int SizeInBytes   { get { return Marshal.SizeOf(typeof(VertexPositionTextureIndex)); } }

        #endregion Public Fields
    }
}
