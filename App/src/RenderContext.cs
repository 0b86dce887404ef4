/*
 * Turns pixel rectangles into textured quads drawn straight in clip space, sharing one static
 * vertex layout and one six-index pattern. FillQuad does the conversion. FullScreenQuad rewrites a
 * single quad into a dynamic buffer on every draw and measures it against the current viewport.
 * DepthStencilBuffer2 builds a fixed batch of quads against its own width and height, in a set
 * order. Create fills every sprite with a full-surface default and lets the setup callback call
 * SetSprite. End then uploads immutable buffers, after which SetSprite throws and Draw becomes
 * allowed. Both classes dispose their own buffers but not the device.
 */
using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using System.Runtime.InteropServices;

public sealed partial class RenderContext
{
    /// <summary>
    /// Sequential layout keeps Position at byte 0 and TextureCoordinate at byte 12, matching
    /// VertexElements, for 24 bytes per vertex; the texture coordinate's z carries a texture index.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionTextureIndex
    {
        #region Public Fields        
        public Vector3 Position;
        public Vector3 TextureCoordinate;
        #endregion
   
        #region Public Static Properties      
        public static VertexElement[] VertexElements = new[]
            {
                   VertexElement.Position<Vector3>(0, 0),
                   VertexElement.TextureCoordinate<Vector3>(0, 12)
            };
        public static int SizeInBytes
        {
            get
            {
                return Marshal.SizeOf(typeof(RenderContext.VertexPositionTextureIndex));
            }
        }
        #endregion
    }

    private static readonly VertexInputLayout vertexInputLayout;
    private static readonly int[] quadIndices;

    static RenderContext()
    {
        vertexInputLayout = VertexInputLayout.New(0, VertexPositionTextureIndex.VertexElements);
        // Two triangles over the clockwise corners that FillQuad writes.
        quadIndices = new[] { 0, 1, 2, 0, 2, 3 };
    }

    /// <summary>
    /// Maps a destination given in pixels of a viewportWidth × viewportHeight surface to clip
    /// space, flipping y so pixel row 0 becomes +1, and divides the source by the texture size to
    /// get 0..1 coordinates. For an 800 × 600 surface, a destination spanning 0..400 by 0..300
    /// gives x from -1 to 0 and y from 1 to 0. A source spanning 0..256 in a 512-pixel-wide texture
    /// gives u from 0 to 0.5. Writes four vertices starting at offset.
    /// </summary>
    private static void FillQuad(RenderContext.VertexPositionTextureIndex[] vertices, int offset, float viewportWidth, float viewportHeight, int textureWidth, int textureHeight, FloatRectangle destination, FloatRectangle source, int textureIndex)
    {
        float halfWidth = (float)viewportWidth / 2f;
        float halfHeight = (float)viewportHeight / 2f;
        float offsetX = 0f;
        float offsetY = 0f;
        float X = (float)(destination.Left - halfWidth) / (float)halfWidth + offsetX;
        float Y = (float)(halfHeight - destination.Top) / (float)halfHeight - offsetY;
        float X2 = (float)(destination.Right() - halfWidth) / (float)halfWidth + offsetX;
        float Y2 = (float)(halfHeight - destination.Bottom()) / (float)halfHeight - offsetY;
        float X3 = (float)source.Left / textureWidth;
        float Y3 = (float)source.Top / textureHeight;
        float X4 = (float)source.Right() / textureWidth;
        float Y4 = (float)source.Bottom() / textureHeight;
        // Corners go top-left, top-right, bottom-right, bottom-left, the order the shared index
        // pattern expects.
        vertices[offset].Position = new Vector3(X, Y, 0f);
        vertices[offset].TextureCoordinate = new Vector3(X3, Y3, textureIndex);
        vertices[offset + 1].Position = new Vector3(X2, Y, 0f);
        vertices[offset + 1].TextureCoordinate = new Vector3(X4, Y3, textureIndex);
        vertices[offset + 2].Position = new Vector3(X2, Y2, 0f);
        vertices[offset + 2].TextureCoordinate = new Vector3(X4, Y4, textureIndex);
        vertices[offset + 3].Position = new Vector3(X, Y2, 0f);
        vertices[offset + 3].TextureCoordinate = new Vector3(X3, Y4, textureIndex);
    }
  
    public sealed partial class FullScreenQuad : System.IDisposable
    {
        private readonly global::SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice;

        private readonly RenderContext.VertexPositionTextureIndex[] vertices;

        private readonly SharpDX.Toolkit.Graphics.Buffer<RenderContext.VertexPositionTextureIndex> vertexBuffer;

        private readonly Buffer<int> indexBuffer;

