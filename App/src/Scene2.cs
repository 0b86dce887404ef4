using cytaRia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using Color = SharpDX.Color;
using evveTix.Optics;
using SharpDX;
using SharpDX.Direct3D11;

public class Scene2 : INotifyPropertyChanged, IMatrixReceiver, IDisposable
{
  protected readonly List<RenderableBase> pieces = new List<RenderableBase>();
  private List<RenderableBase> pickables = new List<RenderableBase>();

  public int Count => pieces.Count;

  private IServiceProvider services;
  public IServiceProvider Services
  {
    get
    {
      return services;
    }
    private set
    {
      services = value;
    }
  }

  private ContentManager content;
  public ContentManager Content
  {
    get
    {
      return content;
    }
    private set
    {
      content = value;
    }
  }

  private RenderTarget2D offscreenRenderTarget2D;

  private DepthStencilBuffer offscreenDepthStencilBuffer;
  protected DepthStencilBuffer GetDepthBuffer()
  {
    return offscreenDepthStencilBuffer;
  }
  private void SetDepthBuffer(DepthStencilBuffer buffer)
  {
    offscreenDepthStencilBuffer = buffer;
  }

  protected PixelSampleEffect colorPicker;

  private Camera defaultCamera;
  public Camera DefaultCamera
  {
    get
    {
      return defaultCamera;
    }
    set
    {
      defaultCamera = value;
      UpdateProjection();
    }
  }

  private SpriteBatch spriteBatch;
  public SpriteBatch SpriteBatch
  {
    get
    {
      return spriteBatch;
    }
    private set
    {
      spriteBatch = value;
    }
  }

  private GraphicsDevice graphicsDevice;
  public GraphicsDevice GraphicsDevice
  {
    get
    {
      return graphicsDevice;
    }
    private set
    {
      graphicsDevice = value;
    }
  }

  private DepthStencilBuffer depthStencilBuffer;
  public DepthStencilBuffer DepthStencilBuffer
  {
    get
    {
      return depthStencilBuffer;
    }
    private set
    {
      depthStencilBuffer = value;
    }
  }

  private Matrix view;
  public Matrix View
  {
    get
    {
      return view;
    }
    set
    {
      view = value;
    }
  }

  private Matrix projection;
  public Matrix Projection
  {
    get
    {
      return projection;
    }
    private set
    {
      projection = value;
    }
  }

  private Light light;
  public Light Light
  {
    get
    {
      return light;
    }
    set
    {
      light = value;
    }
  }

  private ViewportF defaultViewport;
  public ViewportF DefaultViewport
  {
    get
    {
      return defaultViewport;
    }
    private set
    {
      defaultViewport = value;
      UpdateProjection();
    }
  }

  public static readonly Vector3 CameraPosition = new Vector3(0, 1.5f, 3.5f);
  public static readonly Vector3 CameraPosition_360 = new Vector3(0, 1.5f, 2.5f);
  public static readonly Vector3 CameraUp = new Vector3(0, 1, 0);
  public static readonly float CameraFieldOfView = 75;
  public static readonly Vector3 LightPosition = CameraPosition + new Vector3(0, 1, -1);
  public static readonly float AmbientIntensity = 0.5f;

  public static Vector3 GetCameraPosition(bool radical_360)
  {
    if (!radical_360)
      return CameraPosition;
    else
      return CameraPosition_360;
  }

  public static Light CreateDefaultLight()
  {
    return new Light
    {
      Position = LightPosition,
      AmbientLightIntensity = AmbientIntensity,
    };
  }

  public static Camera CreateDefaultCamera()
  {
    return new Camera
    {
      Position = CameraPosition,
      Target = CameraUp,
      FieldOfViewInDegrees = CameraFieldOfView,
    };
  }

  public void Initialize(IServiceProvider services)
  {
    if (services == null)
      throw new ArgumentNullException("services");

    this.Services = services;
    this.Content = new ZipContentManager(Services);
    this.GraphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(Content);
    this.DepthStencilBuffer = GraphicsDevice.Presenter.DepthStencilBuffer;

    this.Light = CreateDefaultLight();
    // The setter already calls UpdateProjection, but the viewport is still default here, so the
    // projection is only computed at the next line.
    this.DefaultCamera = CreateDefaultCamera();
    this.View = this.DefaultCamera.View;

    // Setting the viewport runs UpdateProjection, so DefaultCamera has to be set before this line.
    this.DefaultViewport = GraphicsDevice.Presenter.DefaultViewport;
    this.SpriteBatch = new SpriteBatch(this.GraphicsDevice, 2048);

    CreateOffscreenTargets();

    colorPicker = new PixelSampleEffect(Content);
  }

