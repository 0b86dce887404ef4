/*
 * Draws a screen rectangle's outline as four lines and supplies static builders for shadow and
 * per-region quad vertices. Prepare turns Bounds, given in viewport pixels, into a model matrix
 * that stretches the unit square from CreateOutlineVertices over that rectangle. It then sets a
 * flat colour on the effect, binds device state and draws the line list once per effect pass. The
 * renderer starts hidden.
 */
using evveTix.SceneGraph;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using VertexPositionNormalColorTexture = evveTix.SceneGraph.VertexPositionNormalColorTexture;

public sealed class RectangleOutlineRenderer : ShapePrimitive
{
    public Rectangle Bounds;  // Zielbereich

    #region Konstruktor
    public RectangleOutlineRenderer() : base(SharpDX.Direct3D11.ResourceUsage.Dynamic)
    {
        Visible = false;
    }
    #endregion
    #region Render / SRT / Prerender
    public override void Prepare(Scene2 scene)
    {
        // Row vectors are scaled, then translated, so model (0,0) lands on pixel (Left, Top) and
        // (1,1) on (Right, Bottom). With an 800x600 viewport and Bounds 100,50,200,100 the scale
        // is (0.5, -0.333) and the translation (-0.75, 0.833). Model (0,1) then goes to (-0.75,
        // 0.5), which is pixel (100, 150).
        Matrix modelMatrix = Matrix.Scaling(2.0f * Bounds.Width / (float)scene.GraphicsDevice.Viewport.Width,
                                            -2.0f * Bounds.Height / (float)scene.GraphicsDevice.Viewport.Height, 1.0f)
                             * Matrix.Translation(2.0f * Bounds.Left / (float)scene.GraphicsDevice.Viewport.Width - 1.0f,
                                                  -2.0f * Bounds.Top / (float)scene.GraphicsDevice.Viewport.Height + 1.0f, 0.0f);
        this.SetTransform(modelMatrix);

        // With vertex colours off, every line takes the single Tint colour, with the renderer's
        // opacity as alpha for the AlphaBlend state set below.
        this.effect.VertexColorEnabled = false;
        this.effect.DiffuseColor = this.Tint.ToVector4();
        this.effect.Alpha = this.GetOpacity();

        // Identity matrices mean the effect adds no camera or projection of its own.
        this.effect.World = Matrix.Identity;
        this.effect.View = Matrix.Identity;
        this.effect.Projection = Matrix.Identity;

        scene.GraphicsDevice.SetBlendState(scene.GraphicsDevice.BlendStates.AlphaBlend);
        scene.GraphicsDevice.SetRasterizerState(this.RasterizerState);
        scene.GraphicsDevice.SetDepthStencilState(scene.GraphicsDevice.DepthStencilStates.Default, 0);
        scene.GraphicsDevice.SetVertexBuffer<VertexPositionNormalColorTexture>(this.vertexBuffer, 0);
        scene.GraphicsDevice.SetVertexInputLayout(this.inputLayout);

        for (int i = 0; i < this.effect.Techniques.Count; i++)
        {
            for (int j = 0; j < this.effect.Techniques[i].Passes.Count; j++)
            {
                this.effect.Techniques[i].Passes[j].Apply();
                // In LineList mode the eight vertices make four separate segments, one per edge.
                scene.GraphicsDevice.Draw(PrimitiveType.LineList, this.vertices.Length, 0);
                this.effect.Techniques[i].Passes[j].UnApply(false);
            }
        }
    }
    #endregion
    protected override VertexPositionNormalColorTexture[] CreateVertices()
    {
        return CreateOutlineVertices();
    }

