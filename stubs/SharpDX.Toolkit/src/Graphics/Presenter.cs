// Stand-in for the SharpDX Toolkit renderer: presentation of the back buffer; the stand-in shows nothing.
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    public enum PresentInterval
    {
        Default,
        Immediate,
    }

    public class PresentationParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public PixelFormat BackBufferFormat;
        public DepthFormat DepthStencilFormat;
        public object DeviceWindowHandle;
        public bool IsFullScreen;
        public MSAALevel MultiSampleCount = MSAALevel.None;
        public PresentInterval PresentationInterval;
        public Rational RefreshRate = new Rational(60, 1);

        public PresentationParameters Clone()
        {
            return (PresentationParameters)MemberwiseClone();
        }
    }

    public abstract class GraphicsPresenter : Component
    {
        private DepthStencilBuffer depthStencilBuffer;

        protected GraphicsPresenter(GraphicsDevice device, PresentationParameters presentationParameters)
        {
            GraphicsDevice = device;
            Description = presentationParameters.Clone();
            DefaultViewport = new ViewportF(0, 0, Description.BackBufferWidth, Description.BackBufferHeight);
            CreateDepthStencilBuffer();
        }

        public GraphicsDevice GraphicsDevice { get; }

        public PresentationParameters Description { get; }

        public ViewportF DefaultViewport { get; private set; }

        public abstract RenderTarget2D BackBuffer { get; }

        public DepthStencilBuffer DepthStencilBuffer => depthStencilBuffer;

        public abstract object NativePresenter { get; }

        public abstract bool IsFullScreen { get; set; }

        public abstract void Present();

        public bool Resize(int width, int height, Format format)
        {
            return Resize(width, height, format, null);
        }

        public virtual bool Resize(int width, int height, Format format, Rational? refreshRate)
        {
            Description.BackBufferWidth = width;
            Description.BackBufferHeight = height;
            Description.BackBufferFormat = format;
            if (refreshRate.HasValue)
            {
                Description.RefreshRate = refreshRate.Value;
            }

            DefaultViewport = new ViewportF(0, 0, width, height);
            RemoveAndDispose(ref depthStencilBuffer);
            CreateDepthStencilBuffer();
            return true;
        }

        private void CreateDepthStencilBuffer()
        {
            if (Description.DepthStencilFormat != DepthFormat.None)
            {
                depthStencilBuffer = ToDispose(DepthStencilBuffer.New(GraphicsDevice, Description.BackBufferWidth, Description.BackBufferHeight, Description.DepthStencilFormat));
            }
        }
    }
}
