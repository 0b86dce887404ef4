using SharpDX;
using VertexPositionNormalColorTexture = evveTix.SceneGraph.VertexPositionNormalColorTexture;

/// <summary>
/// An unfilled square frame drawn on the 0..1 video quad (its world matrix comes from
/// DepthColorRenderer.ComputeProjection), placed in image pixels: around a rectangle (SetBounds)
/// or as a small marker centred on a point (SetOffsetFromPixels). Image y runs down, quad y up.
/// </summary>
public sealed class OutlineSprite : ShapePrimitive
{
    /// <summary>
    /// Side of the marker that SetOffsetFromPixels places, in image pixels.
    /// </summary>
    private const float MarkerPixels = 10f;

    /// <summary>
    /// Width of each side of the frame, as a share of the frame's size.
    /// </summary>
    private const float Border = 0.1f;

    private Matrix placement = Matrix.Identity;

    public void SetBounds(FloatRectangle bounds, float imageWidth, float imageHeight)
    {
        placement = Matrix.Scaling(bounds.Width / imageWidth, bounds.Height / imageHeight, 1f) *
            Matrix.Translation(bounds.X / imageWidth, 1f - bounds.Bottom() / imageHeight, 0f);
    }

    public void SetOffsetFromPixels(Vector2 point, int imageWidth, int imageHeight)
    {
        float half = MarkerPixels / 2f;
        SetBounds(new FloatRectangle(point.X - half, point.Y - half, MarkerPixels, MarkerPixels), imageWidth, imageHeight);
    }

    public override void Prepare(Scene2 scene)
    {
        Matrix world = GetWorldMatrix();
        SetWorldMatrix(placement * world);
        base.Prepare(scene);
        SetWorldMatrix(world);
    }

    /// <summary>
    /// Four bars along the edges of the unit square, two triangles each.
    /// </summary>
    protected override VertexPositionNormalColorTexture[] CreateVertices()
    {
        float inner = 1f - Border;
        RectangleF[] bars =
        {
            new RectangleF(0f, 0f, 1f, Border),
            new RectangleF(0f, inner, 1f, Border),
            new RectangleF(0f, Border, Border, inner - Border),
            new RectangleF(inner, Border, Border, inner - Border)
        };
        var result = new VertexPositionNormalColorTexture[bars.Length * 6];
        int k = 0;
        foreach (RectangleF bar in bars)
        {
            var a = new Vector3(bar.Left, bar.Top, 0f);
            var b = new Vector3(bar.Right, bar.Top, 0f);
            var c = new Vector3(bar.Right, bar.Bottom, 0f);
            var d = new Vector3(bar.Left, bar.Bottom, 0f);
            foreach (Vector3 p in new[] { a, b, c, a, c, d })
            {
                result[k] = new VertexPositionNormalColorTexture(p, Color.White, Vector2.Zero);
                result[k].Normal = Vector3.UnitZ;
                k++;
            }
        }
        return result;
    }
}
