using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using ResourceUsage = SharpDX.Direct3D11.ResourceUsage;

public sealed class QuadBuilder
{
	/// <summary>
	/// Builds a fixed set of textured quads once and then draws them from immutable GPU buffers.
	/// Quads can be changed only inside the callback given to Create, before the buffers are
	/// uploaded.
	/// </summary>
	public sealed class DynamicQuadBatch : IDisposable
	{
		private readonly GraphicsDevice graphicsDevice;

		/// <summary>
		/// Width and height act as the pixel space for every quad. They are passed to
		/// FillQuadVertices as the viewport size, so destination rectangles are measured in these
		/// units rather than in the device viewport.
		/// </summary>
		private readonly int width;

		private readonly int height;

		private readonly int capacity;

		private bool finished;

		private VertexPositionTextureIndex[] vertices;

		private Buffer<VertexPositionTextureIndex> vertexBuffer;

		private int[] indices;

		private Buffer<int> indexBuffer;

		/// <summary>
		/// Returns the allocated capacity, not the number of quads set through AddQuad, so Draw
		/// always renders every slot.
		/// </summary>
		public int Count => capacity;

		private DynamicQuadBatch(GraphicsDevice device, int textureWidth, int textureHeight, int maxImages)
		{
			width = textureWidth;
			height = textureHeight;
			graphicsDevice = device;
			capacity = maxImages;
			vertices = new VertexPositionTextureIndex[4 * maxImages];
			indices = new int[QuadIndices.Length * maxImages];
		}

		/// <summary>
		/// The steps must run in this order. Default quads are written first, then the callback may
		/// overwrite any slot, then the data is uploaded and sealed. AddQuad called after Create
		/// returns throws because finished is set.
		/// </summary>
		public static DynamicQuadBatch Create(GraphicsDevice device, int textureWidth, int textureHeight, int maxImages, Action<DynamicQuadBatch> batchAction = null)
		{
			DynamicQuadBatch spriteBatch = new DynamicQuadBatch(device, textureWidth, textureHeight, maxImages);
			spriteBatch.InitializeQuads();
			batchAction?.Invoke(spriteBatch);
			spriteBatch.CreateBuffers();
			return spriteBatch;
		}

		private void InitializeQuads()
		{
			for (int i = 0; i < capacity; i++)
			{
				for (int j = 0; j < QuadIndices.Length; j++)
				{
					// Each quad owns four consecutive vertices, so its index pattern is offset by
					// i*4. For example, quad 2 uses QuadIndices shifted to start at vertex 8.
					indices[i * QuadIndices.Length + j] = i * 4 + QuadIndices[j];
				}
				// Each slot starts as the whole texture stretched over the whole width by height
				// area, with texture coordinates from 0 to 1.
				FloatRectangle destinationRectangle = new FloatRectangle(0f, 0f, (float)width, (float)height);
				AddQuad(width, height, destinationRectangle, destinationRectangle, i);
			}
		}

		private void CreateBuffers()
		{
			vertexBuffer = ContentFactory.gmc(graphicsDevice, vertices, ResourceUsage.Immutable);
			indexBuffer = ContentFactory.gmd(graphicsDevice, indices, ResourceUsage.Immutable);
			// The CPU copies are released once uploaded. This is why AddQuad is blocked after this
			// point: it would write into a null array.
			vertices = null;
			indices = null;
			finished = true;
		}

		public void Dispose()
		{
			// These checks allow Dispose to run even if the buffers were never assigned.
			if (vertexBuffer != null)
			{
				vertexBuffer.Dispose();
			}
			if (indexBuffer != null)
			{
				indexBuffer.Dispose();
			}
		}

		public void AddQuad(int sourceWidth, int sourceHeight, Rectangle destinationRectangle, Rectangle sourceRectangle, int imageIndex)
		{
			AddQuad(sourceWidth, sourceHeight, new FloatRectangle(destinationRectangle), new FloatRectangle(sourceRectangle), imageIndex);
		}

		public void AddQuad(int sourceWidth, int sourceHeight, FloatRectangle destinationRectangle, FloatRectangle sourceRectangle, int imageIndex)
		{
			AddQuad(sourceWidth, sourceHeight, destinationRectangle, sourceRectangle, imageIndex, 0);
		}

		public void AddQuad(int sourceWidth, int sourceHeight, Rectangle destinationRectangle, Rectangle sourceRectangle, int imageIndex, int effect)
		{
			AddQuad(sourceWidth, sourceHeight, new FloatRectangle(destinationRectangle), new FloatRectangle(sourceRectangle), imageIndex, effect);
		}

