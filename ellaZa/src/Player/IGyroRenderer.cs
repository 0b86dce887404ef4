/*
 * Renderer that takes an orientation Quaternion through Render.
 */
using zalleLixMath;

namespace ellaZa.Player
{
    public interface IGyroRenderer : IRenderer
    {
        void Render(Quaternion orientation);
    }
}
