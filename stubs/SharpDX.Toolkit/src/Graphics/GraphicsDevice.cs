// Stand-in for the SharpDX Toolkit renderer: a device that creates no Direct3D device and draws nothing.
using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace SharpDX.Toolkit.Graphics
{
    public enum GraphicsDeviceStatus
    {
        Normal,
    }

    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2,
    }

    public enum PrimitiveType
    {
        LineStrip = 3,
        TriangleList = 4,
    }

    public enum SharedDataType
    {
        PerContext,
    }

    public delegate T CreateSharedData<out T>(GraphicsDevice device) where T : IDisposable;

    public class GraphicsDevice : Component
    {
        protected GraphicsDevice(GraphicsAdapter adapter)
        {
            Adapter = adapter;
            BlendStates = new BlendStateCollection(this);
            DepthStencilStates = new DepthStencilStateCollection(this);
            RasterizerStates = new RasterizerStateCollection(this);
            SamplerStates = new SamplerStateCollection(this);
        }

        public static GraphicsDevice New(GraphicsAdapter adapter, DeviceCreationFlags flags = DeviceCreationFlags.None, params FeatureLevel[] featureLevels)
        {
            return new GraphicsDevice(adapter);
        }

        public GraphicsAdapter Adapter { get; }

        public GraphicsDeviceStatus GraphicsDeviceStatus => GraphicsDeviceStatus.Normal;

        public GraphicsPresenter Presenter { get; set; }

        public RenderTarget2D BackBuffer => Presenter?.BackBuffer;

        public DepthStencilBuffer DepthStencilBuffer => Presenter?.DepthStencilBuffer;

        public BlendStateCollection BlendStates { get; }

        public DepthStencilStateCollection DepthStencilStates { get; }

        public RasterizerStateCollection RasterizerStates { get; }

        public SamplerStateCollection SamplerStates { get; }

        public ViewportF Viewport { get; set; }

        /// <summary>
        /// The Direct3D device; null, since the stand-in creates none.
        /// </summary>
        public static implicit operator Device(GraphicsDevice from) => null;

        public static implicit operator DeviceContext(GraphicsDevice from) => null;

        public void SetViewport(ViewportF viewport)
        {
            Viewport = viewport;
        }

        public void Clear(Color4 color)
        {
        }

        public void Clear(ClearOptions options, Color4 color, float depth, int stencil)
        {
        }

        public void Clear(ClearOptions options, Vector4 color, float depth, int stencil)
        {
        }

        public void Clear(RenderTargetView renderTargetView, Color4 color)
        {
        }

        public void Clear(DepthStencilView depthStencilView, DepthStencilClearFlags options, float depth, byte stencil)
        {
        }

        public void Clear(UnorderedAccessView view, Vector4 value)
        {
        }

        public void Clear(UnorderedAccessView view, Int4 value)
        {
        }

        public void SetBlendState(BlendState blendState)
        {
        }

        public void SetDepthStencilState(DepthStencilState depthStencilState, int stencilReference = 0)
        {
        }

        public void SetRasterizerState(RasterizerState rasterizerState)
        {
        }

        public void SetRenderTargets(params RenderTargetView[] renderTargetViews)
        {
        }

        public void SetRenderTargets(DepthStencilView depthStencilView, params RenderTargetView[] renderTargetViews)
        {
        }

        public void SetRenderTargets(RenderTargetView renderTargetView)
        {
        }

        public void SetRenderTargets(DepthStencilView depthStencilView, RenderTargetView renderTargetView)
        {
        }

        public void ResetTargets()
        {
        }

        /// <summary>
        /// The bound render targets; the stand-in binds none.
        /// </summary>
        public RenderTargetView[] GetRenderTargets(out DepthStencilView depthStencilView)
        {
            depthStencilView = null;
            return new RenderTargetView[0];
        }

        public void SetVertexInputLayout(VertexInputLayout inputLayout)
        {
        }

        public void SetVertexBuffer<T>(Buffer<T> vertexBuffer, int vertexIndex = 0) where T : struct
        {
        }

        public void SetVertexBuffer<T>(int slot, Buffer<T> vertexBuffer, int vertexIndex = 0) where T : struct
        {
        }

        public void SetVertexBuffer(int slot, Buffer vertexBuffer, int vertexStride, int offsetInBytes = 0)
        {
        }

        public void ResetVertexBuffers()
        {
        }

        public void ResetStreamOutputTargets()
        {
        }

        public void ResetShaderStages()
        {
        }

        public void Flush()
        {
        }

        public void SetIndexBuffer(Buffer indexBuffer, bool is32Bit, int offset = 0)
        {
        }

        public void Draw(PrimitiveType primitiveType, int vertexCount, int startVertexLocation = 0)
        {
        }

        public void DrawIndexed(PrimitiveType primitiveType, int indexCount, int startIndexLocation = 0, int baseVertexLocation = 0)
        {
        }

        public void DrawInstanced(PrimitiveType primitiveType, int vertexCountPerInstance, int instanceCount, int startVertexLocation = 0, int startInstanceLocation = 0)
        {
        }

        public void DrawIndexedInstanced(PrimitiveType primitiveType, int indexCountPerInstance, int instanceCount, int startIndexLocation = 0, int baseVertexLocation = 0, int startInstanceLocation = 0)
        {
        }

        public void Dispatch(int threadGroupCountX, int threadGroupCountY, int threadGroupCountZ)
        {
        }

        public void Present()
        {
            Presenter?.Present();
        }

        public void Copy(Resource fromResource, Resource toResource)
        {
        }

        public void Copy(Resource fromResource, int fromSubresource, Resource toResource, int toSubresource, SharpDX.DXGI.Format format)
        {
        }

        /// <summary>
        /// Data kept with the device under a key, made by <paramref name="sharedDataCreator"/> on first request.
        /// </summary>
        public T GetOrCreateSharedData<T>(SharedDataType type, object key, CreateSharedData<T> sharedDataCreator) where T : IDisposable
        {
            lock (sharedData)
            {
                if (!sharedData.TryGetValue((type, key), out var data))
                {
                    data = ToDispose(sharedDataCreator(this));
                    sharedData.Add((type, key), data);
                }

                return (T)data;
            }
        }

        private readonly System.Collections.Generic.Dictionary<(SharedDataType, object), IDisposable> sharedData = new System.Collections.Generic.Dictionary<(SharedDataType, object), IDisposable>();
    }

    /// <summary>
    /// The graphics adapters that DXGI lists, the first being the default; the stand-in makes no
    /// device on them.
    /// </summary>
    public sealed class GraphicsAdapter : Component
    {
        private static GraphicsAdapter[] adapters;
        private readonly SharpDX.DXGI.Adapter1 adapter;
        private readonly bool isDefault;

        private GraphicsAdapter(SharpDX.DXGI.Adapter1 adapter, bool isDefault)
        {
            this.adapter = ToDispose(adapter);
            this.isDefault = isDefault;
        }

        public static GraphicsAdapter[] Adapters
        {
            get
            {
                if (adapters == null)
                {
                    using (var factory = new SharpDX.DXGI.Factory1())
                    {
                        var list = new GraphicsAdapter[factory.GetAdapterCount1()];
                        for (int i = 0; i < list.Length; i++)
                        {
                            list[i] = new GraphicsAdapter(factory.GetAdapter1(i), i == 0);
                        }

                        adapters = list;
                    }
                }

                return adapters;
            }
        }

        public bool IsDefaultAdapter => isDefault;

        public SharpDX.DXGI.AdapterDescription1 Description => adapter.Description1;

        public int OutputsCount => 0;

        public GraphicsOutput GetOutputAt(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public static implicit operator SharpDX.DXGI.Adapter(GraphicsAdapter from) => from.adapter;
    }

    public sealed class GraphicsOutput : Component
    {
        public DisplayMode CurrentDisplayMode { get; internal set; }
    }

    public sealed class DisplayMode
    {
        public PixelFormat Format { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public SharpDX.DXGI.Rational RefreshRate { get; internal set; }
    }

    /// <summary>
    /// Gives access to the graphics device.
    /// </summary>
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }

        event EventHandler<EventArgs> DeviceCreated;

        event EventHandler<EventArgs> DeviceDisposing;

        event EventHandler<EventArgs> DeviceChangeBegin;

        event EventHandler<EventArgs> DeviceChangeEnd;

        event EventHandler<EventArgs> DeviceLost;
    }
}
