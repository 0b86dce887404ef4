/*
 * Draws one line strip between two stored points with a BasicEffect, using the object's tint,
 * opacity and world matrix. ApplyDefaults must run before Prepare because it creates the effect
 * and the input layout. SetEndpoints only discards the vertex buffer, and the next Prepare
 * rebuilds it from the new points. Drawing is issued from Prepare, once per pass of every effect
 * technique.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed partial class LineRenderer : RenderableBase
{
	private Vector3 center;

	private Vector3 normal;

	private Vector3[] vertices;

	private Buffer<Vector3> vertexBuffer;

	private VertexInputLayout inputLayout;

	private BasicEffect effect;

	public override void ApplyDefaults(Scene2 context)
	{
		base.ApplyDefaults(context);
		inputLayout = GraphicsExtensions.CreateVertexInputLayout(0, new VertexElement[] { VertexElement.PositionTransformed<Vector3>(0, 0) });
		effect = new BasicEffect(context.GraphicsDevice);
	}

	protected override void ReleaseResources()
	{
		// The buffer is null if Prepare never ran or if SetEndpoints discarded it.
		if (vertexBuffer != null)
		{
			vertexBuffer.Dispose();
		}
		if (effect != null)
		{
			effect.Dispose();
		}
		base.ReleaseResources();
	}

	public void SetEndpoints(Vector3 center, Vector3 normal, int size, int numPoints)
	{
		this.center = center;
		this.normal = normal;
		if (vertexBuffer != null)
		{
			vertexBuffer.Dispose();
		}
		// Clearing the field is what makes the next Prepare rebuild the buffer with the new
		// points.
		vertexBuffer = null;
	}

	/// <summary>
	/// The strip runs from the first endpoint to the second.
	/// </summary>
	private void BuildVertexBuffer(Scene2 context)
	{
		// vertices is kept because Prepare uses its length, 2, as the draw count.
		vertices = new Vector3[] { center, normal };
		vertexBuffer = Buffer.Vertex.New(context.GraphicsDevice, vertices);
	}

	public override void Render(Scene2 context)
	{
	}

	public override void Prepare(Scene2 context)
	{
		if (vertexBuffer == null)
		{
			BuildVertexBuffer(context);
		}
		effect.VertexColorEnabled = false;
		effect.DiffuseColor = Tint.ToVector4();
		effect.Alpha = GetOpacity();
		effect.View = context.View;
		effect.Projection = context.Projection;
		context.GraphicsDevice.SetBlendState(context.GraphicsDevice.BlendStates.AlphaBlend);
		context.GraphicsDevice.SetRasterizerState(context.GraphicsDevice.RasterizerStates.CullNone);
		// Alpha blending with the default depth state, so the line is depth-tested like other
		// geometry.
		context.GraphicsDevice.SetDepthStencilState(context.GraphicsDevice.DepthStencilStates.Default, 0);
		context.GraphicsDevice.SetVertexBuffer(vertexBuffer, 0);
		context.GraphicsDevice.SetVertexInputLayout(inputLayout);
		effect.World = GetWorldMatrix();
		for (int i = 0; i < effect.Techniques.Count; i++)
		{
			for (int j = 0; j < effect.Techniques[i].Passes.Count; j++)
			{
				effect.Techniques[i].Passes[j].Apply();
				context.GraphicsDevice.Draw(PrimitiveType.LineStrip, vertices.Length, 0);
				effect.Techniques[i].Passes[j].UnApply(false);
			}
		}
	}
}