  public virtual void Resize(int width, int height)
  {
    // Zero or negative sizes are ignored, so the presenter and offscreen targets keep their last
    // valid size.
    if (width > 0 && height > 0)
    {
      var format = GraphicsDevice.BackBuffer.Description.Format;
      GraphicsDevice.Presenter.Resize(width, height, format);
      // The viewport is refreshed first so the projection matches the new size. The offscreen
      // targets are then remade at the new back-buffer size, because SampleColor divides by their
      // size and bounds-checks against it.
      DefaultViewport = GraphicsDevice.Presenter.DefaultViewport;
      this.offscreenRenderTarget2D.Dispose();
      GetDepthBuffer().Dispose();

      CreateOffscreenTargets();

      this.DepthStencilBuffer = GraphicsDevice.Presenter.DepthStencilBuffer;
    }
  }

  private void CreateOffscreenTargets()
  {
    this.offscreenRenderTarget2D = GraphicsExtensions.CreateRenderTarget(GraphicsDevice, GraphicsDevice.Presenter.BackBuffer.Width, GraphicsDevice.Presenter.BackBuffer.Height, PixelFormats2.Rgba8Unorm, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);
    // The depth buffer is sized to the offscreen target, not the window, so both can be bound
    // together in Pick.
    SetDepthBuffer(GraphicsExtensions.CreateDepthStencilBuffer(GraphicsDevice, this.offscreenRenderTarget2D.Width, this.offscreenRenderTarget2D.Height, GraphicsDevice.DepthStencilBuffer.DepthFormat, false, 1));
  }

  public void UpdateProjection()
  {
    // A zero-sized viewport, such as a minimized window, would give a zero or undefined aspect
    // ratio, so the last projection is kept.
    if (DefaultViewport.Width <= 0 || DefaultViewport.Height <= 0)
      return;

    // Works on a clone so that DefaultCamera keeps its own fields of view and resolution, and only
    // Projection changes.
    var camera = DefaultCamera.Clone();
    // When the viewport is wider than the camera's own aspect, the vertical field of view is kept
    // and the horizontal one widened; otherwise the horizontal one is kept and the vertical one
    // derived. Example: a vertical 60 degrees at aspect 2 gives tan 30° × 2 ≈ 1.155, so the
    // horizontal angle is 2 × atan(1.155) ≈ 98 degrees.
    if (DefaultViewport.AspectRatio > camera.AspectRatio)
    {
      var tan = Math.Tan(MathUtil.DegreesToRadians(camera.VerticalFieldOfViewInDegrees / 2));
      var atan = Math.Atan2(Math.Abs(tan * DefaultViewport.AspectRatio), Math.Sign(tan * DefaultViewport.AspectRatio));
      camera.HorizontalFieldOfViewInDegrees = 2 * MathUtil.RadiansToDegrees((float)atan);
    }
    else
    {
      var tan = Math.Tan(MathUtil.DegreesToRadians(camera.HorizontalFieldOfViewInDegrees / 2));
      var atan = Math.Atan2(Math.Abs(tan / DefaultViewport.AspectRatio), Math.Sign(tan / DefaultViewport.AspectRatio));
      camera.VerticalFieldOfViewInDegrees = 2 * MathUtil.RadiansToDegrees((float)atan);
    }
    camera.ResolutionWidth = (int)Math.Round(DefaultViewport.Width);
    camera.ResolutionHeight = (int)Math.Round(DefaultViewport.Height);
    camera.PixelAspectRatio = 1;
    Projection = camera.Projection;
  }

  public virtual void Update()
  {
    foreach (var drawable in pieces)
      drawable.ApplyDefaults(this);
  }

  private bool isDisposed;
  public bool IsDisposed
  {
    get
    {
      return isDisposed;
    }
    private set
    {
      isDisposed = value;
    }
  }

  public void Dispose()
  {
    // Repeated calls do nothing, so every resource is released only once.
    if (IsDisposed)
      return;
    DisposeResources();
    IsDisposed = true;
  }

  protected virtual void DisposeResources()
  {
    // Pieces are disposed in reverse order of insertion, before the shared device resources they
    // may still use.
    DisposableHelper.SafeDispose(pieces.Cast<object>().Reverse().ToArray());
    DisposableHelper.SafeDispose(colorPicker, GetDepthBuffer(), offscreenRenderTarget2D, SpriteBatch, Content);
  }

  public void InsertComponent(int ix, RenderableBase drawable)
  {
    pieces.Insert(ix, drawable);
  }

  public void AddComponent(RenderableBase drawable)
  {
    pieces.Add(drawable);
  }

  public void RemoveComponent(RenderableBase drawable)
  {
    pieces.Remove(drawable);
  }

  private static Color IndexToColor(int index)
  {
    // Packs a pickable index into green (high byte) and blue (low byte), with red fixed at 128 so
    // a hit never reads as the black clear color. Example: index 300 gives (128, 1, 44). Indices
    // of 65536 or more no longer fit in the two channels.
    return new Color(128, index / 256, index % 256);
  }
  private static int ColorToIndex(Color color)
  {
    // Inverse of IndexToColor; red is ignored here and only tested for non-zero by Pick. Example:
    // G=1, B=44 gives 300.
    return color.G * 256 + color.B;
  }