        private FullScreenQuad(SharpDX.Toolkit.Graphics.GraphicsDevice device)
        {
            this.graphicsDevice = device;
            // Holds one quad, rewritten before every draw.
            this.vertices = new RenderContext.VertexPositionTextureIndex[4];
            // Dynamic usage lets Draw replace the contents with Discard on each call.
            this.vertexBuffer = SharpDX.Toolkit.Graphics.Buffer.Vertex.New(device, this.vertices, SharpDX.Direct3D11.ResourceUsage.Dynamic);
            this.indexBuffer = SharpDX.Toolkit.Graphics.Buffer.Index.New(device, RenderContext.quadIndices, SharpDX.Direct3D11.ResourceUsage.Immutable);
        }

        public static RenderContext.FullScreenQuad Create(SharpDX.Toolkit.Graphics.GraphicsDevice device)
        {
            return new RenderContext.FullScreenQuad(device);
        }

        /// <summary>
        /// Only the buffers are disposed; the device belongs to the caller.
        /// </summary>
        public void Dispose()
        {
            this.vertexBuffer.Dispose();
            this.indexBuffer.Dispose();
        }

        public void Draw(Effect effect, int textureWidth, int textureHeight, Rectangle destination, Rectangle source)
        {
            this.Draw(effect, textureWidth, textureHeight, new FloatRectangle(destination), new FloatRectangle(source));
        }

        /// <summary>
        /// Pass 0 of the current technique is applied around the draw; with a null effect the quad
        /// draws with whatever shaders are already bound.
        /// </summary>
        public void Draw(Effect effect, int textureWidth, int textureHeight, FloatRectangle destination, FloatRectangle source)
        {
            if (effect != null)
            {
                effect.CurrentTechnique.Passes[0].Apply();
            }
            this.Draw(textureWidth, textureHeight, destination, source);
            if (effect != null)
            {
                effect.CurrentTechnique.Passes[0].UnApply(false);
            }
        }

        /// <summary>
        /// The destination is measured in pixels of the viewport as read at this call, so the same
        /// rectangle follows viewport size changes.
        /// </summary>
        public void Draw(int textureWidth, int textureHeight, FloatRectangle destination, FloatRectangle source)
        {
            RenderContext.FillQuad(this.vertices, 0, this.graphicsDevice.Viewport.Width, this.graphicsDevice.Viewport.Height, textureWidth, textureHeight, destination, source, 0);
            // Discard gives the buffer fresh storage, so the rewrite need not wait for the GPU to
            // finish the previous draw.
            this.vertexBuffer.SetData(this.vertices, 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);
            // Culling and depth testing are off, so the quad shows whatever its winding and
            // whatever depth is already written.
            this.graphicsDevice.SetRasterizerState(this.graphicsDevice.RasterizerStates.CullNone);
            this.graphicsDevice.SetDepthStencilState(this.graphicsDevice.DepthStencilStates.None, 0);
            this.graphicsDevice.SetVertexInputLayout(RenderContext.vertexInputLayout);
            this.graphicsDevice.SetVertexBuffer<RenderContext.VertexPositionTextureIndex>(this.vertexBuffer, 0);
            this.graphicsDevice.SetIndexBuffer(this.indexBuffer, true, 0);
            // Six indices make the quad's two triangles.
            this.graphicsDevice.DrawIndexed(SharpDX.Toolkit.Graphics.PrimitiveType.TriangleList, 6, 0, 0);
        }

    }

    public sealed partial class DepthStencilBuffer2 : System.IDisposable
    {
        private readonly global::SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice;
        /// <summary>
        /// Width and height form the pixel space for every sprite's destination, independent of the
        /// viewport, and set the size of each default sprite.
        /// </summary>
        private readonly int width;
        private readonly int height;
        private readonly int spriteCount;
        private bool ended;
        private VertexPositionTextureIndex[] vertices;
        private Buffer<RenderContext.VertexPositionTextureIndex> vertexBuffer;
        private int[] indices;
        private Buffer<int> indexBuffer;
        private DepthStencilBuffer2(global::SharpDX.Toolkit.Graphics.GraphicsDevice device, int width, int height, int count)
        {
            this.width = width;
            this.height = height;
            this.graphicsDevice = device;
            this.spriteCount = count;
            // Each sprite takes four vertices and six indices, kept in CPU arrays until End
            // uploads them.
            this.vertices = new RenderContext.VertexPositionTextureIndex[4 * count];
            this.indices = new int[RenderContext.quadIndices.Length * count];
        }

        /// <summary>
        /// If setup is null, the sprites keep their defaults. The returned object is already ended,
        /// so no sprite can change afterwards.
        /// </summary>
        public static RenderContext.DepthStencilBuffer2 Create(SharpDX.Toolkit.Graphics.GraphicsDevice device, int width, int height, int count, Action<RenderContext.DepthStencilBuffer2> setup)
        {
            var result = new RenderContext.DepthStencilBuffer2(device, width, height, count);
            result.Initialize();
            if (setup != null)
            {
                setup(result);
            }
            result.End();
            return result;
        }

