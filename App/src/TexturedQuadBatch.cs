/*
 * Keeps a fixed number of textured quads in XNA vertex and index buffers and draws them,
 * optionally inside the first pass of an effect. The constructor builds indices for every slot,
 * fills each quad with a full-display rectangle and uploads both arrays. SetQuad and
 * SetQuadVertices change only the CPU-side vertex array, so CreateBuffers has to run again before
 * DrawAll or DrawQuads shows the change. DrawRegion draws one quad from a temporary array and
 * leaves the stored ones untouched. FillVertices turns pixel rectangles into clip-space positions
 * and normalised texture coordinates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;

public sealed class
TexturedQuadBatch{
public struct VertexPositionTextureIndex
{
public Vector3 Position;
/// <summary>
/// The third component carries the textureIndex passed to FillVertices.
/// </summary>
public Vector3 TextureCoordinate;
/// <summary>
/// Position sits at byte offset 0 and TextureCoordinate at offset 12, three floats later.
/// </summary>
public static VertexElement[] VertexElements = new VertexElement[]
{
new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
};
public static int SizeInBytes
{
get { return Marshal.SizeOf(typeof(VertexPositionTextureIndex)); }
}
}
/// <summary>
/// This is the capacity fixed by maxCount, not the number of quads the caller has set.
/// </summary>
public int Count { get { return vertices.Length / 4; } }
protected readonly int vertexStride;
protected VertexPositionTextureIndex[] vertices;
protected VertexBuffer vertexBuffer;
protected int[] indices;
protected IndexBuffer indexBuffer;
protected GraphicsDevice graphicsDevice;
protected VertexDeclaration vertexDeclaration;
int dispWidth;
int dispHeight;
/// <summary>
/// Two triangles per quad, 0-1-3 and 1-2-3, over vertices in FillVertices order: top-left,
/// top-right, bottom-right, bottom-left.
/// </summary>
int[] shapeIndices = new int[] { 0, 1, 3, 1, 2, 3 };
public
TexturedQuadBatch(GraphicsDevice device, int dispWidth, int dispHeight, int maxCount)
{
this.dispWidth = dispWidth;
this.dispHeight = dispHeight;
graphicsDevice = device;
vertexStride = VertexPositionTextureIndex.SizeInBytes;
vertexDeclaration = new VertexDeclaration(device, VertexPositionTextureIndex.VertexElements);
vertices = new VertexPositionTextureIndex[4 * maxCount];
// Quad i's indices are offset by i*4, so quad 2 gets 8,9,11,9,10,11; the buffer uses 32-bit
// indices.
indices = new int[shapeIndices.Length * maxCount];
for (int i = 0; i < maxCount; i++)
{
for (int j = 0; j < shapeIndices.Length; j++)
indices[i * shapeIndices.Length + j] = i * 4 + shapeIndices[j];
// The texture size passed is the display size and both rectangles are equal, so each starting
// quad's texture coordinates span 0 to 1.
Rectangle rect = new Rectangle(0, 0, dispWidth, dispHeight);
SetQuad(dispWidth, dispHeight, rect, rect, i);
}
CreateBuffers();
}
public void DrawWithEffect(Effect effect)
{
if (effect != null)
{
effect.Begin();
// Only pass 0 of the current technique is begun and ended.
effect.CurrentTechnique.Passes[0].Begin();
}
DrawAll();
if (effect != null)
{
effect.CurrentTechnique.Passes[0].End();
effect.End();
}
}
public void DrawWithEffectRegion(Effect effect, int displayWidth, int displayHeight, Rectangle destRect, Rectangle textureRect)
{
if (effect != null)
{
effect.Begin();
effect.CurrentTechnique.Passes[0].Begin();
}
DrawRegion(displayWidth, displayHeight, destRect, textureRect);
if (effect != null)
{
effect.CurrentTechnique.Passes[0].End();
effect.End();
}
}
public void DrawAll()
{DrawQuads(Count);
}
/// <summary>
/// count should not exceed Count; it is drawn as count*2 triangles, so 3 quads use 12 vertices and
/// 6 primitives.
/// </summary>
public void DrawQuads(int count)
{
// Culling is off here, while DrawRegion culls counterclockwise faces.
graphicsDevice.RenderState.CullMode = CullMode.None;
graphicsDevice.RenderState.DepthBufferEnable = false;
graphicsDevice.RenderState.MultiSampleAntiAlias = false;
graphicsDevice.VertexDeclaration = vertexDeclaration;
graphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, vertexStride);
graphicsDevice.Indices = indexBuffer;
int numVertices = count * 4;
int verticesDrawed = numVertices / 2;
graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVertices, 0, verticesDrawed);
}

/// <summary>
/// displayWidth and displayHeight serve as the texture size here, while positions use the current
/// viewport size rather than the batch's dispWidth and dispHeight.
/// </summary>
public void DrawRegion(int displayWidth, int displayHeight, Rectangle destRect, Rectangle textureRect)
{
int numVertices = 4;
// This draws from a separate four-vertex array, not the buffers, so the stored quads stay as
// they are.
int verticesDrawed = numVertices / 2;Viewport viewport = graphicsDevice.Viewport;
VertexPositionTextureIndex[] userVertices = new VertexPositionTextureIndex[4];
FillVertices(userVertices, 0, viewport.Width, viewport.Height, displayWidth, displayHeight, destRect, textureRect, 0);
graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
graphicsDevice.RenderState.DepthBufferEnable = false;
graphicsDevice.RenderState.MultiSampleAntiAlias = false;
graphicsDevice.VertexDeclaration = vertexDeclaration;
graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, userVertices, 0, numVertices, shapeIndices, 0, verticesDrawed);
}
/// <summary>
/// Old buffers are disposed first, then both whole arrays are uploaded again.
/// </summary>
public void CreateBuffers()
{
if (vertexBuffer != null)
vertexBuffer.Dispose();
if (indexBuffer != null)
indexBuffer.Dispose();
vertexBuffer = new VertexBuffer(graphicsDevice, vertexStride * vertices.Length, BufferUsage.WriteOnly);
vertexBuffer.SetData(vertices);
indexBuffer = new IndexBuffer(graphicsDevice, sizeof(int) * indices.Length, BufferUsage.WriteOnly, IndexElementSize.ThirtyTwoBits);
indexBuffer.SetData(indices);
}
public void SetQuad(int displayWidth, int displayHeight, Rectangle destRect, Rectangle textureRect, int index)
{
SetQuadVertices(displayWidth, displayHeight, destRect, textureRect, index, 0);
}
/// <summary>
/// Positions use the batch's own dispWidth and dispHeight; the displayWidth and displayHeight
/// arguments act as the texture size.
/// </summary>
public void SetQuadVertices(int displayWidth, int displayHeight, Rectangle destRect, Rectangle textureRect, int index, int textureIndex)
{
FillVertices(vertices, index * 4, dispWidth, dispHeight, displayWidth, displayHeight, destRect, textureRect, textureIndex);
}
public static void
FillVertices(VertexPositionTextureIndex[] vertices, int offset, int dispWidth, int dispHeight, int texWidth, int texHeight, Rectangle destRect, Rectangle textureRect, int textureIndex)
{
// With dispWidth 800, w2 is 400 and w2matrix is -0.00125, so x=0 maps to -1.00125 and x=800 to
// 0.99875. That shifts the quad half a pixel left; the h2matrix terms shift it half a pixel up.
float w2 = dispWidth / 2.0f;
float h2 = dispHeight / 2.0f;
float w2matrix = -0.5f / w2;
float h2matrix = -0.5f / h2;
float left = (destRect.Left - w2) / w2 + w2matrix;
// Y is flipped: pixel row 0 maps to +1 and dispHeight maps to -1.
float top = (h2 - destRect.Top) / h2 - h2matrix;
float right = (destRect.Right - w2) / w2 + w2matrix;
float bottom = (h2 - destRect.Bottom) / h2 - h2matrix;
// Texture coordinates are pixel edges divided by the texture size; a zero size gives infinity or
// NaN.
float textureLeft = (float)textureRect.Left / texWidth;
float textureTop = (float)textureRect.Top / texHeight;
float textureRight = (float)textureRect.Right / texWidth;
float textureBottom = (float)textureRect.Bottom / texHeight;
vertices[offset].Position = new Vector3(left, top, 0);
vertices[offset].TextureCoordinate = new Vector3(textureLeft, textureTop, textureIndex);
vertices[offset + 1].Position = new Vector3(right, top, 0);
vertices[offset + 1].TextureCoordinate = new Vector3(textureRight, textureTop, textureIndex);
vertices[offset + 2].Position = new Vector3(right, bottom, 0);
vertices[offset + 2].TextureCoordinate = new Vector3(textureRight, textureBottom, textureIndex);
vertices[offset + 3].Position = new Vector3(left, bottom, 0);
vertices[offset + 3].TextureCoordinate = new Vector3(textureLeft, textureBottom, textureIndex);
}
}
