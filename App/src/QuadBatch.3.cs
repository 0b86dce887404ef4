using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

/// <summary>
/// A batch of screen quads.
/// </summary>
public sealed class QuadBatch
{
    #region Instance Variables
    private int width;
    private int height;
    /// <summary>
    /// Two triangles per quad over corners 0 to 3, written in the order left-top, right-top,
    /// right-bottom, left-bottom. Both triangles wind clockwise on screen, so they survive
    /// counter-clockwise culling.
    /// </summary>
    private int[] quadIndices = new[] { 0, 1, 3, 1, 2, 3 };
    protected VertexPositionTextureIndex[] vertices;
    protected VertexBuffer vertexBuffer;
    protected int[] indices;
    protected IndexBuffer indexBuffer;
    protected GraphicsDevice graphicsDevice;
    protected VertexDeclaration vertexDeclaration;
    protected readonly int vertexStride;
    #endregion

    #region Constructor(s)
    /// <summary>
    /// Initializes a new instance of the <see cref="QuadBatch"/> class.
    /// </summary>
    /// <param name="graphicsDevice">The graphics device.</param>
    /// <param name="width">The width is used to set the initial rectangle to draw.</param>
    /// <param name="height">The height is used to set the initial rectangle to draw.</param>
    /// <param name="count">The number of rectangles.</param>
    public QuadBatch(GraphicsDevice graphicsDevice, int width, int height, int count)
    {
        this.width = width;
        this.height = height;

        this.graphicsDevice = graphicsDevice;

        this.vertexStride = VertexPositionTextureIndex.SizeInBytes;
        this.vertexDeclaration = new VertexDeclaration(graphicsDevice, VertexPositionTextureIndex.VertexElements);
        // Four vertices per quad. GetQuadCount depends on this.
        this.vertices = new VertexPositionTextureIndex[count * 4];
        // Six indices per quad, two triangles of three.
        this.indices = new int[this.quadIndices.Length * count];

        for (int i = 0; i < count; i++)
        {
            for (int j = 0; j < this.quadIndices.Length; j++)
            {
                // Each quad's indices are offset by four vertices. For example, quad 2 gets 8, 9,
                // 11, 9, 10, 11.
                this.indices[i * this.quadIndices.Length + j] = i * 4 + this.quadIndices[j];
            }

            // The starting quad covers the whole width by height area. Passing width and height as
            // the divisors puts its texture coordinates in the range 0 to 1.
            FloatRectangle source = new FloatRectangle(0f, 0f, width, height);

            this.SetQuadVertices(width, height, source, source, i);
        }

        //creates the vertex and index bufferes which links to the verticies and indicies
        //which were set above

        //this should be only called once
        this.CreateBuffers();
    }
    #endregion

    #region Instance Method(s)
    /// <summary>
    /// Gets the quad count.
    /// </summary>
    /// <returns>Returns the quad count.</returns>
    public int GetQuadCount()
    {
        return this.vertices.Length / 4;
    }

