/*
 * Renders a source texture through a radial lens distortion by drawing a full-screen grid mesh
 * whose texture coordinates are pre-warped. InitializeGeometry builds a (width+1)×(height+1)
 * vertex lattice spanning device space from -1 to 1 and indexes it as two triangles per cell. Each
 * vertex keeps its undistorted position but samples the source at a point moved by a polynomial in
 * the squared radius, using the destination camera's K1, K2 and aspect ratio. ApplyDistortion
 * binds the texture, target and mesh buffers, draws once and returns the render target.
 */
using System;

using evveTix.Optics;

using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class DistortionPass : RenderPass
{
    #region private state

    private Camera dstCamera;

    private EffectParameter texture1Sampler;

    private readonly int gridometryHeight;
    private readonly int gridometryWidth;

    private VertexPositionTexture[] gridometry;

    private int[] gridometryIndices;
    private readonly Buffer<VertexPositionTexture> gridometryVertexBuffer;
    private readonly Buffer<int> gridometryIndexBuffer;
    private VertexInputLayout gridometryInputLayout;

    #endregion

    public override void Dispose()
    {
        this.gridometryVertexBuffer.Dispose();
        this.gridometryIndexBuffer.Dispose();
        base.Dispose();
    }

    public Texture2DBase ApplyDistortion(Texture2DBase sourceTexture)
    {
        this.texture1Sampler.SetResource<Texture2DBase>(sourceTexture);
        this.BindTargets();
        // Opaque blending and no depth test make every grid pixel overwrite the target; culling is
        // off so triangle winding does not matter.
        this.device.SetBlendState(this.device.BlendStates.Opaque);
        this.device.SetRasterizerState(this.device.RasterizerStates.CullNone);
        this.device.SetDepthStencilState(this.device.DepthStencilStates.None, 0);

        this.device.SetVertexInputLayout(this.gridometryInputLayout);
        this.device.SetVertexBuffer<VertexPositionTexture>(this.gridometryVertexBuffer, 0);
        this.device.SetIndexBuffer((SharpDX.Toolkit.Graphics.Buffer) this.gridometryIndexBuffer, true, 0);

        this.effect.CurrentTechnique.Passes[0].Apply();
        this.device.DrawIndexed(PrimitiveType.TriangleList, this.gridometryIndices.Length, 0, 0);
        this.effect.CurrentTechnique.Passes[0].UnApply(false);

        this.OnAfterRender();

        return this.target;
    }

    private void InitializeGeometry()
    {
        // One more vertex than cells in each direction: a 2×2 grid needs 3×3 = 9 vertices.
        this.gridometry= new VertexPositionTexture[(this.gridometryWidth + 1) * (this.gridometryHeight + 1)];

        for (int y= 0; y < this.gridometryHeight + 1; y++)
        {
            for (int x= 0; x < this.gridometryWidth + 1; x++)
            {
                VertexPositionTexture vertex= default(VertexPositionTexture);

                // Texture coordinates run from 0 to 1 inclusive; with gridometryWidth 4, x = 0..4
                // gives 0, 0.25, 0.5, 0.75, 1.
                vertex.TextureCoordinate.X= (float) x / this.gridometryWidth;
                vertex.TextureCoordinate.Y= (float) y / this.gridometryHeight;

                // Position takes the undistorted grid point, while the texture coordinate is
                // replaced next by the distorted lookup, so the whole warp lives in the sampling.
                vertex.Position= new Vector3(GridToScreenCoordinates(vertex.TextureCoordinate), 0.0f);
                vertex.TextureCoordinate= GetRectilinearTexturePoint(vertex.TextureCoordinate);

                this.gridometry[GridometryVertexIndex(y, x)]= vertex;
            }
        }

        // Six indices per cell: two triangles of three vertices each.
        this.gridometryIndices= new int[this.gridometryWidth * this.gridometryHeight * 2 * 3];

        for (int y= 0; y < this.gridometryHeight; y++)
        {
            for (int x= 0; x < this.gridometryWidth; x++)
            {
                int quadrupletIndex= (y * this.gridometryWidth + x) * 6;

                // First triangle is (row y, x), (row y, x+1), (row y+1, x); the second is (row
                // y+1, x), (row y, x+1), (row y+1, x+1), so both share the cell's diagonal.
                this.gridometryIndices[quadrupletIndex + 0]= GridometryVertexIndex(y + 0, x + 0);
                this.gridometryIndices[quadrupletIndex + 1]= GridometryVertexIndex(y + 0, x + 1);
                this.gridometryIndices[quadrupletIndex + 2]= GridometryVertexIndex(y + 1, x + 0);

                this.gridometryIndices[quadrupletIndex + 3]= GridometryVertexIndex(y + 1, x + 0);
                this.gridometryIndices[quadrupletIndex + 4]= GridometryVertexIndex(y + 0, x + 1);
                this.gridometryIndices[quadrupletIndex + 5]= GridometryVertexIndex(y + 1, x + 1);
            }
        }
    }

    /// <summary>
    /// Row-major index into the lattice; each row holds gridometryWidth + 1 vertices, so with width
    /// 2 the vertex (y=1, x=2) is 1*3+2 = 5.
    /// </summary>
    private int GridometryVertexIndex(int y, int x)
        => y * (this.gridometryWidth + 1) + x;

    private Vector2 GetRectilinearTexturePoint(Vector2 gridTexturePoint)
    {
        Vector2 deviceCoordinates= GridToScreenCoordinates(gridTexturePoint);
        Vector2 distortedCoordinates= DistortScreenCoordinates(deviceCoordinates);
        return ScreenToGridCoordinates(distortedCoordinates);
    }

    private Vector2 DistortScreenCoordinates(Vector2 deviceCoordinates)
    {
        // Only x is scaled by the aspect ratio so the radius uses equal units both ways; the
        // scaled values feed only r², while the unscaled coordinates are multiplied.
        float x= deviceCoordinates.X * this.dstCamera.AspectRatio;
        float y= deviceCoordinates.Y;

        float r2= x * x + y * y;
        // Factor is 1 + K1·r² + K2·r⁴; e.g. K1 = 0.1, K2 = 0 at r² = 1 gives 1.1, so that point
        // samples 10% further from the center.
        float distortionCoefficient= 1.0f + this.dstCamera.K1 * r2 + this.dstCamera.K2 * r2 * r2;
        deviceCoordinates.X *= distortionCoefficient;
        deviceCoordinates.Y *= distortionCoefficient;
        return deviceCoordinates;
    }

    private Vector2 GridToScreenCoordinates(Vector2 gridTexturePoint)
    {
        Vector2 cameraCoordinates;

        // Maps grid 0..1 to device -1..1 and flips Y so grid row 0 becomes +1; e.g. (0.25, 0.25)
        // becomes (-0.5, 0.5).
        cameraCoordinates.X= 2.0f * gridTexturePoint.X - 1.0f;
        cameraCoordinates.Y= -2.0f * gridTexturePoint.Y + 1.0f;

        return cameraCoordinates;
    }

    private Vector2 ScreenToGridCoordinates(Vector2 deviceCoordinates)
    {
        Vector2 gridCoordinates;

        // Inverse of GridToScreenCoordinates: (-0.5, 0.5) returns to (0.25, 0.25); distorted
        // points beyond ±1 land outside 0..1.
        gridCoordinates.X= 0.5f * (deviceCoordinates.X + 1.0f);
        gridCoordinates.Y= -0.5f * (deviceCoordinates.Y - 1.0f);

        return gridCoordinates;
    }
}
