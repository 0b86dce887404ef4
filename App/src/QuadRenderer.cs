/*
 * Draws textured quads given as pixel rectangles by turning each one into four clip-space vertices
 * whose texture coordinate also carries a texture array slice. The constructor fills a CPU-side
 * vertex array with one full-screen quad per slice, builds the matching index list and uploads
 * both through CreateBuffers. FillQuad and its variants then rewrite single quads in that array,
 * and the GPU buffers change only when CreateBuffers runs again. DrawQuads and DrawAllQuads draw
 * from those buffers, while DrawUserQuads builds one temporary quad sized against the viewport and
 * sends it without buffers; the Effect-taking methods wrap either path in pass 0 of the current
 * technique.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class QuadRenderer
{
    /// <summary>
    /// Pixel size that stored quads are measured against when converted to clip space;
    /// DrawUserQuads uses the viewport size instead.
    /// </summary>
    int deviceTextureWidth;
    int deviceTextureHeight;
    /// <summary>
    /// CPU copy of the quad corners, four per quad in the order top-left, top-right, bottom-right,
    /// bottom-left; edits here reach the GPU only through CreateBuffers.
    /// </summary>
    protected VertexPositionTextureIndex[] Vertices;
    protected VertexBuffer QuadVertexBuffer;
    /// <summary>
    /// Six indices per quad, each a pattern entry offset by the quad's first vertex; filled once in
    /// the constructor and not rewritten.
    /// </summary>
    protected int[] Indices;
    protected IndexBuffer QuadIndexBuffer;
    protected GraphicsDevice Device;
    protected VertexDeclaration VertexLayout;
    protected readonly int VertexStride;

    /// <summary>
    /// Two triangles over the four corners, (top-left, top-right, bottom-left) and (top-right,
    /// bottom-right, bottom-left), sharing the edge between vertices 1 and 3.
    /// </summary>
    int[] quadIndexPattern = new int[]
    {
        0,
        1,
        3,
        1,
        2,
        3
    };

    public QuadRenderer(GraphicsDevice graphicsDevice, int deviceTextureWidth, int deviceTextureHeight, int textureArrayLength)
    {
        this.deviceTextureWidth = deviceTextureWidth;
        this.deviceTextureHeight = deviceTextureHeight;
        Device = graphicsDevice;
        this.VertexStride = VertexPositionTextureIndex.SizeInBytes;
        VertexLayout = new VertexDeclaration(graphicsDevice, VertexPositionTextureIndex.VertexElements);
        // With textureArrayLength 3 this gives 12 vertices and 18 indices, and quad 2 uses indices
        // 8, 9, 11, 9, 10, 11.
        Vertices = new VertexPositionTextureIndex[4 * textureArrayLength];
        Indices = new int[quadIndexPattern.Length * textureArrayLength];
        for (int index = 0; index < textureArrayLength; ++index)
        {
            for (int k = 0; k < quadIndexPattern.Length; k++)
            {
                Indices[index * quadIndexPattern.Length + k] = index * 4 + quadIndexPattern[k];
            }
            // Source equals destination and the texture size equals the device size, so every
            // initial quad covers the whole target with texture coordinates 0 to 1 and slice 0.
            FloatRectangle rectangle = new FloatRectangle(0f, 0f, (float)deviceTextureWidth, (float)deviceTextureHeight);
            FillQuad(deviceTextureWidth, deviceTextureHeight, rectangle, rectangle, index);
        }
        // The buffers must exist before DrawQuads binds them.
        CreateBuffers();
    }

    public int GetQuadCount()
    {
        // Equals the textureArrayLength given to the constructor.
        return (this.Vertices).Length / 4;
    }

    public void DrawWithEffect(Effect effect)
    {
        // With a null effect the quads are drawn with whatever shader state the device already
        // has; SaveStateMode.None leaves any state the effect changes in place after End.
        if (effect != null)
        {
            effect.Begin(SaveStateMode.None);
            effect.CurrentTechnique.Passes[0].Begin();
        }
        DrawAllQuads();
        if (effect != null)
        {
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
    }

    public void DrawRegion(Effect effect, int textureWidth, int textureHeight, Rectangle sourceRectangle, Rectangle destinationRectangle)
    {
        DrawRegionWithEffect(effect, textureWidth, textureHeight, new FloatRectangle(sourceRectangle), new FloatRectangle(destinationRectangle));
    }

    public void DrawRegionWithEffect(Effect effect, int textureWidth, int textureHeight, FloatRectangle sourceRectangle, FloatRectangle destinationRectangle)
    {
        if (effect != null)
        {
            effect.Begin(SaveStateMode.None);
            effect.CurrentTechnique.Passes[0].Begin();
        }
        DrawUserQuads(textureWidth, textureHeight, sourceRectangle, destinationRectangle);
        if (effect != null)
        {
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
    }

    public void DrawAllQuads()
    {
        DrawQuads(GetQuadCount());
    }

    /// <summary>
    /// n must not exceed GetQuadCount, because the draw reads n*4 vertices and n*6 indices from the
    /// start of the buffers; for n = 3 that is 12 vertices and 6 triangles.
    /// </summary>
    public void DrawQuads(int n)
    {
        // Culling is off here, so the winding of the stored quads does not matter.
        Device.RenderState.CullMode = CullMode.None;
        Device.RenderState.DepthBufferEnable = false;
        Device.RenderState.MultiSampleAntiAlias = false;

        Device.VertexDeclaration = VertexLayout;
        // Binds the buffers from the latest CreateBuffers call, so FillQuad edits made since then
        // are not drawn.
        Device.Vertices[0].SetSource(QuadVertexBuffer, 0, this.VertexStride);
        Device.Indices = QuadIndexBuffer;

        // how many vertices
        int iVertexCount = n * 4;
        // how many triangles are we going to draw
        int iPrimitiveCount = iVertexCount / 2;     // (n_textures * 4) / 2 because a square is 2 triangles

        // draw the primitives
        Device.DrawIndexedPrimitives(
            PrimitiveType.TriangleList,
            0,
            0,
            iVertexCount,
            0,
            iPrimitiveCount);
    }

    public void DrawUserQuads(int textureWidth, int textureHeight, FloatRectangle sourceRectangle, FloatRectangle destinationRectangle)
    {
        // Destination pixels are measured against the current viewport size, not
        // deviceTextureWidth and deviceTextureHeight.
        Viewport viewport = Device.Viewport;
        // The corners go into a separate four-vertex array, so the stored quads stay as they are.
        VertexPositionTextureIndex[] userVertices = new VertexPositionTextureIndex[4];
        WriteQuadVertices(userVertices, 0, viewport.Width, Device.Viewport.Height, textureWidth, textureHeight, sourceRectangle, destinationRectangle, 0);

        // Unlike DrawQuads, counter-clockwise faces are culled, so the winding of quadIndexPattern
        // decides whether this quad shows.
        Device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        Device.RenderState.DepthBufferEnable = false;
        Device.RenderState.MultiSampleAntiAlias = false;

        Device.VertexDeclaration = VertexLayout;
        int iVertexCount = 4;
        int iPrimitiveCount = iVertexCount / 2;
        // Vertices and indices are sent from memory on each call; quadIndexPattern only refers to
        // indices 0 to 3, which fit the four-vertex array.
        Device.DrawUserIndexedPrimitives<VertexPositionTextureIndex>(
            PrimitiveType.TriangleList,
            userVertices,
            0,
            iVertexCount,
            this.quadIndexPattern,
            0,
            iPrimitiveCount);
    }

    public void CreateBuffers()
    {
        // Disposing the earlier buffers first lets this be called again after FillQuad edits.
        if (QuadVertexBuffer != null)
            QuadVertexBuffer.Dispose();
        if (QuadIndexBuffer != null)
            QuadIndexBuffer.Dispose();
        QuadVertexBuffer = new VertexBuffer(Device, VertexStride * Vertices.Length, BufferUsage.WriteOnly);
        QuadVertexBuffer.SetData<VertexPositionTextureIndex>(Vertices);

        // Each 32-bit index takes 4 bytes.
        QuadIndexBuffer = new IndexBuffer(Device, 4 * Indices.Length, BufferUsage.WriteOnly, IndexElementSize.ThirtyTwoBits);
        QuadIndexBuffer.SetData<int>(Indices);
    }

    public void FillQuadFromRectangle(int textureWidth, int textureHeight, Rectangle sourceRectangle, Rectangle destinationRectangle, int fullArrayIndex)
    {
        FillQuad(textureWidth, textureHeight, new FloatRectangle(sourceRectangle), new FloatRectangle(destinationRectangle), fullArrayIndex);
    }

    public void FillQuad(int textureWidth, int textureHeight, FloatRectangle sourceRectangle, FloatRectangle destinationRectangle, int fullArrayIndex)
    {
        FillQuadVertices(textureWidth, textureHeight, sourceRectangle, destinationRectangle, fullArrayIndex, 0);
    }

    public void FillTexturedQuadFromRectangle(int textureWidth, int textureHeight, Rectangle sourceRectangle, Rectangle destinationRectangle, int fullArrayIndex, int textureArrayIndex)
    {
        FillQuadVertices(textureWidth, textureHeight, new FloatRectangle(sourceRectangle), new FloatRectangle(destinationRectangle), fullArrayIndex, textureArrayIndex);
    }

    public void FillQuadVertices(int textureWidth, int textureHeight, FloatRectangle sourceRectangle, FloatRectangle destinationRectangle, int fullArrayIndex, int textureArrayIndex)
    {
        // Quad k owns vertices 4k to 4k+3; a fullArrayIndex at or beyond GetQuadCount makes the
        // write throw IndexOutOfRangeException.
        int index = fullArrayIndex * 4;
        WriteQuadVertices(Vertices, index, deviceTextureWidth, deviceTextureHeight, textureWidth, textureHeight, sourceRectangle, destinationRectangle, textureArrayIndex);
    }

    /// <summary>
    /// Destination pixels become clip space with x growing right and y flipped to grow up; source
    /// pixels become normalized texture coordinates. Writes four consecutive entries starting at
    /// index.
    /// </summary>
    public static void WriteQuadVertices(VertexPositionTextureIndex[] vertices, int index, int deviceTextureWidth, int deviceTextureHeight,
        int textureWidth, int textureHeight, FloatRectangle sourceRectangle, FloatRectangle destinationRectangle, int textureArrayIndex)
    {
        float deviceTextureHalfWidth = deviceTextureWidth / 2f;
        float deviceTextureHalfHeight = deviceTextureHeight / 2f;

        // ox = -1/width shifts every corner half a pixel left, and subtracting oy later shifts it
        // half a pixel up.
        float ox = -.5f / deviceTextureHalfWidth;
        float oy = -.5f / deviceTextureHalfHeight;

        // With an 800x600 target and a destination at 0,0 sized 800x600: dX = -1 - 0.00125 =
        // -1.00125, dWidth = 0.99875, dY = 1 + 1/600 ≈ 1.00167, dHeight ≈ -0.99833. dWidth and
        // dHeight hold the right and bottom edges, not sizes.
        float dX = (destinationRectangle.Left - deviceTextureHalfWidth) / deviceTextureHalfWidth + ox;
        float dY = (deviceTextureHalfHeight - destinationRectangle.Top) / deviceTextureHalfHeight - oy;

        float dWidth =  (destinationRectangle.GetRight() - deviceTextureHalfWidth) / deviceTextureHalfWidth + ox;
        float dHeight = (deviceTextureHalfHeight - destinationRectangle.GetBottom()) / deviceTextureHalfHeight - oy;

        // A source Left of 64 in a 256-wide texture gives 0.25.
        float sX = sourceRectangle.Left / (float)textureWidth;
        float sY = sourceRectangle.Top / (float)textureHeight;

        float sWidth =  sourceRectangle.GetRight() / (float)textureWidth;
        float sHeight = sourceRectangle.GetBottom() / (float)textureHeight;

        // Top-left.
        vertices[index].Position = new Vector3(dX, dY, 0);
        // The third component carries textureArrayIndex as a float.
        vertices[index].TextureCoordinate = new Vector3(sX, sY, (float)textureArrayIndex);

        // Top-right.
        vertices[index + 1].Position = new Vector3(dWidth, dY, 0);
        vertices[index + 1].TextureCoordinate = new Vector3(sWidth, sY, (float)textureArrayIndex);

        // Bottom-right.
        vertices[index + 2].Position = new Vector3(dWidth, dHeight, 0);
        vertices[index + 2].TextureCoordinate = new Vector3(sWidth, sHeight, (float)textureArrayIndex);

        // Bottom-left.
        vertices[index + 3].Position = new Vector3(dX, dHeight, 0);
        vertices[index + 3].TextureCoordinate = new Vector3(sX, sHeight, (float)textureArrayIndex);
    }

    /// <summary>
    /// Matches the two elements declared in VertexElements: a three-float position and a
    /// three-float texture coordinate.
    /// </summary>
    public struct VertexPositionTextureIndex
    {
        public Vector3 Position;
        public Vector3 TextureCoordinate;
        public static VertexElement[] VertexElements;

        /// <summary>
        /// Both elements read stream 0, and the texture coordinate starts at byte 12, right after
        /// the three-float position.
        /// </summary>
        static VertexPositionTextureIndex() => VertexElements = new VertexElement[2]
        {
            new VertexElement((short) 0, (short) 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, (byte) 0),
            new VertexElement((short) 0, (short) 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, (byte) 0)
        };

        public static int SizeInBytes
        {
            // For two Vector3 fields this is 24 bytes, used as the stream stride and to size the
            // vertex buffer.
            get => Marshal.SizeOf(typeof(VertexPositionTextureIndex));
        }
    }
}
