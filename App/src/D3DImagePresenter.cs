/*
 * Presents SharpDX Toolkit rendering inside a WPF D3DImage through a shared surface. Drawing goes
 * into the current BackBufferSet. Present resolves multisampling, waits for the GPU to finish,
 * then either refreshes the D3DImage or, after a resize, attaches the new buffer set and disposes
 * the old one. Resize builds a new set at once but keeps the previous one attached until the next
 * Present, so WPF always holds a surface that still exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;
using Resource = SharpDX.Direct3D11.Resource;

sealed class D3DImagePresenter : GraphicsPresenter
{
	/// <summary>
	/// Buffer set that rendering currently targets; replaced on every successful Resize.
	/// </summary>
	private BackBufferSet _swapChainBuffer;
	/// <summary>
	/// Previous buffer set still attached to the D3DImage after a resize; null whenever the image
	/// already shows _swapChainBuffer.
	/// </summary>
	private BackBufferSet _backBuffer;
	/// <summary>
	/// Event query used by Present to detect that queued GPU work has completed.
	/// </summary>
	private readonly Query _gpuSynch;
	private readonly SharedSurfaceImage _hostingStrategy;

	public D3DImagePresenter(GraphicsDevice device, PresentationParameters presentationParameters, D3DImage image) : base(device, presentationParameters)
	{
		// A window handle is passed only when DeviceWindowHandle holds a boxed IntPtr; anything
		// else becomes IntPtr.Zero.
		var handle = Description.DeviceWindowHandle is IntPtr ? (IntPtr)Description.DeviceWindowHandle : IntPtr.Zero;
		_hostingStrategy = ToDispose(new SharedSurfaceImage(image, device.Adapter, handle));
		_gpuSynch = ToDispose(new Query((SharpDX.Direct3D11.Device)device, new QueryDescription { Type = QueryType.Event }));
		// Both buffer fields are null here, so CreateBackBuffer attaches the new set's texture to
		// the image immediately.
		CreateBackBuffer();
	}

	public D3DImage Image => _hostingStrategy.Image;

	/// <summary>
	/// Can be the multisampled target; Present resolves it into the shared texture the D3DImage
	/// uses.
	/// </summary>
	public override RenderTarget2D BackBuffer => _swapChainBuffer.GetPrimaryTarget();
	public override object NativePresenter => null;

	public override bool IsFullScreen { get => Description.IsFullScreen; set => Description.IsFullScreen = value; }

	public override void Present()
	{
		_swapChainBuffer.ResolveMultisample();
		var context = (DeviceContext)GraphicsDevice;

		// We need to make sure the GPU is done rendering into the buffer
		// before we hand ownership over to WPF. To do that we issue a dummy
		// query and wait for the GPU to complete that query before handing
		// ownership over.
		context.End(_gpuSynch);
		int result;
		// Blocks the calling thread, yielding between polls, until GetData reports the query is
		// available with a nonzero result.
		while (!context.GetData(_gpuSynch, out result) || result == 0)
		{
			System.Threading.Thread.Yield();
		}

		// A null _backBuffer means no resize is pending, so only the image content needs
		// refreshing.
		if (_backBuffer == null)
		{
			_hostingStrategy.Refresh();
		}
		else
		{
			_hostingStrategy.SetTexture(_swapChainBuffer.GetPresentTarget());
			RemoveAndDispose(ref _backBuffer);
		}
	}

	public override bool Resize(int backBufferWidth, int backBufferHeight, Format newFormat, Rational? newRefreshRate)
	{
		// On failure the existing buffers stay in place untouched.
		if (!base.Resize(backBufferWidth, backBufferHeight, newFormat, newRefreshRate))
		{
			return false;
		}
		CreateBackBuffer();
		return true;
	}

	private void CreateBackBuffer()
	{
		// On the first resize since the last Present, the old set becomes _backBuffer because WPF
		// still shows it. On a second resize before Present, the intermediate set was never shown
		// and is disposed, while _backBuffer keeps the attached one.
		if (_backBuffer != null) RemoveAndDispose(ref _swapChainBuffer);
		else _backBuffer = _swapChainBuffer;
		_swapChainBuffer = ToDispose(new BackBufferSet(GraphicsDevice, Description));
		if (_backBuffer == null)
		{
			_hostingStrategy.SetTexture(_swapChainBuffer.GetPresentTarget());
		}
	}

	/// <summary>
	/// Holds a render target plus, with MSAA, a single-sample shared target that receives the
	/// resolved image.
	/// </summary>
	private sealed class BackBufferSet : System.IDisposable
	{
		private readonly RenderTarget2D _renderTarget;
		private readonly RenderTarget2D _originalRenderTarget;
		private readonly bool _resolveRequired;

		public BackBufferSet(GraphicsDevice device, PresentationParameters presentationParameters)
		{
			// Throws NotSupportedException for a back buffer format that SharedSurfaceImage cannot
			// host.
			if (!SharedSurfaceImage.SupportedFormats.Contains(presentationParameters.BackBufferFormat))
			{
				throw new System.NotSupportedException(string.Format(ResourceStrings4.GetString(-194608438), presentationParameters.BackBufferFormat));
			}

			// Without MSAA the render target is itself created shared and handed to the D3DImage;
			// with MSAA it stays unshared and a separate shared target is made.
			_resolveRequired = presentationParameters.MultiSampleCount != MSAALevel.None;
			_renderTarget = CreateRenderTarget(device, presentationParameters, !_resolveRequired);

			if (_resolveRequired)
			{
				_originalRenderTarget = CreateSharedRenderTarget(device, presentationParameters);
			}
		}

		public RenderTarget2D GetPrimaryTarget()
		{
			return _renderTarget;
		}

		public RenderTarget2D GetPresentTarget()
		{
			// Returns the shared target: the resolve target when MSAA is on, otherwise the render
			// target itself.
			return _originalRenderTarget ?? _renderTarget;
		}

		public void ResolveMultisample()
		{
			if (!_resolveRequired)
			{
				// When no msaa is needed we render into the d3dimage target
				return;
			}

			// Otherwise we need to resolve the buffer and present to D3DImage
			var context = (DeviceContext)_renderTarget.GraphicsDevice;
			// Resolves subresource 0 of the multisampled target into the shared single-sample
			// target in the same format.
			context.ResolveSubresource(_renderTarget, 0, _originalRenderTarget,
									   0, _renderTarget.Format);
		}

		public void Dispose()
		{
			cytaRia.DisposableHelper.SafeDispose(_originalRenderTarget);
			cytaRia.DisposableHelper.SafeDispose(_renderTarget);
		}

		private static RenderTarget2D CreateRenderTarget(GraphicsDevice device, PresentationParameters presentationParameters, bool sharedHandle)
		{
			var renderTargetDesc = presentationParameters.MultiSampleCount == MSAALevel.None
					? RenderTarget2D.CreateDescription(device, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight, presentationParameters.BackBufferFormat, TextureFlags.RenderTarget | TextureFlags.ShaderResource, 1)
					: RenderTarget2D.CreateDescription(device, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight, presentationParameters.MultiSampleCount, presentationParameters.BackBufferFormat, 1);

			if (sharedHandle)
			{
				renderTargetDesc.OptionFlags |= ResourceOptionFlags.Shared;
			}

			return GraphicsExtensions.CreateRenderTargetFromDescription(device, renderTargetDesc);
		}

		private static RenderTarget2D CreateSharedRenderTarget(GraphicsDevice device, PresentationParameters presentationParameters)
		{
			var renderTargetDesc = RenderTarget2D.CreateDescription(device, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight, presentationParameters.BackBufferFormat, TextureFlags.RenderTarget | TextureFlags.ShaderResource, 1);
			renderTargetDesc.OptionFlags |= ResourceOptionFlags.Shared;
			return GraphicsExtensions.CreateRenderTargetFromDescription(device, renderTargetDesc);
		}
	}
}
