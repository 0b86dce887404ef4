/*
 * Draws a batch of instances from a single unindexed vertex buffer with one effect. DrawInstances
 * loads four shader parameters, puts the device into default depth, no culling and opaque
 * blending, binds the buffer and layout, applies the first pass, draws, and then unapplies the
 * pass. Dispose releases the effect and the vertex buffer.
 */
using SharpDX.Toolkit.Graphics;

internal sealed class EffectRenderer : System.IDisposable
{
    private SectorMesh _sectorMesh;
    private readonly GraphicsDevice _graphicsDevice;
    private readonly Effect _effect;
    private readonly Buffer<VertexPositionTexture> _vertexBuffer;
    private VertexInputLayout _inputLayout;

    public void DrawInstances(int instanceCount, int secondCount, int thirdCount, float value)
    {
        // The three counts reach the shader as unsigned integers, and value is passed as a float.
        _effect.Parameters[ResourceStrings4.GetString(-194525864)].SetValue((uint)instanceCount);
        _effect.Parameters[ResourceStrings4.GetString(-194612640)].SetValue((uint)secondCount);
        _effect.Parameters[ResourceStrings4.GetString(-194525033)].SetValue((uint)thirdCount);
        _effect.Parameters[ResourceStrings4.GetString(-194631782)].SetValue(value);

        // States are set on every call, so nothing left over from earlier draws changes this one.
        _graphicsDevice.SetDepthStencilState(_graphicsDevice.DepthStencilStates.Default, 0);
        _graphicsDevice.SetRasterizerState(_graphicsDevice.RasterizerStates.CullNone);
        _graphicsDevice.SetBlendState(_graphicsDevice.BlendStates.Opaque);
        _graphicsDevice.ResetVertexBuffers();
        _graphicsDevice.ResetStreamOutputTargets();
        // The index buffer is cleared because Draw below is unindexed and reads vertices in buffer
        // order.
        _graphicsDevice.SetIndexBuffer(null, false, 0);
        _graphicsDevice.SetVertexBuffer(_vertexBuffer, 0);
        _graphicsDevice.SetVertexInputLayout(_inputLayout);

        _effect.CurrentTechnique.Passes[0].Apply();
        // The draw uses 48 vertices, or 16 triangles, per instance; for example, 10 instances draw
        // 480 vertices.
        _graphicsDevice.Draw(PrimitiveType.TriangleList, 48 * instanceCount, 0);
        _effect.CurrentTechnique.Passes[0].UnApply(false);
    }

    public void Dispose()
    {
        _effect.Dispose();
        _vertexBuffer.Dispose();
    }
}