		public void AddQuad(int sourceWidth, int sourceHeight, FloatRectangle destinationRectangle, FloatRectangle sourceRectangle, int imageIndex, int effect)
		{
			if (finished)
			{
				throw new InvalidOperationException(StringTable.dmm(-271399706));
			}
			// The slot's four vertices start at imageIndex*4. An imageIndex outside 0..capacity-1
			// makes the array write throw IndexOutOfRangeException.
			FillQuadVertices(vertices, imageIndex * 4, width, height, sourceWidth, sourceHeight, destinationRectangle, sourceRectangle, effect);
		}

		public void Draw()
		{
			DrawQuads(Count);
		}

		public void DrawQuads(int count)
		{
			if (!finished)
			{
				throw new InvalidOperationException(StringTable.dmm(-271399771));
			}
			graphicsDevice.SetRasterizerState(graphicsDevice.RasterizerStates.CullNone);
			graphicsDevice.SetDepthStencilState(graphicsDevice.DepthStencilStates.None);
			graphicsDevice.SetVertexInputLayout(VertexLayout);
			graphicsDevice.SetVertexBuffer(vertexBuffer, 0);
			graphicsDevice.SetIndexBuffer(indexBuffer, true, 0);
			// Four vertices per quad form two triangles of three indices each, giving count*6. For
			// example, count 3 gives 12/2*3 = 18 indices. Because count*4 is always even, the
			// division is exact.
			int indexCount = count * 4 / 2 * 3;
			graphicsDevice.DrawIndexed(PrimitiveType.TriangleList, indexCount);
		}

		/// <summary>
		/// Only pass 0 of the current technique is applied. With a null effect, the quads draw with
		/// whatever shader state is already bound.
		/// </summary>
		public void Draw(Effect effect)
		{
			if (effect != null)
			{
				effect.CurrentTechnique.Passes[0].Apply();
			}
			Draw();
			if (effect != null)
			{
				effect.CurrentTechnique.Passes[0].UnApply();
			}
		}
	}

	/// <summary>
	/// Draws one quad per call. It rewrites a four-vertex dynamic buffer each time and reuses the
	/// shared index pattern directly as its index buffer.
	/// </summary>
	public sealed class SingleQuadBatch : IDisposable
	{
		private readonly GraphicsDevice graphicsDevice;

		private readonly VertexPositionTextureIndex[] vertices;

		private readonly Buffer<VertexPositionTextureIndex> vertexBuffer;

		private readonly Buffer<int> indexBuffer;

		private SingleQuadBatch(GraphicsDevice device)
		{
			graphicsDevice = device;
			vertices = new VertexPositionTextureIndex[4];
			vertexBuffer = ContentFactory.gmc(device, vertices, ResourceUsage.Dynamic);
			indexBuffer = ContentFactory.gmd(device, QuadIndices, ResourceUsage.Immutable);
		}

		public static SingleQuadBatch Create(GraphicsDevice device)
		{
			return new SingleQuadBatch(device);
		}

		public void Dispose()
		{
			vertexBuffer.Dispose();
			indexBuffer.Dispose();
		}

		public void Draw(Effect effect, int sourceWidth, int sourceHeight, Rectangle destinationRectangle, Rectangle sourceRectangle)
		{
			Draw(effect, sourceWidth, sourceHeight, new FloatRectangle(destinationRectangle), new FloatRectangle(sourceRectangle));
		}

		public void Draw(Effect effect, int sourceWidth, int sourceHeight, FloatRectangle destinationRectangle, FloatRectangle sourceRectangle)
		{
			if (effect != null)
			{
				effect.CurrentTechnique.Passes[0].Apply();
			}
			Draw(sourceWidth, sourceHeight, destinationRectangle, sourceRectangle);
			if (effect != null)
			{
				effect.CurrentTechnique.Passes[0].UnApply();
			}
		}

