using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Quads sit four vertices apart in one array. The SetQuad methods change only that array, and the
/// vertex buffer sees the changes after CreateBuffers runs again.
/// </summary>
public sealed class QuadBatch
{
    private int width;
    private int height;
    protected VertexPositionTextureIndex[] vertices;
    protected VertexBuffer vertexBuffer;
    protected int[] indices;
    protected IndexBuffer indexBuffer;
    protected GraphicsDevice graphicsDevice;
    protected VertexDeclaration vertexDeclaration;
    protected readonly int vertexStride;
    /// <summary>
    /// Two triangles per quad share the 1–3 diagonal. Vertex 0 is top-left, and the rest follow
    /// clockwise.
    /// </summary>
    private int[] quadIndices = new int[] { 0, 1, 3, 1, 2, 3 };

    public QuadBatch(GraphicsDevice device, int width, int height, int quadCount) {
        this.width = width;
        this.height = height;
        graphicsDevice = device;
        vertexStride = VertexPositionTextureIndex.SizeInBytes;
        vertexDeclaration = new VertexDeclaration(device, VertexPositionTextureIndex.VertexElements);
        vertices = new VertexPositionTextureIndex[4 * quadCount];
        indices = new int[quadIndices.Length * quadCount];
        for (int quad = 0; quad < quadCount; quad++) {
            // Quad q uses vertices 4q to 4q+3, so quad 2 gets indices 8, 9, 11, 9, 10, 11.
            for (int n = 0; n < quadIndices.Length; n++)
                indices[quad * quadIndices.Length + n] = quad * 4 + quadIndices[n];
            FloatRectangle full = new FloatRectangle(0f, 0f, (float)width, (float)height);
            // Each quad starts out covering the whole width by height area with texture
            // coordinates 0 to 1. The last argument picks the quad slot.
            SetQuad(width, height, full, full, quad);
        }
        CreateBuffers();
    }

    public int GetQuadCount() => vertices.Length / 4;

    /// <summary>
    /// With a null effect this draws with whatever shader state the device already holds. Only the
    /// first pass is run.
    /// </summary>
    public void Draw(Effect e) {
        if (e != null)e.Begin();
        if (e != null)e.CurrentTechnique.Passes[0].Begin();
        DrawAllQuads();
        if (e != null) {
            e.CurrentTechnique.Passes[0].End();
            e.End();
        }
    }

    public void DrawRegion(Effect e, int imageId, int atlasId, Rectangle r, Rectangle view) {
        DrawRegionCore(e, imageId, atlasId, new FloatRectangle(r),new FloatRectangle(view));
    }

    public void DrawRegionCore(Effect e, int imageId, int atlasId, FloatRectangle r, FloatRectangle view) {
        if (e != null)e.Begin();
        if (e != null)e.CurrentTechnique.Passes[0].Begin();
        DrawMapped(imageId, atlasId,r, view);
        if (e != null) {
            e.CurrentTechnique.Passes[0].End();
            e.End();
        }
    }

    public void DrawAllQuads() => DrawQuads(GetQuadCount());