    /// <summary>
    /// Draws the quad with optional effect enabled.
    /// </summary>
    /// <param name="effect">The effector to be applied before we draw.</param>
    public void DrawWithEffect(Effect effect)
    {
        if (effect != null)
        {
            // Only the first pass of the current technique wraps the draw. Any further passes are
            // not applied.
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
        }

        this.DrawAllQuads();

        if (effect != null)
        {
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
    }

    /// <summary>
    /// Does the quad/rectangle drawing, but first set the effect.
    /// </summary>
    /// <param name="effect">The effect.</param>
    /// <param name="destinationX">The destination x position of the rectangle we want to draw.</param>
    /// <param name="destinationY">The destination y position of the the rectangle we want to draw.</param>
    /// <param name="sourceRectangle">The rectangle used to select a rectangle to draw.</param>
    /// <param name="destinationRectangle">The rectangle used to select a rectangle to draw.</param>
    public void DrawRectsWithEffect(Effect effect, int destinationX, int destinationY, Microsoft.Xna.Framework.Rectangle sourceRectangle, Microsoft.Xna.Framework.Rectangle destinationRectangle)
    {
        this.DrawFloatRectsWithEffect(effect, destinationX, destinationY, new FloatRectangle(sourceRectangle), new FloatRectangle(destinationRectangle));
    }

    /// <summary>
    /// Does the drawing of a specific quad/rectangle, but first sets the effect if an effect was provided.
    /// </summary>
    /// <param name="effect">The effect to apply, provide null for no effect.</param>
    /// <param name="destinationX">The rectangles destination x value.</param>
    /// <param name="destinationY">The rectangles destination y value.</param>
    /// <param name="sourceRectangle">The source rectangle.</param>
    /// <param name="destinationRectangle">The destination rectangle.</param>
    public void DrawFloatRectsWithEffect(Effect effect, int destinationX, int destinationY, FloatRectangle sourceRectangle, FloatRectangle destinationRectangle)
    {
        if (effect != null)
        {
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
        }

        this.DrawUserIndexedQuads(destinationX, destinationY, sourceRectangle, destinationRectangle);

        if (effect != null)
        {
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
    }

    public void DrawAllQuads()
    {
        this.DrawQuads(this.GetQuadCount());
    }

    /// <summary>
    /// Draws the given number of quads to the GraphicsDevice.
    /// </summary>
    /// <param name="numQuads">The number Quads.</param>
    public void DrawQuads(int numQuads)
    {
        // Set State
        this.graphicsDevice.RenderState.CullMode = CullMode.None;
        this.graphicsDevice.RenderState.DepthBufferEnable = false;
        this.graphicsDevice.RenderState.MultiSampleAntiAlias = false;

        // Set Streams
        this.graphicsDevice.VertexDeclaration = this.vertexDeclaration;
        // The stride comes from Marshal.SizeOf of two Vector3 fields, so it is 24 bytes per
        // vertex.
        this.graphicsDevice.Vertices[0].SetSource(this.vertexBuffer, 0, this.vertexStride);
        this.graphicsDevice.Indices = this.indexBuffer;

        int numVertices = numQuads * 4;
        // Two triangles per quad. For example, 3 quads give 12 vertices and 6 triangles. numQuads
        // must not exceed GetQuadCount.
        int primitiveCount = numVertices / 2;  // two triangles per quad

        // Draw the quad
        this.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVertices, 0, primitiveCount);
    }

    /// <summary>
    /// Draws the specified quad.
    /// </summary>
    /// <param name="destinationX">Destination X position.</param>
    /// <param name="destinationY">Destination Y position.</param>
    /// <param name="sourceRectangle">The source rectangle.</param>
    /// <param name="destinationRectangle">The destination rectangle.</param>
    public void DrawUserIndexedQuads(int destinationX, int destinationY, FloatRectangle sourceRectangle, FloatRectangle destinationRectangle)
    {
        // The corners go into a separate four-vertex array, so the stored quads stay as they are.
        // They are mapped by the viewport size, not the width and height given at construction.
        VertexPositionTextureIndex[] userVertices = new VertexPositionTextureIndex[4];
        this.WriteQuadVertices(userVertices, 0, this.graphicsDevice.Viewport.Width, this.graphicsDevice.Viewport.Height,
            destinationX, destinationY, sourceRectangle, destinationRectangle, 0);  // the 0 is the texture index

        // Set Rendering States
        this.graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        this.graphicsDevice.RenderState.DepthBufferEnable = false;
        this.graphicsDevice.RenderState.MultiSampleAntiAlias = false;

        // Setup Declaration
        this.graphicsDevice.VertexDeclaration = this.vertexDeclaration;

        // Now draw the 2 tris of our quad
        int numVertices = 4;
        int primitiveCount = numVertices / 2;  // two triangles per quad
        // This draws straight from the array with quadIndices, so it needs neither the vertex nor
        // the index buffer.
        this.graphicsDevice.DrawUserIndexedPrimitives<VertexPositionTextureIndex>(PrimitiveType.TriangleList, userVertices, 0, numVertices, this.quadIndices, 0, primitiveCount);
    }

    /// <summary>
    /// Initializes the vertex and index buffers.
    /// </summary>
    public void CreateBuffers()
    {
        if (this.vertexBuffer != null)
            this.vertexBuffer.Dispose();
        if (this.indexBuffer != null)
            this.indexBuffer.Dispose();

        // Size in bytes is stride times vertex count. For example, 2 quads give 8 × 24 = 192
        // bytes.
        this.vertexBuffer = new VertexBuffer(this.graphicsDevice, this.vertexStride * this.vertices.Length, BufferUsage.WriteOnly);
        this.vertexBuffer.SetData(this.vertices);

        // Indices are int, so the element size must be 32 bits, at 4 bytes each.
        this.indexBuffer = new IndexBuffer(this.graphicsDevice, sizeof(int) * this.indices.Length, BufferUsage.WriteOnly, IndexElementSize.ThirtyTwoBits);
        this.indexBuffer.SetData(this.indices);
    }

    public void SetQuadVerticesFromRects(int destinationX, int destinationY, Microsoft.Xna.Framework.Rectangle sourceRectangle, Microsoft.Xna.Framework.Rectangle destinationRectangle, int cIndex)
    {
        this.SetQuadVertices(destinationX, destinationY, new FloatRectangle(sourceRectangle), new FloatRectangle(destinationRectangle), cIndex);
    }

    /// <summary>
    /// Quickly sets the shape of a specific quad
    /// </summary>
    /// <param name="destinationX">Destination X position.</param>
    /// <param name="destinationY">Destination Y position.</param>
    /// <param name="sourceRectangle">The source rectangle.</param>
    /// <param name="destinationRectangle">The destination rectangle.</param>
    /// <param name="cIndex">Index of the rectangle to be set.</param>
    public void SetQuadVertices(int destinationX, int destinationY, FloatRectangle sourceRectangle, FloatRectangle destinationRectangle, int cIndex)
    {
        this.FillQuadVertices(destinationX, destinationY, sourceRectangle, destinationRectangle, cIndex, 0);
    }

    public void SetQuadVerticesWithOffset(int destinationX, int destinationY, Microsoft.Xna.Framework.Rectangle sourceRectangle, Microsoft.Xna.Framework.Rectangle destinationRectangle, int cIndex, int paddding)
    {
        this.FillQuadVertices(destinationX, destinationY, new FloatRectangle(sourceRectangle), new FloatRectangle(destinationRectangle), cIndex, paddding);
    }

    public void FillQuadVertices(int destinationX, int destinationY, FloatRectangle sourceRectangle, FloatRectangle destinationRectangle, int cIndex, int padding)
    {
        VertexPositionTextureIndex[] quadVertices = this.vertices;
        int targetIndex = cIndex * 4;
        // The value passed as padding ends up as the third texture coordinate of all four
        // vertices.
        WriteQuadVertices(quadVertices, targetIndex, this.width, this.height, destinationX, destinationY, sourceRectangle, destinationRectangle, padding);
    }

    /// <summary>
    /// Updates the specified index in vertex array with the vertex information for a quad.
    /// The first rectangle gives the position on screen, the second one the texture coordinates.
    /// </summary>
    /// <param name="verts">The array or Rectangles .</param>
    /// <param name="targetIndex">The starting index of this specific Rectangle data within the verts array.</param>
    /// <param name="width">The initial projection width.</param>
    /// <param name="height">The initial projection height.</param>
    /// <param name="destinationX">The width the texture coordinates are divided by.</param>
    /// <param name="destinationY">The height the texture coordinates are divided by.</param>
    /// <param name="sourceRectangle">The rectangle giving the position on screen.</param>
    /// <param name="destinationRectangle">The rectangle giving the texture coordinates.</param>
    /// <param name="cIndex">Index of the texture in a 3D texture, the default is texture 0.</param>
    public static void WriteQuadVertices(VertexPositionTextureIndex[] verts, int targetIndex, int width, int height,
        int destinationX, int destinationY, FloatRectangle sourceRectangle, FloatRectangle destinationRectangle, int cIndex)
    {
        // Pixel positions are mapped to the range -1 to 1 around the screen centre. For width 640,
        // half is 320, so x = 0 becomes -1 and x = 640 becomes 1.
        float halfWidthOfScreen = width / 2f;
        float halfHeightOfScreen = height / 2f;

        // Map for half pixel offsetting
        float halfPixelX = -0.5f / halfWidthOfScreen;
        // Half a pixel in clip units. For width 640, that is -0.5 / 320 = -0.0015625. Every corner
        // moves half a pixel left and up.
        float halfPixelY = -0.5f / halfHeightOfScreen;

        // move the origin of our coordinate system from the top-left of the window (virtual) to the center
        float leftX = (sourceRectangle.Left - halfWidthOfScreen) / halfWidthOfScreen + halfPixelX;
        // Screen y grows downward but clip y grows upward, hence the reversed subtraction. For
        // height 480 and Top 0, topY = 1 + 0.5 / 240.
        float topY = (halfHeightOfScreen - sourceRectangle.Top) / halfHeightOfScreen - halfPixelY;

        float rightX = (sourceRectangle.mpn() - halfWidthOfScreen) / halfWidthOfScreen + halfPixelX;
        float bottomY = (halfHeightOfScreen - sourceRectangle.mpo()) / halfHeightOfScreen - halfPixelY;

        // Texture coordinates are the second rectangle divided by destinationX and destinationY.
        // For example, Left 160 over 640 gives 0.25.
        float leftTexture = destinationRectangle.Left / destinationX;
        float topTexture = destinationRectangle.Top / destinationY;

        float rightTexture = destinationRectangle.mpn() / destinationX;
        float bottomTexture = destinationRectangle.mpo() / destinationY;

        // The corner order must match quadIndices. The third texture component carries cIndex as
        // the texture layer.
        verts[targetIndex].Position = new Vector3(leftX, topY, 0.0f);
        verts[targetIndex].TextureCoordinate = new Vector3(leftTexture, topTexture, cIndex);

        verts[targetIndex + 1].Position = new Vector3(rightX, topY, 0.0f);
        verts[targetIndex + 1].TextureCoordinate = new Vector3(rightTexture, topTexture, cIndex);

        verts[targetIndex + 2].Position = new Vector3(rightX, bottomY, 0.0f);
        verts[targetIndex + 2].TextureCoordinate = new Vector3(rightTexture, bottomTexture, cIndex);

        verts[targetIndex + 3].Position = new Vector3(leftX, bottomY, 0.0f);
        verts[targetIndex + 3].TextureCoordinate = new Vector3(leftTexture, bottomTexture, cIndex);
    }
    #endregion

    public struct VertexPositionTextureIndex
    {
        #region Fields
        public Vector3 Position;
        public Vector3 TextureCoordinate;

        public static VertexElement[] VertexElements;
        #endregion

        #region Constructors(s)
        static VertexPositionTextureIndex()
        {
            // Both elements are on stream 0 at byte offsets 0 and 12. They must follow the field
            // order and sizes of Position and TextureCoordinate, because the stride is taken from
            // the struct layout.
            VertexElements = new VertexElement[] { new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                                                   new VertexElement(0, 3*sizeof(float), VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0), };
        }
        #endregion

        #region Properties
        /// <summary>
        /// The size of the Vertex in bytes.
        /// </summary>
        public static int SizeInBytes
        {
            get { return System.Runtime.InteropServices.Marshal.SizeOf(typeof(VertexPositionTextureIndex)); }
        }
        #endregion
    }
}
