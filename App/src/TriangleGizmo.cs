/*
 * Draws a small triangle outline at a position and a line from the normal point to that position,
 * using a basic effect tinted with the gizmo's color and opacity. Configure stores the scale,
 * normal and position and drops the line buffer. The next Prepare then rebuilds the buffer through
 * InitResources before drawing. Drawing happens in Prepare; Render here is empty. ReleaseResources
 * disposes the two buffers and the effect.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed partial class TriangleGizmo : RenderableBase
{
    /// <summary>
    /// One over the viewport width and height, set by Configure and used to scale the triangle.
    /// </summary>
    Vector2 fScale;
    Vector3 fNormal;
    Vector3 fPosition;

    protected Vector3[] TrianglePoints;

    protected Buffer<Vector3> TriangleVertexBuffer;
    protected VertexInputLayout TriangleInputLayout;

    Vector3[] fVertices;

    Buffer<Vector3> fVertexBuffer2;
    VertexInputLayout fInputLayout2;
    BasicEffect fBasicEffect;

    public TriangleGizmo() : base()
    {
        TrianglePoints = CreateTrianglePoints();
    }

    protected Vector3[] CreateTrianglePoints()
    {
        // Points on the unit circle at 90, -30 and 210 degrees. The first point is repeated, so a
        // four-vertex line strip closes the outline.
        Vector3[] result =
        {
            new Vector3() { X = 0.0f, Y = 1.0f, Z = 0.0f },
            new Vector3() { X = 0.866f, Y = -0.5f, Z = 0.0f },
            new Vector3() { X = -0.866f, Y = -0.5f, Z = 0.0f },
            new Vector3() { X = 0.0f, Y = 1.0f, Z = 0.0f },
        };
        return result;
    }

    protected override void ReleaseResources()
    {
        if (TriangleVertexBuffer != null)
            TriangleVertexBuffer.Dispose();
        if (fVertexBuffer2 != null)
            fVertexBuffer2.Dispose();
        if (fBasicEffect != null)
            fBasicEffect.Dispose();

        base.ReleaseResources();
    }

    public void Configure(Vector3 normal, Vector3 position, int width, int height)
    {
        // A width or height of zero makes the matching scale infinite.
        fScale = new Vector2(1.0f / width, 1.0f / height);
        fNormal = normal;
        fPosition = position;
        if (fVertexBuffer2 != null)
            fVertexBuffer2.Dispose();
        // Nulling the buffer is what makes the next Prepare call InitResources again.
        fVertexBuffer2 = null;
    }

    /// <summary>
    /// The triangle buffer and the effect are made once; the second strip runs from the normal
    /// point to the position and is rebuilt after each Configure.
    /// </summary>
    private void InitResources(Scene2 context)
    {
        if (TriangleVertexBuffer == null)
        {
            TriangleVertexBuffer = Buffer.Vertex.New(context.GraphicsDevice, TrianglePoints);
            TriangleInputLayout = GraphicsExtensions.CreateVertexInputLayout(0, new VertexElement[] { VertexElement.PositionTransformed<Vector3>(0, 0) });
            fBasicEffect = new BasicEffect(context.GraphicsDevice);
        }
        // The normal is used as a point, the start of the line that ends at the position.
        fVertices = new Vector3[] { fNormal, fPosition };
        fVertexBuffer2 = Buffer.Vertex.New(context.GraphicsDevice, fVertices);
        // The line reuses the triangle's layout, since both buffers hold plain Vector3 positions.
        fInputLayout2 = TriangleInputLayout;
    }

    public override void Render(Scene2 context)
    {
    }

    public override void Prepare(Scene2 context)
    {
        int i, j, k, m;

        // Runs on the first Prepare and on the first Prepare after each Configure.
        if (fVertexBuffer2 == null)
            InitResources(context);

        fBasicEffect.VertexColorEnabled = false;
        fBasicEffect.DiffuseColor = Tint.ToVector4();
        fBasicEffect.Alpha = GetOpacity();
        fBasicEffect.View = context.View;
        fBasicEffect.Projection = context.Projection;

        // Alpha blending carries the opacity, and culling is off, so the outline is drawn from
        // either side.
        context.GraphicsDevice.SetBlendState(context.GraphicsDevice.BlendStates.AlphaBlend);
        context.GraphicsDevice.SetRasterizerState(context.GraphicsDevice.RasterizerStates.CullNone);
        context.GraphicsDevice.SetDepthStencilState(context.GraphicsDevice.DepthStencilStates.Default, 0);

        context.GraphicsDevice.SetVertexBuffer(TriangleVertexBuffer);
        context.GraphicsDevice.SetVertexInputLayout(TriangleInputLayout);

        // Scaling comes before translation, so the triangle shrinks about its own center and is
        // then moved to the position. Example: a width of 800 gives an X scale of 1/1600, making
        // the triangle about 0.0011 wide.
        Matrix world = Matrix.Scaling(fScale.X * 0.5f, fScale.Y * 0.5f, 1.0f) *
            Matrix.Translation(fPosition.X, fPosition.Y, fPosition.Z);
        // The gizmo's world matrix is applied on top of the local scale and translation.
        fBasicEffect.World = world * GetWorldMatrix();
        for (i = 0; i < fBasicEffect.Techniques.Count; i++)
        {
            for (k = 0; k < fBasicEffect.Techniques[i].Passes.Count; k++)
            {
                fBasicEffect.Techniques[i].Passes[k].Apply();
                // Each pass draws all four points as one strip, giving three segments.
                context.GraphicsDevice.Draw(PrimitiveType.LineStrip, TrianglePoints.Length);
                fBasicEffect.Techniques[i].Passes[k].UnApply();
            }
        }

        context.GraphicsDevice.SetVertexBuffer(fVertexBuffer2);
        context.GraphicsDevice.SetVertexInputLayout(fInputLayout2);

        // The line's vertices are already in place, so only the gizmo's world matrix is used.
        fBasicEffect.World = GetWorldMatrix();
        for (j = 0; j < fBasicEffect.Techniques.Count; j++)
        {
            for (m = 0; m < fBasicEffect.Techniques[j].Passes.Count; m++)
            {
                fBasicEffect.Techniques[j].Passes[m].Apply();
                // Each pass draws the two points as a single segment.
                context.GraphicsDevice.Draw(PrimitiveType.LineStrip, fVertices.Length);
                fBasicEffect.Techniques[j].Passes[m].UnApply();
            }
        }
    }
}
