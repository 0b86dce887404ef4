using evveTix.SceneGraph;
using SharpDX;
using SharpDX.Direct3D11;

public sealed class MirroredVertexMesh : ShapePrimitive
{
    public MirroredVertexMesh() : base(ResourceUsage.Immutable)
    {
        UseLighting = true;
    }

    protected override VertexPositionNormalColorTexture[] CreateVertices()
    {
        return BuildMirroredVertices();
    }

    /// <summary>
    /// Returns twice the diamond's vertices: the original set, then a copy rotated by pi about X.
    /// Only positions are rotated; normals are copied unchanged.
    /// </summary>
    public static VertexPositionNormalColorTexture[] BuildMirroredVertices()
    {
        VertexPositionNormalColorTexture[] source = DiamondPrimitive.CreateDiamondVertices();
        VertexPositionNormalColorTexture[] result = new VertexPositionNormalColorTexture[source.Length * 2];
        for (int i = 0; i < source.Length; i++)
            result[i] = source[i];

        Matrix flip = Matrix.RotationX(MathUtil.Pi);
        for (int i = source.Length; i < result.Length; i++)
        {
            result[i] = source[i - source.Length];
            result[i].Position = Vector3.TransformCoordinate(result[i].Position, flip);
        }
        return result;
    }
}
