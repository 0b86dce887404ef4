/*
 * Draws textured rectangles as indexed triangle lists, turning pixel rectangles in a scene and in
 * a texture into clip-space positions and texture coordinates through the shared SetVertexBounds.
 * DynamicQuadBatch builds many quads once. Create fills every slot with a full-scene quad, lets a
 * configuration callback overwrite slots with AddQuad, and then uploads immutable vertex and index
 * buffers, after which the quads can only be drawn. StaticQuadBatch holds a single quad in a
 * dynamic vertex buffer, rebuilt on every Draw against the current viewport size. Both batches use
 * the static quadIndices pattern and vertexInputLayout, and draw with culling off and the None
 * depth-stencil state.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class ImageRenderer
{
    /// <summary>
    /// Two phases are tracked by isConfigured. Before the buffers exist, AddQuad may edit the
    /// CPU-side vertices and Draw throws. Afterwards the CPU arrays are released, AddQuad throws
    /// and Draw works. The constructor is private, so only Create builds a batch, and it keeps that
    /// order.
    /// </summary>
    public sealed class DynamicQuadBatch : System.IDisposable
    {
        private readonly SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice;
        private readonly int width;
        private readonly int height;
        private readonly int capacity;
        private bool isConfigured;

        private ImageRenderer.VertexPositionTextureIndex[] vertices;
        private SharpDX.Toolkit.Graphics.Buffer<ImageRenderer.VertexPositionTextureIndex> vertexBuffer;

        private int[] indices;
        private SharpDX.Toolkit.Graphics.Buffer<int> indexBuffer;

        private DynamicQuadBatch(SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice, int width, int height, int batchCapacity)
        {
            this.width = width;
            this.height = height;
            this.graphicsDevice = graphicsDevice;
            this.capacity = batchCapacity;

            // Each quad owns four consecutive vertices and one copy of the quadIndices pattern, so
            // a capacity of 10 needs 40 vertices and ten copies of the pattern.
            this.vertices = new ImageRenderer.VertexPositionTextureIndex[4 * batchCapacity];
            this.indices = new int[ImageRenderer.quadIndices.Length * batchCapacity];
        }

        public static ImageRenderer.DynamicQuadBatch Create(SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice, int width, int height, int batchCapacity, System.Action<ImageRenderer.DynamicQuadBatch> configuration)
        {
            var vertexBatch = new ImageRenderer.DynamicQuadBatch(graphicsDevice, width, height, batchCapacity);
            // Runs before the callback, so any slot the callback leaves alone still draws as a
            // default full-scene quad.
            vertexBatch.InitializeQuads();

            if (configuration != null)
            {
                configuration(vertexBatch);
            }

            // Uploading last freezes whatever the callback wrote; the buffers are immutable, so
            // later changes need a new batch.
            vertexBatch.CreateBuffers();

            return vertexBatch;
        }

        private void InitializeQuads()
        {
            // Fill overall in indexes
            for (var i = 0; i < this.capacity; i++)
            {
                for (int j = 0; j < ImageRenderer.quadIndices.Length; j++)
                {
                    // Offsets the pattern by four vertices per quad; for quad 2, every entry of
                    // quadIndices gets 8 added and points into vertices 8 to 11.
                    this.indices[i * ImageRenderer.quadIndices.Length + j] = i * 4 + ImageRenderer.quadIndices[j];
                }

                // The same rectangle is used as both scene and texture bounds, and the texture
                // size equals the scene size. The first vertex therefore sits at clip-space (-1,
                // 1) with texture coordinate (0, 0).
                var fullBound = new PixelRectangle(0f, 0f, (float)this.width, (float)this.height);
                this.AddQuad(this.width, this.height, fullBound, fullBound, i);
            }
        }

        private void CreateBuffers()
        {
            this.vertexBuffer = BufferFactory.twz<ImageRenderer.VertexPositionTextureIndex>(this.graphicsDevice, this.vertices, SharpDX.Direct3D11.ResourceUsage.Immutable);
            this.indexBuffer = BufferFactory.txa<int>(this.graphicsDevice, this.indices, SharpDX.Direct3D11.ResourceUsage.Immutable);

            // The CPU copies are dropped because the immutable buffers cannot be rewritten.
            this.vertices = null;
            this.indices = null;
            this.isConfigured = true;
        }

        public void Dispose()
        {
            if (this.vertexBuffer != null)
                this.vertexBuffer.Dispose();

            if (this.indexBuffer != null)
                this.indexBuffer.Dispose();
        }

        public int GetQuadCount()
        {
            return this.capacity;
        }

        public void AddQuad(int textureWidth, int textureHeight, SharpDX.Rectangle sceneSourceBounds, SharpDX.Rectangle textureBounds, int index)
        {
            this.AddQuad(textureWidth, textureHeight, new PixelRectangle(sceneSourceBounds), new PixelRectangle(textureBounds), index);
        }

        public void AddQuad(int textureWidth, int textureHeight, PixelRectangle sceneSourceBounds, PixelRectangle textureBounds, int index)
        {
            this.AddQuad(textureWidth, textureHeight, sceneSourceBounds, textureBounds, index, 0);
        }

        public void AddQuad(int textureWidth, int textureHeight, SharpDX.Rectangle sceneSourceBounds, SharpDX.Rectangle textureBounds, int index, int index3d)
        {
            this.AddQuad(textureWidth, textureHeight, new PixelRectangle(sceneSourceBounds), new PixelRectangle(textureBounds), index, index3d);
        }

        /// <summary>
        /// index picks the slot and must be below the capacity, or the write runs past the vertices
        /// array. index3d goes into the Z texture coordinate of all four vertices.
        /// </summary>
        public void AddQuad(int textureWidth, int textureHeight, PixelRectangle sceneSourceBounds, PixelRectangle textureBounds, int index, int index3d)
        {
            if (this.isConfigured)
            {
                throw new System.InvalidOperationException(ResourceStrings.pxg(1111076582));
            }

            SetVertexBounds(this.vertices, index * 4, this.width, this.height, textureWidth, textureHeight, sceneSourceBounds, textureBounds, index3d);
        }

        public void Draw()
        {
            this.Draw(this.GetQuadCount());
        }

        /// <summary>
        /// Draws the first usedBatchCapacity quads, starting at slot 0.
        /// </summary>
        public void Draw(int usedBatchCapacity)
        {
            if (this.isConfigured == false)
                throw new InvalidOperationException(ResourceStrings.pxg(1111076515));

            this.graphicsDevice.SetRasterizerState(this.graphicsDevice.RasterizerStates.CullNone);
            this.graphicsDevice.SetDepthStencilState(this.graphicsDevice.DepthStencilStates.None);
            this.graphicsDevice.SetVertexInputLayout(ImageRenderer.vertexInputLayout);

            this.graphicsDevice.SetVertexBuffer(this.vertexBuffer, 0);
            this.graphicsDevice.SetIndexBuffer(this.indexBuffer, true);

            // Works out to six indices per quad: 5 quads give 20, then 10 triangles, then 30
            // indices.
            var indexCount = usedBatchCapacity * 4;
            var triangleCount = indexCount / 2;
            var indexPerTriangles = triangleCount * 3;

            this.graphicsDevice.DrawIndexed(SharpDX.Toolkit.Graphics.PrimitiveType.TriangleList, indexPerTriangles, 0, 0);
        }

        /// <summary>
        /// Only pass 0 of the current technique is applied around the draw; with a null effect, the
        /// draw uses whatever device state is already set.
        /// </summary>
        public void Draw(SharpDX.Toolkit.Graphics.Effect effect)
        {
            if (effect != null)
            {
                effect.CurrentTechnique.Passes[0].Apply();
            }

            this.Draw();

            if (effect != null)
            {
                effect.CurrentTechnique.Passes[0].UnApply();
            }
        }
    }

    /// <summary>
    /// The scene size comes from the device viewport at draw time rather than being fixed at
    /// creation, so each call can place a different rectangle.
    /// </summary>
    public sealed class StaticQuadBatch : System.IDisposable
    {
        private readonly SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice;
        private readonly ImageRenderer.VertexPositionTextureIndex[] vertices;
        private readonly SharpDX.Toolkit.Graphics.Buffer<ImageRenderer.VertexPositionTextureIndex> vertexBuffer;
        private readonly SharpDX.Toolkit.Graphics.Buffer<int> indexBuffer;

        private StaticQuadBatch(SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.vertices = new ImageRenderer.VertexPositionTextureIndex[4];

            // Dynamic usage lets Draw overwrite the four vertices on each call; the index buffer
            // never changes.
            this.vertexBuffer = BufferFactory.twz<ImageRenderer.VertexPositionTextureIndex>(graphicsDevice, this.vertices, SharpDX.Direct3D11.ResourceUsage.Dynamic);
            this.indexBuffer = BufferFactory.txa<int>(graphicsDevice, ImageRenderer.quadIndices, SharpDX.Direct3D11.ResourceUsage.Immutable);
        }

        public static ImageRenderer.StaticQuadBatch Create(SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice)
        {
            var vertexBatch = new ImageRenderer.StaticQuadBatch(graphicsDevice);

            return vertexBatch;
        }

        public void Dispose()
        {
            if (this.vertexBuffer != null)
                this.vertexBuffer.Dispose();

            if (this.indexBuffer != null)
                this.indexBuffer.Dispose();
        }

        public void Draw(SharpDX.Toolkit.Graphics.Effect effect, int textureWidth, int textureHeight, SharpDX.Rectangle sceneSourceBounds, SharpDX.Rectangle textureBounds)
        {
            this.Draw(effect, textureWidth, textureHeight, new PixelRectangle(sceneSourceBounds), new PixelRectangle(textureBounds));
        }

        public void Draw(SharpDX.Toolkit.Graphics.Effect effect, int textureWidth, int textureHeight, PixelRectangle sceneSourceBounds, PixelRectangle textureBounds)
        {
            if (effect != null)
            {
                effect.CurrentTechnique.Passes[0].Apply();
            }

            this.Draw(textureWidth, textureHeight, sceneSourceBounds, textureBounds);

            if (effect != null)
            {
                effect.CurrentTechnique.Passes[0].UnApply();
            }
        }

        public void Draw(int textureWidth, int textureHeight, PixelRectangle sceneSourceBounds, PixelRectangle textureBounds)
        {
            ImageRenderer.SetVertexBounds(this.vertices, 0, this.graphicsDevice.Viewport.Width, this.graphicsDevice.Viewport.Height, textureWidth, textureHeight, sceneSourceBounds, textureBounds, 0);
            // Discard gives a fresh buffer region, so writing this quad does not wait on a draw
            // that still uses the previous one.
            this.vertexBuffer.SetData(this.vertices, 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);

            this.graphicsDevice.SetRasterizerState(this.graphicsDevice.RasterizerStates.CullNone);
            this.graphicsDevice.SetDepthStencilState(this.graphicsDevice.DepthStencilStates.None);
            this.graphicsDevice.SetVertexInputLayout(ImageRenderer.vertexInputLayout);

            this.graphicsDevice.SetVertexBuffer(this.vertexBuffer, 0);
            this.graphicsDevice.SetIndexBuffer(this.indexBuffer, true);

            this.graphicsDevice.DrawIndexed(SharpDX.Toolkit.Graphics.PrimitiveType.TriangleList, 2 * 3, 0, 0);
        }
    }

    private static readonly SharpDX.Toolkit.Graphics.VertexInputLayout vertexInputLayout;
    /// <summary>
    /// Index pattern for one quad's four vertices; the dynamic batch repeats it with an offset per
    /// quad, and the static batch binds it as is.
    /// </summary>
    private static readonly int[] quadIndices;

    /// <summary>
    /// 24-byte vertex: the position is at offset 0 and a three-component texture coordinate at
    /// offset 12, whose Z carries index3d.
    /// </summary>
    public struct VertexPositionTextureIndex
    {
        public SharpDX.Vector3 Position;
        public SharpDX.Vector3 TextureCoordinate;

        public static SharpDX.Toolkit.Graphics.VertexElement[] VertexElements = new[]
        {
            SharpDX.Toolkit.Graphics.VertexElement.Position<SharpDX.Vector3>(0, 0),
            SharpDX.Toolkit.Graphics.VertexElement.TextureCoordinate<SharpDX.Vector3>(0, 12)
        };

        public static int SizeInBytes
        {
            get { return System.Runtime.InteropServices.Marshal.SizeOf(typeof(ImageRenderer.VertexPositionTextureIndex)); }
        }
    }

    /// <summary>
    /// Writes one quad into vertices[from] to vertices[from + 3], with corners in the order
    /// (x1,y1), (x2,y1), (x2,y2), (x1,y2). x2 and y2 come from what xbt() and xbu() return.
    /// </summary>
    private static void SetVertexBounds(ImageRenderer.VertexPositionTextureIndex[] vertices, int from, float width, float height, int textureWidth, int textureHeight, PixelRectangle sceneSourceBounds, PixelRectangle textureBounds,
        int index3d)
    {
        var half = width / 2.0f;
        var fullWidthHalf = (float)width / 2.0f;
        var fullHeightHalf = (float)height / 2.0f;
        var borderOffsetX = 0f;
        var borderOffsetY = 0f;
        // Maps pixels to clip space: x runs from -1 at 0 to +1 at width, and y is flipped so 0
        // maps to +1. With width 800, Left 200 gives (200 - 400) / 400 = -0.5. This is float
        // division, so a zero width or height yields infinity or NaN instead of an exception.
        var x1 = (float)(sceneSourceBounds.Left - half) / (float)fullWidthHalf + borderOffsetX;
        var y1 = ((float)fullHeightHalf - sceneSourceBounds.Top) / (float)fullHeightHalf - borderOffsetY;
        var x2 = (sceneSourceBounds.xbt() - half) / (float)fullWidthHalf + borderOffsetX;
        var y2 = ((float)fullHeightHalf - sceneSourceBounds.xbu()) / (float)fullHeightHalf - borderOffsetY;

        // Texture coordinates are fractions of the texture size: Left 256 in a 512-wide texture
        // gives 0.5.
        var uvX1 = (float)textureBounds.Left / textureWidth;
        var uvY1 = (float)textureBounds.Top / textureHeight;
        var uvX2 = (float)textureBounds.xbt() / textureWidth;
        var uvY2 = (float)textureBounds.xbu() / textureHeight;

        vertices[from].Position = new SharpDX.Vector3(x1, y1, 0.0f);
        vertices[from].TextureCoordinate = new SharpDX.Vector3(uvX1, uvY1, index3d);

        vertices[from + 1].Position = new SharpDX.Vector3(x2, y1, 0.0f);
        vertices[from + 1].TextureCoordinate = new SharpDX.Vector3(uvX2, uvY1, index3d);

        vertices[from + 2].Position = new SharpDX.Vector3(x2, y2, 0.0f);
        vertices[from + 2].TextureCoordinate = new SharpDX.Vector3(uvX2, uvY2, index3d);

        vertices[from + 3].Position = new SharpDX.Vector3(x1, y2, 0.0f);
        vertices[from + 3].TextureCoordinate = new SharpDX.Vector3(uvX1, uvY2, index3d);
    }
}
