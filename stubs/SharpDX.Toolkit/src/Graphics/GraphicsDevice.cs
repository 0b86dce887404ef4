// Stand-in for the SharpDX Toolkit renderer: a device that creates no Direct3D device and draws nothing.
namespace SharpDX.Toolkit.Graphics
{
    public class GraphicsDevice : Component
    {
    }
}
