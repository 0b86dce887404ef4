/*
 * Runs a two-stage GPU cost computation and reads the results back. RunComputePasses dispatches a
 * per-tile cost effect and then a reduce effect over the candidates. AccumulateResults copies
 * costBuffer through stagingBuffer and adds it into the caller's totals, while ReadResults returns
 * the contents of resultBuffer, so both belong after the passes have run.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class GpuComputeKernel : System.IDisposable
{
    private readonly GraphicsDevice graphicsDevice;

    private readonly Effect costEffect;

    private readonly Effect reduceEffect;

    private readonly int candidateCount;

    private readonly int groupsPerCandidate;

    private readonly Texture2DBase sourceTexture;

    private readonly uint textureWidth;

    private readonly uint textureHeight;

    private readonly uint tilesX;

    private readonly uint tilesY;

    private readonly int tileWidth;

    private readonly int tileHeight;

    private readonly uint reductionGroupSize;

    private readonly Buffer<Vector4> resultBuffer;

    private readonly Buffer<float> costBuffer;

    private readonly Buffer<float> stagingBuffer;

    private readonly float[] costValues;

    private readonly float costScale;

    public void Dispose()
    {
        costEffect.Dispose();
        reduceEffect.Dispose();
        resultBuffer.Dispose();
        costBuffer.Dispose();
        stagingBuffer.Dispose();
    }

    public void RunComputePasses()
    {
        costEffect.CurrentTechnique.Passes[0].Apply();
        // X spans every group of every candidate and Y spans every tile, e.g. 8 candidates × 4
        // groups over 3 × 2 tiles gives Dispatch(32, 6, 1).
        graphicsDevice.Dispatch(candidateCount * groupsPerCandidate, (int)(tilesX * tilesY), 1);
        costEffect.CurrentTechnique.Passes[0].UnApply(false);
        reduceEffect.CurrentTechnique.Passes[0].Apply();
        // Rounded up so that trailing candidates beyond a whole multiple of reductionGroupSize get a group.
        graphicsDevice.Dispatch((int)((candidateCount + reductionGroupSize - 1) / reductionGroupSize), 1, 1);
        reduceEffect.CurrentTechnique.Passes[0].UnApply(false);
    }

    public void AccumulateResults(double[] totals)
    {
        costBuffer.GetData<float>(stagingBuffer, costValues);
        // Only the first totals.Length values are added, so totals must be no longer than
        // costValues.
        for (int i = 0; i < totals.Length; i++)
        {
            totals[i] += costValues[i];
        }
    }

    public Vector4[] ReadResults()
    {
        return resultBuffer.GetData();
    }
}