        /// <summary>
        /// Sprite i uses the shared pattern shifted by 4i, so sprite 2 gets 8, 9, 10, 8, 10, 11.
        /// Each sprite starts as the whole width × height surface sampling the whole texture, which
        /// covers clip space -1..1 with uv 0..1 and texture index 0.
        /// </summary>
        private void Initialize()
        {
            for (int i = 0; i < this.spriteCount; i++)
            {
                int j;
                for (j = 0; j < RenderContext.quadIndices.Length; j++)
                {
                    this.indices[i * RenderContext.quadIndices.Length + j] = i * 4 + RenderContext.quadIndices[j];
                }
                FloatRectangle rect = new FloatRectangle(0f, 0f, width, height);
                this.SetSprite(this.width, this.height, rect, rect, i, 0);
            }
        }

        /// <summary>
        /// The buffers exist only after End, hence the null checks.
        /// </summary>
        public void Dispose()
        {
            if (this.vertexBuffer != null)
            {
                this.vertexBuffer.Dispose();
            }
            if (this.indexBuffer != null)
            {
                this.indexBuffer.Dispose();
            }
        }

        /// <summary>
        /// Uploads the sprites to immutable buffers; SetSprite throws from here on.
        /// </summary>
        private void End()
        {
            this.vertexBuffer = SharpDX.Toolkit.Graphics.Buffer.Vertex.New(this.graphicsDevice, this.vertices, SharpDX.Direct3D11.ResourceUsage.Immutable);
            this.indexBuffer = SharpDX.Toolkit.Graphics.Buffer.Index.New(this.graphicsDevice, this.indices, SharpDX.Direct3D11.ResourceUsage.Immutable);
            this.ended = true;
        }

        public int Count
        {
            get
            {
                return this.spriteCount;
            }
        }

        public void SetSprite(int textureWidth, int textureHeight, SharpDX.Rectangle destination, SharpDX.Rectangle source, int index)
        {
            this.SetSprite(textureWidth, textureHeight, new FloatRectangle(destination), new FloatRectangle(source), index);
        }

        public void SetSprite(int textureWidth, int textureHeight, FloatRectangle destination, FloatRectangle source, int index)
        {
            this.SetSprite(textureWidth, textureHeight, destination, source, index, 0);
        }

        public void SetSprite(int textureWidth, int textureHeight, SharpDX.Rectangle destination, SharpDX.Rectangle source, int index, int textureIndex)
        {
            this.SetSprite(textureWidth, textureHeight, new FloatRectangle(destination), new FloatRectangle(source), index, textureIndex);
        }

        /// <summary>
        /// Vertices start at index × 4, so an index at or past the sprite count runs off the array
        /// and throws; textureIndex lands in each vertex's texture-coordinate z.
        /// </summary>
        public void SetSprite(int textureWidth, int textureHeight, FloatRectangle destination, FloatRectangle source, int index, int textureIndex)
        {
                if (this.ended)
                {
                    throw new InvalidOperationException(ResourceStrings4.GetString(-194526413));
                }
                RenderContext.FillQuad(this.vertices, index * 4, this.width, this.height, textureWidth, textureHeight, destination, source, textureIndex);
        }

        public void Draw()
        {
            this.Draw(this.Count);
        }

        /// <summary>
        /// Draws the first count sprites from the start of the buffers.
        /// </summary>
        public void Draw(int count)
        {
            if (!this.ended)
            {
                throw new InvalidOperationException(ResourceStrings4.GetString(-194526352));
            }
            this.graphicsDevice.SetRasterizerState(this.graphicsDevice.RasterizerStates.CullNone);
            this.graphicsDevice.SetDepthStencilState(this.graphicsDevice.DepthStencilStates.None, 0);
            this.graphicsDevice.SetVertexInputLayout(RenderContext.vertexInputLayout);
            this.graphicsDevice.SetVertexBuffer<RenderContext.VertexPositionTextureIndex>(this.vertexBuffer, 0);
            this.graphicsDevice.SetIndexBuffer(this.indexBuffer, true, 0);
            // count × 4 / 2 is the triangle count, two per quad, and times three gives six indices
            // per sprite: count 3 gives 12 / 2 × 3 = 18. The integer division is exact because
            // count × 4 is always even.
            int indexCountPerDraw = count * 4 / 2 * 3;
            this.graphicsDevice.DrawIndexed(SharpDX.Toolkit.Graphics.PrimitiveType.TriangleList, indexCountPerDraw, 0, 0);
        }

        /// <summary>
        /// Applies and unapplies pass 0 around the draw, as FullScreenQuad does, and draws every
        /// sprite.
        /// </summary>
        public void Draw(Effect effect)
        {
            if (effect != null)
            {
                effect.CurrentTechnique.Passes[0].Apply();
            }
            this.Draw();
            if (effect != null)
            {
                effect.CurrentTechnique.Passes[0].UnApply(false);
            }
        }

    }
}
