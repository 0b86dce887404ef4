/*
 * Hosts a SharpDX Toolkit graphics device inside a WPF element. The device renders into a
 * D3DImage, and OnRender draws that image over the element's area. A subclass calls Initialize to
 * create the device and then build one service provider per compatible adapter; this control is
 * the device service for the default adapter. Size changes are debounced through a
 * DispatcherTimer, and each tick resizes the presenter between DeviceChangeBegin and
 * DeviceChangeEnd. Dispose tears down the providers, then the other adapters' services, then the
 * device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using cytaRia;
using evveTix.SharpDXIntegration;
using zensaNix;

using SharpDX.Toolkit.Graphics;
using SharpDX.Direct3D;
using DeviceCreationFlags = SharpDX.Direct3D11.DeviceCreationFlags;
using PixelFormat = SharpDX.Toolkit.Graphics.PixelFormat;

public class DirectXHostControl
    : FrameworkElement, IGraphicsDeviceService, IDisposable
{
    readonly DispatcherTimer timer;

    readonly D3DImage d3dImage;
    GraphicsDevice graphicsDevice;
    IGraphicsDeviceService[] services;
    IServiceProvider[] providers;


    public DirectXHostControl() : base()
    {
        this.d3dImage = new D3DImage();
        this.timer = CreateTimer();
    }

    /// <summary>
    /// Returns null until Initialize has run BuildServiceProviders. Index j pairs with the j-th
    /// adapter, and index 0 is the default adapter served by this control.
    /// </summary>
    protected IReadOnlyList<IServiceProvider> GetServiceProviders()
    {
        return providers;
    }

    protected void Initialize()
    {
        // The device comes first so that DeviceCreated listeners run before any provider exists.
        CreateDevice();
        BuildServiceProviders();
    }

    protected void CreateDevice()
    {

        GraphicsAdapter adapter = GpuCatalog.GetDefaultAdapter().Adapter;
        graphicsDevice = GraphicsExtensions.CreateGraphicsDevice(adapter, DeviceCreationFlags.None, Array.Empty<FeatureLevel>());

        var presParams = CreatePresentationParameters();

        // The presenter shares d3dImage with this control, so frames it presents become visible
        // through OnRender.
        var graphResource = new D3DImagePresenter(graphicsDevice, presParams, d3dImage);
        graphicsDevice.Presenter = graphResource;

        graphicsDevice.Viewport = graphicsDevice.Presenter.DefaultViewport;

        DelegateHelper.RaiseEvent(this, DeviceCreated, EventArgs.Empty);
    }


    protected virtual PresentationParameters CreatePresentationParameters()
    {
        // Before layout RenderSize is zero, so the back buffer falls back to 800 by 480 device
        // pixels.
        var s = DpiHelper.SizeToDevice(RenderSize, true);
        var presentationParameters = new PresentationParameters
        {
            DepthStencilFormat = DepthFormat.Depth32,
            BackBufferWidth = s.Width > 0 ? (int)s.Width : 800,
            BackBufferHeight = s.Height > 0 ? (int)s.Height : 480,
            BackBufferFormat = PixelFormat.B8G8R8X8.UNorm,
            PresentationInterval = PresentInterval.Immediate,
            IsFullScreen = false,
            MultiSampleCount = MSAALevel.X4
        };

        var win = Window.GetWindow(this);
        // The handle is only set when the element is already in a window; a detached control keeps
        // the default.
        if (win != null)
            presentationParameters.DeviceWindowHandle = new WindowInteropHelper(win).Handle;

        return presentationParameters;
    }

    protected void BuildServiceProviders()
    {
        var trinfo = GpuCatalog.GetCompatibleAdapters();

        // Only non-default adapters get a fresh GraphicsDeviceService; the default adapter is
        // represented by this control, which already owns a device.
        var dsgpuinColl = trinfo.Where(sg => !sg.IsDefault);
        var dsgpuinCollList = dsgpuinColl.ToList();

        var devServsG = dsgpuinCollList.Select(
            (sg) =>
            {
                return new GraphicsDeviceService(sg.Adapter);
            }).Cast<IGraphicsDeviceService>().ToList();

        var sngpuinfo = dsgpuinCollList;
        // sngpuinfo is the same list object as dsgpuinCollList, so the default adapter is
        // prepended to it. For a default A plus B and C, the adapter infos become [A, B, C].
        sngpuinfo.Insert(0, GpuCatalog.GetDefaultAdapter());

        //First service is this object because it exists already on the host.
        var devServs = devServsG;
        // Prepending this keeps services aligned with sngpuinfo: services become [this,
        // service(B), service(C)], matching [A, B, C] index for index.
        devServs.Insert(0, this);

        this.services = devServs.ToArray();

        this.providers = new IServiceProvider[services.Length];

        for (int j = 0; j < services.Length; j++)
        {
            var pr = new ServiceContainer();
            pr.AddService(typeof(IGraphicsDeviceService), services[j]);
            // Each container answers both IGraphicsDeviceService and GpuInfo for the same adapter.
            pr.AddService(typeof(GpuInfo), sngpuinfo[j]);
            this.providers[j] = pr;
        }
    }

    #region IGraphicsDeviceService

    /// <summary>
    /// Raised before the device is resized.
    /// </summary>
    public event EventHandler<EventArgs> DeviceChangeBegin;

    /// <summary>
    /// Raised when the device has been resized.
    /// </summary>
    public event EventHandler<EventArgs> DeviceChangeEnd;

    /// <summary>
    /// Raised when a device is successfully found and initialized.
    /// </summary>
    public event EventHandler<EventArgs> DeviceCreated;

    /// <summary>
    /// Raised just before the device is being disposed.
    /// </summary>
    public event EventHandler<EventArgs> DeviceDisposing;

    /// <summary>
    /// Raised when the device is lost. Resources should be disposed in this function.
    /// </summary>
    public event EventHandler<EventArgs> DeviceLost;
    /// <summary>
    /// Gets the graphics device.
    /// </summary>
    /// <value>The graphics device.</value>
    public GraphicsDevice GraphicsDevice { get { return graphicsDevice; }}

    #endregion

    public void Dispose()
    {
        ReleaseResources();
    }

    protected virtual void ReleaseResources()
    {
        if (providers != null)
            DisposableHelper.SafeDispose(providers);

        // Only GraphicsDeviceService entries are disposed here, so services[0], this control, is
        // not disposed again from inside its own Dispose.
        if (services != null)
            DisposableHelper.SafeDispose(services.OfType<GraphicsDeviceService>().Cast<object>().ToArray());

        if (graphicsDevice != null)
        {
            // DeviceDisposing fires while the device is still alive, so listeners can release
            // resources that depend on it.
            DelegateHelper.RaiseEvent(this, DeviceDisposing, EventArgs.Empty);
            DisposableHelper.SafeDisposeAndClear(ref graphicsDevice);
        }
    }

    #region Drawing
    protected override void OnRender(DrawingContext context)
    {
        // When the front buffer is unavailable nothing is drawn for that pass.
        if (d3dImage.IsFrontBufferAvailable)
        {
            context.DrawImage(d3dImage, new Rect(new Point(0, 0), RenderSize));
        }
    }

    protected void CheckDeviceStatus()
    {
        if (graphicsDevice != null)
        {
            if (graphicsDevice.GraphicsDeviceStatus != GraphicsDeviceStatus.Normal)
            {
                // If the graphics device is lost, we update all event listeners to remove any dependent resources
                DelegateHelper.RaiseEvent(this, DeviceLost, EventArgs.Empty);

                // Notify the other device services that the device is lost.
                foreach (var s in services.OfType<GraphicsDeviceService>())
                {
                    s.RaiseDeviceLost();
                }

                throw new InvalidOperationException(ResourceStrings4.GetString(-194601959));
            }
        }
    }

    public TimeSpan GetRenderInterval()
    {
        return timer.Interval;
    }

    public void SetRenderInterval(TimeSpan ts)
    {
        timer.Interval = ts;
    }

    DispatcherTimer CreateTimer()
    {
        // The interval sets the resize delay, 100 ms by default. Render priority runs the tick
        // alongside WPF rendering work.
        var timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(100) };
        timer.Tick += OnTimerTick;
        return timer;
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // Stopping and restarting on each size change means a burst of changes yields one resize,
        // one interval after the last change.
        timer.Stop();
        if (timer.Interval > TimeSpan.Zero)
        {
            timer.Start();
            return;
        }
        // A zero or negative interval resizes synchronously instead; sender and args are null on
        // this path.
        OnTimerTick(null, null);
    }

    void OnTimerTick(object sender, EventArgs e)
    {
        // Stopping first makes each tick one-shot until the next size change.
        timer.Stop();
        if (GraphicsDevice == null || RenderSize.Height <= 0 || RenderSize.Width <= 0)
            return;

        DelegateHelper.RaiseEvent(this, DeviceChangeBegin, EventArgs.Empty);
        var s = DpiHelper.SizeToDevice(RenderSize, true);
        ResizePresenter((int)s.Width, (int)s.Height);
        DelegateHelper.RaiseEvent(this, DeviceChangeEnd, EventArgs.Empty);
    }

    protected virtual void ResizePresenter(int width, int height)
    {
        var param = GraphicsDevice.Presenter.Description;
        // Only the size changes; the back buffer keeps the format it was created with.
        GraphicsDevice.Presenter.Resize(width, height, (SharpDX.DXGI.Format)param.BackBufferFormat);
    }
    #endregion
}
