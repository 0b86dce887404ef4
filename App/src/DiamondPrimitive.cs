/*
 * Builds a small square-based pyramid as a triangle list: an apex on the y axis above four base
 * corners in the xz plane. The constructors store two colours, and CreateVertices hands them to
 * the static builder to produce the shape's geometry. The static overloads can also be called
 * directly. The apex takes one colour and all four corners take the other.
 */
using SharpDX;
using SharpDX.Direct3D11;
using evveTix;
using evveTix.SceneGraph;
using SharpDX.Toolkit.Graphics;
using VertexPositionNormalColorTexture = evveTix.SceneGraph.VertexPositionNormalColorTexture;

public sealed class DiamondPrimitive : ShapePrimitive
{
    Color topColor;
    Color bottomColor;

    /// <summary>
    /// Defaults to a yellow-green apex and blue-violet base corners.
    /// </summary>
    public DiamondPrimitive()
        : base(ResourceUsage.Immutable)
    {
        this.topColor = Color.YellowGreen;
        this.bottomColor = Color.BlueViolet;
    }

    /// <summary>
    /// yAxisColor colours the apex on the y axis, and xzAxisColor colours the four base corners in
    /// the xz plane.
    /// </summary>
    public DiamondPrimitive(Color yAxisColor, Color xzAxisColor)
        : base(ResourceUsage.Immutable)
    {
        this.topColor = yAxisColor;
        this.bottomColor = xzAxisColor;
    }

    /// <summary>
    /// Returns the apex position, 0.01 above the base plane.
    /// </summary>
    public static Vector3 GetCenterOffset()
    {
        return new Vector3(0.0f, 0.01f, 0.0f);
    }

    protected override VertexPositionNormalColorTexture[] CreateVertices()
    {
        return CreateDiamondVertices(this.topColor, this.bottomColor);
    }

    /// <summary>
    /// White apex, black corners.
    /// </summary>
    public static VertexPositionNormalColorTexture[] CreateDiamondVertices()
    {
        return CreateDiamondVertices(Color.White, Color.Black);
    }

    public static VertexPositionNormalColorTexture[] CreateDiamondVertices(Color topCentreColor, Color botVertexColor)
    {
        Vector3 position;
        Vector3 frontVertex;
        Vector3 rightVertex;
        Vector3 backVertex;
        Vector3 leftVertex;
        // Each corner sits this far from the origin along x or z, so seen from above the base is a
        // square turned 45 degrees with diagonals 0.02 long.
        float halfTileSize = 0.01f;

        Vector2 textureCoord = Vector2.Zero;
        VertexPositionNormalColorTexture[] verts = new VertexPositionNormalColorTexture[18];

        // This apex height matches GetCenterOffset and is written separately from halfTileSize.
        position = new Vector3(0.0f, 0.01f, 0.0f);
        frontVertex = new Vector3(0.0f, 0.0f, halfTileSize);
        rightVertex = new Vector3(halfTileSize, 0.0f, 0.0f);
        backVertex = new Vector3(0.0f, 0.0f, -halfTileSize);
        leftVertex = new Vector3(-halfTileSize, 0.0f, 0.0f);

        // Vertices 0 to 11 are four side triangles, each made of the apex plus two neighbouring
        // corners.
        verts[0] = new VertexPositionNormalColorTexture(position, topCentreColor, textureCoord);
        verts[1] = new VertexPositionNormalColorTexture(rightVertex, botVertexColor, textureCoord);
        verts[2] = new VertexPositionNormalColorTexture(frontVertex, botVertexColor, textureCoord);

        verts[3] = new VertexPositionNormalColorTexture(position, topCentreColor, textureCoord);
        verts[4] = new VertexPositionNormalColorTexture(backVertex, botVertexColor, textureCoord);
        verts[5] = new VertexPositionNormalColorTexture(rightVertex, botVertexColor, textureCoord);

        verts[6] = new VertexPositionNormalColorTexture(position, topCentreColor, textureCoord);
        verts[7] = new VertexPositionNormalColorTexture(leftVertex, botVertexColor, textureCoord);
        verts[8] = new VertexPositionNormalColorTexture(backVertex, botVertexColor, textureCoord);

        verts[9] = new VertexPositionNormalColorTexture(position, topCentreColor, textureCoord);
        verts[10] = new VertexPositionNormalColorTexture(frontVertex, botVertexColor, textureCoord);
        verts[11] = new VertexPositionNormalColorTexture(leftVertex, botVertexColor, textureCoord);

        // Vertices 12 to 17 close the base with two triangles that share the right-left diagonal.
        verts[12] = new VertexPositionNormalColorTexture(frontVertex, botVertexColor, textureCoord);
        verts[13] = new VertexPositionNormalColorTexture(rightVertex, botVertexColor, textureCoord);
        verts[14] = new VertexPositionNormalColorTexture(leftVertex, botVertexColor, textureCoord);

        verts[15] = new VertexPositionNormalColorTexture(rightVertex, botVertexColor, textureCoord);
        verts[16] = new VertexPositionNormalColorTexture(backVertex, botVertexColor, textureCoord);
        verts[17] = new VertexPositionNormalColorTexture(leftVertex, botVertexColor, textureCoord);

        return verts;
    }
}
