// Stand-in for the SharpDX Toolkit renderer: pipeline states that hold their description and set nothing on a device.
using SharpDX.Direct3D11;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// A pipeline state: its description only.
    /// </summary>
    public abstract class PipelineState<TDescription> : GraphicsResource where TDescription : struct
    {
        protected PipelineState(GraphicsDevice device, TDescription description) : base(device)
        {
            Description = description;
        }

        public TDescription Description { get; }
    }

    public sealed class BlendState : PipelineState<BlendStateDescription>
    {
        private BlendState(GraphicsDevice device, BlendStateDescription description) : base(device, description)
        {
        }

        public static BlendState New(GraphicsDevice device, BlendStateDescription description) => new BlendState(device, description);

        public static BlendState New(GraphicsDevice device, BlendOption sourceBlend, BlendOption destinationBlend, BlendOperation blendOperation,
            BlendOption sourceAlphaBlend, BlendOption destinationAlphaBlend, BlendOperation alphaBlendOperation,
            ColorWriteMaskFlags renderTargetWriteMask = ColorWriteMaskFlags.All, int mask = -1)
        {
            var description = BlendStateDescription.Default();
            description.RenderTarget[0].IsBlendEnabled = true;
            description.RenderTarget[0].SourceBlend = sourceBlend;
            description.RenderTarget[0].DestinationBlend = destinationBlend;
            description.RenderTarget[0].BlendOperation = blendOperation;
            description.RenderTarget[0].SourceAlphaBlend = sourceAlphaBlend;
            description.RenderTarget[0].DestinationAlphaBlend = destinationAlphaBlend;
            description.RenderTarget[0].AlphaBlendOperation = alphaBlendOperation;
            description.RenderTarget[0].RenderTargetWriteMask = renderTargetWriteMask;
            return new BlendState(device, description);
        }
    }

    public sealed class DepthStencilState : PipelineState<DepthStencilStateDescription>
    {
        private DepthStencilState(GraphicsDevice device, DepthStencilStateDescription description) : base(device, description)
        {
        }

        public static DepthStencilState New(GraphicsDevice device, DepthStencilStateDescription description) => new DepthStencilState(device, description);
    }

    public sealed class RasterizerState : PipelineState<RasterizerStateDescription>
    {
        private RasterizerState(GraphicsDevice device, RasterizerStateDescription description) : base(device, description)
        {
        }

        public static RasterizerState New(GraphicsDevice device, RasterizerStateDescription description) => new RasterizerState(device, description);
    }

    public sealed class SamplerState : PipelineState<SamplerStateDescription>
    {
        private SamplerState(GraphicsDevice device, SamplerStateDescription description) : base(device, description)
        {
        }

        public static SamplerState New(GraphicsDevice device, SamplerStateDescription description) => new SamplerState(device, description);
    }

    public sealed class BlendStateCollection
    {
        internal BlendStateCollection(GraphicsDevice device)
        {
            var opaque = BlendStateDescription.Default();
            Default = BlendState.New(device, opaque);
            Opaque = BlendState.New(device, opaque);
            AlphaBlend = BlendState.New(device, BlendOption.One, BlendOption.InverseSourceAlpha, BlendOperation.Add, BlendOption.One, BlendOption.InverseSourceAlpha, BlendOperation.Add);
            NonPremultiplied = BlendState.New(device, BlendOption.SourceAlpha, BlendOption.InverseSourceAlpha, BlendOperation.Add, BlendOption.One, BlendOption.InverseSourceAlpha, BlendOperation.Add);
            Additive = BlendState.New(device, BlendOption.SourceAlpha, BlendOption.One, BlendOperation.Add, BlendOption.SourceAlpha, BlendOption.One, BlendOperation.Add);
        }

        public BlendState Default { get; }
        public BlendState Opaque { get; }
        public BlendState AlphaBlend { get; }
        public BlendState NonPremultiplied { get; }
        public BlendState Additive { get; }
    }

    public sealed class DepthStencilStateCollection
    {
        internal DepthStencilStateCollection(GraphicsDevice device)
        {
            var description = DepthStencilStateDescription.Default();
            Default = DepthStencilState.New(device, description);
            description.IsDepthEnabled = false;
            description.DepthWriteMask = DepthWriteMask.Zero;
            None = DepthStencilState.New(device, description);
        }

        public DepthStencilState Default { get; }
        public DepthStencilState None { get; }
    }

    public sealed class RasterizerStateCollection
    {
        internal RasterizerStateCollection(GraphicsDevice device)
        {
            var description = RasterizerStateDescription.Default();
            Default = RasterizerState.New(device, description);
            CullBack = RasterizerState.New(device, description);
            description.CullMode = CullMode.Front;
            CullFront = RasterizerState.New(device, description);
            description.CullMode = CullMode.None;
            CullNone = RasterizerState.New(device, description);
        }

        public RasterizerState Default { get; }
        public RasterizerState CullBack { get; }
        public RasterizerState CullFront { get; }
        public RasterizerState CullNone { get; }
    }

    public sealed class SamplerStateCollection
    {
        internal SamplerStateCollection(GraphicsDevice device)
        {
            Default = New(device, Filter.MinMagMipLinear, TextureAddressMode.Wrap);
            LinearWrap = New(device, Filter.MinMagMipLinear, TextureAddressMode.Wrap);
            LinearClamp = New(device, Filter.MinMagMipLinear, TextureAddressMode.Clamp);
            PointWrap = New(device, Filter.MinMagMipPoint, TextureAddressMode.Wrap);
            PointClamp = New(device, Filter.MinMagMipPoint, TextureAddressMode.Clamp);
        }

        private static SamplerState New(GraphicsDevice device, Filter filter, TextureAddressMode addressMode)
        {
            var description = SamplerStateDescription.Default();
            description.Filter = filter;
            description.AddressU = addressMode;
            description.AddressV = addressMode;
            description.AddressW = addressMode;
            return SamplerState.New(device, description);
        }

        public SamplerState Default { get; }
        public SamplerState LinearWrap { get; }
        public SamplerState LinearClamp { get; }
        public SamplerState PointWrap { get; }
        public SamplerState PointClamp { get; }
    }
}
