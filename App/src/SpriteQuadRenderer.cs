using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Renders quads whose data is read by the effect from a bound buffer
/// </summary>
internal sealed class SpriteQuadRenderer : System.IDisposable
{
	private readonly GraphicsDevice device;
	private readonly Effect effect;
	private Buffer<VertexPositionTexture> points;
	private VertexInputLayout layout;

	private int pointCount;

	/// <summary>
	/// Constructs the instance
	/// </summary>
	/// <param name="content"></param>
	public SpriteQuadRenderer(ContentManager content)
	{
		device = GraphicsDeviceExtensions.GetGraphicsDevice(content);
		this.effect = GraphicsExtensions.LoadEffect(content, ResourceStrings4.GetString(-194608943));
		pointCount = 0;
	}

	/// <summary>
	/// Makes the input binding for count quads (six vertices each) and binds the data buffer
	/// </summary>
	public void Initialize(int count, Buffer data)
	{
		pointCount = count;
		points = Buffer.Vertex.New(device, new VertexPositionTexture[count * 6]);
		layout = VertexInputLayout.New<VertexPositionTexture>(0);
		BindBuffer(data);
	}

	/// <summary>
	/// Sets the data buffer
	/// </summary>
	/// <param name="points"></param>
	public void BindBuffer(Buffer points)
	{
		var t = effect.Parameters[ResourceStrings4.GetString(-194608372)];
		t.SetResource(points);
	}

	/// <summary>
	/// Renders the data
	/// </summary>
	/// <param name="dataOffset"></param>
	/// <param name="pointCount"></param>
	/// <param name="showTexture"></param>
	/// <param name="lightIntensity"></param>
	public void DrawQuads(uint dataOffset, uint pointCount, bool showTexture, float lightIntensity)
	{
		// Effect parameters must be set before the pass is applied, or the draw uses the previous
		// values.
		this.effect.Parameters[ResourceStrings4.GetString(-194631782)].SetValue(lightIntensity);
		this.effect.Parameters[ResourceStrings4.GetString(-194608354)].SetValue(dataOffset);
		this.effect.Parameters[ResourceStrings4.GetString(-194606832)].SetValue(pointCount);
		// The texture flag goes to the effect as a float.
		this.effect.Parameters[ResourceStrings4.GetString(-194608346)].SetValue(showTexture ? 2f : 0f);
		this.device.SetDepthStencilState(device.DepthStencilStates.Default);
		this.device.SetRasterizerState(device.RasterizerStates.CullNone);
		this.device.SetBlendState(device.BlendStates.Opaque);
		// Vertex, stream-output and index bindings are cleared so state from earlier draws cannot
		// leak into this draw.
		this.device.ResetVertexBuffers();
		this.device.ResetStreamOutputTargets();
		this.device.SetIndexBuffer(null, false, 0);
		// The quad data comes from the buffer bound with BindBuffer; this vertex buffer and layout
		// are only set as the effect's input binding.
		this.device.SetVertexBuffer<VertexPositionTexture>(this.points);
		this.device.SetVertexInputLayout(this.layout);
		this.effect.CurrentTechnique.Passes[0].Apply();
		// Each quad is two triangles, so six vertices per point; for example 10 points draw 60
		// vertices.
		device.Draw(PrimitiveType.TriangleList, (int)pointCount * 6);
		// UnApply follows Draw so the pass state does not stay bound for the next renderer.
		this.effect.CurrentTechnique.Passes[0].UnApply();
	}

	/// <summary>
	/// Disposes the object
	/// </summary>
	public void Dispose()
	{
		// The buffer passed to BindBuffer is never stored here, so it is not disposed with this
		// object.
		cytaRia.DisposableHelper.SafeDispose(this.effect, this.points);
	}
}