		public void Draw(int sourceWidth, int sourceHeight, FloatRectangle destinationRectangle, FloatRectangle sourceRectangle)
		{
			// Unlike the dynamic batch, positions are mapped against the device's current viewport
			// size. The effect value is always 0.
			FillQuadVertices(vertices, 0, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height, sourceWidth, sourceHeight, destinationRectangle, sourceRectangle, 0);
			// The upload must happen before DrawIndexed, or the previous call's quad would be
			// drawn.
			vertexBuffer.SetData(vertices);
			graphicsDevice.SetRasterizerState(graphicsDevice.RasterizerStates.CullNone);
			graphicsDevice.SetDepthStencilState(graphicsDevice.DepthStencilStates.None);
			graphicsDevice.SetVertexInputLayout(VertexLayout);
			graphicsDevice.SetVertexBuffer(vertexBuffer, 0);
			graphicsDevice.SetIndexBuffer(indexBuffer, true, 0);
			// Six indices draw the two triangles of the single quad.
			graphicsDevice.DrawIndexed(PrimitiveType.TriangleList, 6);
		}
	}

	/// <summary>
	/// The vertex holds a position and a three-component texture coordinate. Z of the texture
	/// coordinate carries the effect value passed to FillQuadVertices.
	/// </summary>
	public struct VertexPositionTextureIndex
	{
		public static int SizeInBytes => Marshal.SizeOf(typeof(VertexPositionTextureIndex));

		public Vector3 Position;

		public Vector3 TextureCoordinate;

		/// <summary>
		/// The texture coordinate starts at byte 12 because Position is a Vector3 of three 4-byte
		/// floats.
		/// </summary>
		public static VertexElement[] VertexElements = new VertexElement[2]
		{
			VertexElement.Position<Vector3>(0, 0),
			VertexElement.TextureCoordinate<Vector3>(0, 12)
		};
	}

	private static readonly VertexInputLayout VertexLayout;

	private static readonly int[] QuadIndices;

	/// <summary>
	/// Converts pixel rectangles to clip space and texture space and writes four vertices in order:
	/// top-left, top-right, bottom-right, bottom-left. A zero viewport or texture size makes the
	/// divisions produce infinity or NaN instead of throwing.
	/// </summary>
	private static void FillQuadVertices(VertexPositionTextureIndex[] vertices, int arrayIndex, float viewportWidth, float viewportHeight, int textureWidth, int textureHeight, FloatRectangle destinationRectangle, FloatRectangle sourceRectangle, int effect)
	{
		float viewportX = viewportWidth / 2f;
		float viewportY = viewportHeight / 2f;
		float fx = 0f;
		float fy = 0f;
		// x maps to (x - w/2)/(w/2). On an 800-wide viewport, left 0 becomes -1 and right 800
		// becomes 1. fx and fy are zero offsets.
		float destinationLeftPosition = ((float)destinationRectangle.Left - viewportX) / viewportX - fx;
		// y is flipped so that pixel rows grow downward. On a 600-high viewport, top 0 becomes 1
		// and bottom 600 becomes -1.
		float destinationTopPosition = (viewportY - (float)destinationRectangle.Top) / viewportY - fy;
		// The values returned by jpc and jpd are used as the right and bottom edges of the
		// rectangle.
		float destinationRightPosition = ((float)destinationRectangle.jpc() - viewportX) / viewportX - fx;
		float destinationBottomPosition = (viewportY - (float)destinationRectangle.jpd()) / viewportY - fy;
		// Texture coordinates are normalized by the texture size. For example, a source left edge
		// of 64 on a texture 256 wide gives 0.25.
		float sourceLeft = (float)sourceRectangle.Left / (float)textureWidth;
		float sourceTop = (float)sourceRectangle.Top / (float)textureHeight;
		float sourceRight = (float)sourceRectangle.jpc() / (float)textureWidth;
		float sourceBottom = (float)sourceRectangle.jpd() / (float)textureHeight;
		vertices[arrayIndex].Position = new Vector3(destinationLeftPosition, destinationTopPosition, 0f);
		vertices[arrayIndex].TextureCoordinate = new Vector3(sourceLeft, sourceTop, effect);
		vertices[arrayIndex + 1].Position = new Vector3(destinationRightPosition, destinationTopPosition, 0f);
		vertices[arrayIndex + 1].TextureCoordinate = new Vector3(sourceRight, sourceTop, effect);
		vertices[arrayIndex + 2].Position = new Vector3(destinationRightPosition, destinationBottomPosition, 0f);
		vertices[arrayIndex + 2].TextureCoordinate = new Vector3(sourceRight, sourceBottom, effect);
		vertices[arrayIndex + 3].Position = new Vector3(destinationLeftPosition, destinationBottomPosition, 0f);
		vertices[arrayIndex + 3].TextureCoordinate = new Vector3(sourceLeft, sourceBottom, effect);
	}
}
