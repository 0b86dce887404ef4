// Stand-in for the SharpDX Toolkit renderer: sprite drawing that draws nothing.
namespace SharpDX.Toolkit.Graphics
{
    public enum SpriteSortMode
    {
        Deferred,
        Immediate,
    }

    public enum SpriteEffects
    {
        None,
    }

    public sealed class SpriteFont : GraphicsResource
    {
        internal SpriteFont(GraphicsDevice device) : base(device)
        {
        }

        /// <summary>
        /// The size of the text drawn in this font; the stand-in font has no glyphs, so text takes no room.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            return Vector2.Zero;
        }
    }

    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice, int sortBufferCapacity = 64) : base(graphicsDevice)
        {
        }

        public void Begin(SpriteSortMode sortMode = SpriteSortMode.Deferred, BlendState blendState = null, SamplerState samplerState = null,
            DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null, Effect effect = null, Matrix? transformMatrix = null)
        {
        }

        public void Draw(Texture texture, RectangleF destinationRectangle, Color color)
        {
        }

        public void Draw(Texture texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture texture, Vector2 position, Color color)
        {
        }

        public void Draw(Texture texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
        }

        public void End()
        {
        }
    }
}
