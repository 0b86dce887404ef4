/*
 * Renderer that takes decoded frame data through Render.
 */
namespace ellaZa.Player
{
    public interface IDecodedRenderer : IRenderer
    {
        void Render(IDecodedFrameData frameData);
    }
}
