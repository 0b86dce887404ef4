// Stand-in for the SharpDX Toolkit renderer: a resource of the device; holds no Direct3D object.
using SharpDX.Direct3D11;

namespace SharpDX.Toolkit.Graphics
{
    public abstract class GraphicsResource : Component
    {
        protected GraphicsResource(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; internal set; }

        /// <summary>
        /// The Direct3D resource; null, since the stand-in creates none.
        /// </summary>
        protected internal Resource Resource { get; protected set; }

        public static implicit operator Resource(GraphicsResource from)
        {
            return from?.Resource;
        }
    }
}