    /// <summary>
    /// r must not exceed GetQuadCount(). Each quad is 4 vertices and 2 triangles, so r = 3 draws 6
    /// triangles over 12 vertices.
    /// </summary>
    public void DrawQuads(int r) {
        graphicsDevice.RenderState.CullMode = CullMode.None;
        graphicsDevice.RenderState.DepthBufferEnable = false;
        graphicsDevice.RenderState.MultiSampleAntiAlias = false;
        graphicsDevice.VertexDeclaration = vertexDeclaration;
        graphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, vertexStride);
        graphicsDevice.Indices = indexBuffer;
        int vertexCount = r * 4;
        int polyCount = vertexCount / 2;
        graphicsDevice.DrawIndexedPrimitives(global::Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,0, 0, vertexCount, 0, polyCount);
    }

    /// <summary>
    /// This maps the quad into a separate four-vertex array using the viewport size and draws
    /// straight from it, so the stored quads stay as they are.
    /// </summary>
    public void DrawMapped(int imageId, int atlasId, FloatRectangle r, FloatRectangle view) {
        Viewport viewport = graphicsDevice.Viewport;
        int width = viewport.Width;
        Viewport viewport2 = graphicsDevice.Viewport;
        VertexPositionTextureIndex[] userVertices = new VertexPositionTextureIndex[4];
        FillQuadVertices(userVertices, 0, width, viewport2.Height, imageId, atlasId, r, view, 0);
        // For rectangles with positive size the quad triangles wind clockwise on screen, so
        // culling counter-clockwise faces keeps them.
        graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        graphicsDevice.RenderState.DepthBufferEnable = false;
        graphicsDevice.RenderState.MultiSampleAntiAlias = false;
        graphicsDevice.VertexDeclaration = vertexDeclaration;
        int vertexCount = 4;
        int polyCount = vertexCount / 2;
        graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, userVertices, 0, vertexCount, quadIndices, 0, polyCount);
    }

    public void CreateBuffers() {
        if (vertexBuffer != null) vertexBuffer.Dispose();
        if (indexBuffer != null) indexBuffer.Dispose();
        vertexBuffer = new VertexBuffer(graphicsDevice, vertexStride * vertices.Length, BufferUsage.WriteOnly);
        vertexBuffer.SetData(vertices);
        // Size is in bytes, four per 32-bit index.
        indexBuffer = new IndexBuffer(graphicsDevice, (indices.Length * 4), BufferUsage.WriteOnly,IndexElementSize.ThirtyTwoBits);
        indexBuffer.SetData(indices);
    }

    public void SetQuadRects(int imageId, int atlasId, Rectangle r, Rectangle top, int atlasSize) => SetQuad(imageId, atlasId, new FloatRectangle(r), new FloatRectangle(top), atlasSize);

    public void SetQuad(int imageId, int atlasId, FloatRectangle r, FloatRectangle top, int atlasSize) => WriteQuadVertices(imageId, atlasId, r, top, atlasSize, 0);

    public void SetQuadRectsAt(int imageId, int atlasId, Rectangle r, Rectangle top, int atlasSize, int frame) => WriteQuadVertices(imageId, atlasId, new FloatRectangle(r), new FloatRectangle(top), atlasSize, frame);

    /// <summary>
    /// atlasSize acts as the quad slot here, so vertices start at atlasSize * 4.
    /// </summary>
    public void WriteQuadVertices(int imageId, int atlasId, FloatRectangle r, FloatRectangle top, int atlasSize, int frame) => FillQuadVertices(vertices,(atlasSize * 4), width, height,imageId, atlasId, r, top, frame);

    /// <summary>
    /// Maps a pixel rectangle to clip space with y up, shifted half a pixel left and up. With
    /// spriteWidth 640, Left 0 gives -1 - 1/640 = -1.0015625 and Right 640 gives 0.9984375. Texture
    /// coordinates are divided by imageId and atlasId, so a zero there gives infinite or NaN
    /// values. frame goes into the third texture coordinate.
    /// </summary>
    public static void FillQuadVertices(VertexPositionTextureIndex[] vertices, int i, int spriteWidth, int spriteHeight,int imageId, int atlasId, FloatRectangle spriteRect, FloatRectangle atlasRect, int frame) {
        float hspriteWidth = spriteWidth / 2f;
        float hspriteHeight = spriteHeight / 2f;
        float hpw = -0.5f / hspriteWidth;
        float hph = -0.5f / hspriteHeight;
        float p0x = ((spriteRect.Left - hspriteWidth) / hspriteWidth) + hpw;
        float p0y = ((hspriteHeight - spriteRect.Top) / hspriteHeight) - hph;
        float p1x = ((spriteRect.GetRight() - hspriteWidth) / hspriteWidth) + hpw;
        float p1y = ((hspriteHeight - spriteRect.GetBottom()) / hspriteHeight) - hph;
        float uv0x = atlasRect.Left / (float) imageId;
        float uv0y = atlasRect.Top / (float) atlasId;
        float uv1x = atlasRect.GetRight() / (float) imageId;
        float uv1y = atlasRect.GetBottom() / (float) atlasId;
        vertices[i].Position = new Vector3(p0x,p0y, 0f);
        vertices[i].TextureCoordinate = new Vector3(uv0x, uv0y, (float)frame);
        vertices[i + 1].Position = new Vector3(p1x,p0y, 0f);
        vertices[i + 1].TextureCoordinate = new Vector3(uv1x, uv0y, (float)frame);
        vertices[i + 2].Position = new Vector3(p1x,p1y, 0f);
        vertices[i + 2].TextureCoordinate = new Vector3(uv1x, uv1y, (float)frame);
        vertices[i + 3].Position = new Vector3(p0x,p1y, 0f);
        vertices[i + 3].TextureCoordinate = new Vector3(uv0x, uv1y, (float)frame);
    }

    public struct VertexPositionTextureIndex
    {
        public Vector3 Position;
        public Vector3 TextureCoordinate;
        /// <summary>
        /// Offsets 0 and 12 must follow the order of the two Vector3 fields, 24 bytes per vertex.
        /// </summary>
        public static VertexElement[] VertexElements = new[] {
            new VertexElement(0, (short)0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, (byte)0),
            new VertexElement(0, (short)12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, (byte)0)
        };

        public static int SizeInBytes => Marshal.SizeOf(typeof(VertexPositionTextureIndex));
    }
}