  public Vector4 RegisterPickable(RenderableBase drawable)
  {
    pickables.Add(drawable);
    var index = pickables.Count - 1;
    return IndexToColor(index).ToVector4();
  }

  /// <summary>
  /// Vraća pick face iz scene
  /// </summary>
  public RenderableBase Pick(Vector2 location)
  {
    // Pieces call RegisterPickable while rendering, so the list is rebuilt on every pick and an
    // index only matches the colors drawn during this same call.
    pickables.Clear();

    GraphicsDevice.SetDepthStencilState(GraphicsDevice.DepthStencilStates.Default);
    GraphicsDevice.SetBlendState(GraphicsDevice.BlendStates.Opaque);

    try
    {
      GraphicsDevice.SetRenderTargets((DepthStencilView)GetDepthBuffer(), (RenderTargetView)offscreenRenderTarget2D);
      GraphicsDevice.Viewport = DefaultViewport;
      GraphicsDevice.Clear(Color.Black);
      for (int i = 0; i < pieces.Count; i++)
        pieces[i].Render(this);
      var color = SampleColor(location);

      RenderableBase drawable = null;
      // Red stays zero only where nothing pickable was drawn or the location fell outside the
      // target, so zero means no hit and null is returned.
      if (color.R != 0)
      {
        var ix = ColorToIndex(color);
        drawable = pickables[ix];

        if (drawable != null && drawable.SupportsPicking())
        {
          GraphicsDevice.SetRenderTargets((DepthStencilView)GetDepthBuffer(), (RenderTargetView)offscreenRenderTarget2D);
          GraphicsDevice.Viewport = DefaultViewport;
          GraphicsDevice.Clear(Color.Black);

          GraphicsDevice.SetDepthStencilState(GraphicsDevice.DepthStencilStates.Default);
          GraphicsDevice.SetBlendState(GraphicsDevice.BlendStates.Opaque);

          // A second pass on a freshly cleared target lets the hit piece refine the pick itself,
          // using a callback that samples the same location again.
          drawable.ApplyColorSource(this, () => { return SampleColor(location); });
        }
      }
      return drawable;
    }
    finally
    {
      GraphicsDevice.SetRenderTargets((DepthStencilView)this.DepthStencilBuffer, (RenderTargetView)GraphicsDevice.Presenter.BackBuffer);
      GraphicsDevice.Viewport = DefaultViewport;
    }
  }

  private Color SampleColor(Vector2 location)
  {
    // Unbinds the offscreen target so it can be read as a shader resource by the sampling effect.
    GraphicsDevice.ResetTargets();
    int x = (int)location.X;
    int y = (int)location.Y;
    if (x >= 0 && x < offscreenRenderTarget2D.Width && y >= 0 && y < offscreenRenderTarget2D.Height)
    {
      // The pixel location is turned into 0..1 texture coordinates. Example: (320, 240) on a
      // 640×480 target gives (0.5, 0.5).
      var r_xy = location / new Vector2(offscreenRenderTarget2D.Width, offscreenRenderTarget2D.Height);
      var sample = colorPicker.SamplePixel(offscreenRenderTarget2D, r_xy);
      return new Color(sample);
    }
    return Color.Black;
  }

  public Vector3 Project(Vector3 p)
  {
    return DefaultViewport.Project(p, Projection, View, Matrix.Identity);
  }
  public Vector3 Unproject(Vector3 p)
  {
    return DefaultViewport.Unproject(p, Projection, View, Matrix.Identity);
  }

  public virtual void Draw()
  {
    GraphicsDevice.Clear(Color.CornflowerBlue);
    foreach (var drawable in pieces)
      drawable.Prepare(this);
  }

  public void Present()
  {
    GraphicsDeviceExtensions.PresentSafely(GraphicsDevice);
  }

  public void RenderFrame()
  {
    GraphicsDevice.SetRenderTargets((RenderTargetView)GraphicsDevice.Presenter.BackBuffer);
    GraphicsDevice.Viewport = DefaultViewport;

    Draw();
  }

  public void DrawAndPresent()
  {
    RenderFrame();
    Present();
  }

  public byte[] CaptureImage(ImageFileType filetype)
  {
    using (var stream = new MemoryStream())
    {
      using (var imageExporter = new FrameCapture(GraphicsDevice))
      {
        imageExporter.SaveImage(stream, filetype);
        return stream.ToArray();
      }
    }
  }

  public virtual void NotifyStateChanged()
  {
    RaisePropertyChanged(ResourceStrings4.GetString(-194607195));
  }

  public void NotifyPending()
  {
    RaisePropertyChanged(ResourceStrings4.GetString(-194617781));
  }

  public event PropertyChangedEventHandler PropertyChanged;
  protected virtual void RaisePropertyChanged(string propName)
  {
    DelegateHelper.RaiseEvent(this, PropertyChanged, propName);
  }

  void IMatrixReceiver.ReceiveMatrix(Matrix projection)
  {
    this.Projection = projection;
  }
}