    public static VertexPositionNormalColorTexture[] CreateOutlineVertices()
    {
        // Consecutive pairs are the edges (0,1)-(1,1), (1,1)-(1,0), (1,0)-(0,0) and (0,0)-(0,1).
        // Texture v is 1 minus position y, and colours stay at their default.
        VertexPositionNormalColorTexture[] vertices = new VertexPositionNormalColorTexture[8];

        Vector3 pointLT = new Vector3(0, 1, 0);
        Vector3 pointTR = new Vector3(1, 1, 0);
        Vector3 pointLB = new Vector3(0, 0, 0);
        Vector3 pointBR = new Vector3(1, 0, 0);
        Vector2 vecLT = new Vector2(0, 0);
        Vector2 vecTR = new Vector2(1, 0);
        Vector2 vecLB = new Vector2(0, 1);
        Vector2 vecBR = new Vector2(1, 1);

        vertices[0].Position = pointLT;
        vertices[0].TextureCoordinate = vecLT;
        vertices[1].Position = pointTR;
        vertices[1].TextureCoordinate = vecTR;
        vertices[2].Position = pointTR;
        vertices[2].TextureCoordinate = vecTR;
        vertices[3].Position = pointBR;
        vertices[3].TextureCoordinate = vecBR;
        vertices[4].Position = pointBR;
        vertices[4].TextureCoordinate = vecBR;
        vertices[5].Position = pointLB;
        vertices[5].TextureCoordinate = vecLB;
        vertices[6].Position = pointLB;
        vertices[6].TextureCoordinate = vecLB;
        vertices[7].Position = pointLT;
        vertices[7].TextureCoordinate = vecLT;

        return vertices;
    }
    public static VertexPositionNormalColorTexture[] CreateShadowVertices(float size)
    {
        // Two black triangles, (0,s)-(s,s)-(s,0) and (s,0)-(0,0)-(0,s), cover an s-by-s square.
        // Texture coordinates also run from 0 to s, so size 2 gives up to (2,2).
        VertexPositionNormalColorTexture[] vertices = new VertexPositionNormalColorTexture[6];

        Vector3 pointLT = new Vector3(0, size, 0);
        Vector3 pointTR = new Vector3(size, size, 0);
        Vector3 pointLB = new Vector3(0, 0, 0);
        Vector3 pointBR = new Vector3(size, 0, 0);
        Vector2 vecLT = new Vector2(0, 0);
        Vector2 vecTR = new Vector2(size, 0);
        Vector2 vecLB = new Vector2(0, size);
        Vector2 vecBR = new Vector2(size, size);

        vertices[0].Position = pointLT;
        vertices[0].TextureCoordinate = vecLT;
        vertices[0].Color = Color.Black;
        vertices[1].Position = pointTR;
        vertices[1].TextureCoordinate = vecTR;
        vertices[1].Color = Color.Black;
        vertices[2].Position = pointBR;
        vertices[2].TextureCoordinate = vecBR;
        vertices[2].Color = Color.Black;
        vertices[3].Position = pointBR;
        vertices[3].TextureCoordinate = vecBR;
        vertices[3].Color = Color.Black;
        vertices[4].Position = pointLB;
        vertices[4].TextureCoordinate = vecLB;
        vertices[4].Color = Color.Black;
        vertices[5].Position = pointLT;
        vertices[5].TextureCoordinate = vecLT;
        vertices[5].Color = Color.Black;
        return vertices;
    }
    public static void FillQuadVertices(VertexPositionTexture[] r, int regionCount)
    {
        int start;
        Vector3 pointLT = new Vector3(0, 1, 0);
        Vector3 pointTR = new Vector3(1, 1, 0);
        Vector3 pointLB = new Vector3(0, 0, 0);
        Vector3 pointBR = new Vector3(1, 0, 0);

        // r needs at least 6*regionCount elements. Every region gets the same two unit-square
        // triangles, and all six of its vertices carry the region index in both texture
        // components: with regionCount 3, r[12..17] get (2,2).
        for (int i = 0; i < regionCount; i++)
        {
            start = i * 6;
            r[start + 0].Position = new Vector3(pointLT.X, pointLT.Y, pointLT.Z);
            r[start + 1].Position = new Vector3(pointTR.X, pointTR.Y, pointTR.Z);
            r[start + 2].Position = new Vector3(pointBR.X, pointBR.Y, pointBR.Z);
            r[start + 3].Position = new Vector3(pointBR.X, pointBR.Y, pointBR.Z);
            r[start + 4].Position = new Vector3(pointLB.X, pointLB.Y, pointLB.Z);
            r[start + 5].Position = new Vector3(pointLT.X, pointLT.Y, pointLT.Z);

            for (int j = 0; j < 6; j++)
                r[start + j].TextureCoordinate = new Vector2(i);
        }
    }

}
