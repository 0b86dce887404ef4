/*
 * Draws arrays of instances in slices of at most 8192 through one dynamic structured buffer, which
 * ApplyDefaults creates and ReleaseResources disposes. Draw, DrawCount and DrawDiscard all pass
 * into DrawBatches and differ only in the count and the discard flag they hand on to
 * DrawInstances. InstanceBuffer is assigned only in ApplyDefaults here, so ApplyDefaults must run
 * before any draw call.
 */
using cytaRia;
using SharpDX.Toolkit.Graphics;

public abstract class InstanceBufferRenderer : InstancedShapePrimitive
{
    private const int BatchSize = 8192;

    protected Buffer<InstanceData> InstanceBuffer;

    /// <summary>
    /// The instance buffer holds one batch; DrawBatches refills it for every batch.
    /// </summary>
    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        InstanceBuffer = Buffer.New<InstanceData>(scene.GraphicsDevice, BatchSize, BufferFlags.StructuredBuffer | BufferFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Dynamic);
    }

    protected override void ReleaseResources()
    {
        DisposableHelper.SafeDispose(InstanceBuffer);
        base.ReleaseResources();
    }

    public void Draw(Scene2 scene, InstanceData[] instances)
    {
        DrawCount(scene, instances, instances.Length);
    }

    public void DrawCount(Scene2 scene, InstanceData[] instances, int count)
    {
        DrawBatches(scene, instances, count, false);
    }

    public void DrawDiscard(Scene2 scene, InstanceData[] instances, int count)
    {
        DrawBatches(scene, instances, count, true);
    }

    private void DrawBatches(Scene2 scene, InstanceData[] instances, int count, bool discard)
    {
        // A count of zero or below draws nothing.
        if (count > 0)
        {
            // For 20000 instances this gives two full batches from offsets 0 and 8192, then a
            // remainder of 3616 from offset 16384.
            int fullBatches = count / BatchSize;
            for (int i = 0; i < fullBatches; i++)
            {
                // Every upload uses Discard and writes at buffer offset 0, so each batch replaces
                // the previous contents rather than appending to them.
                InstanceBuffer.SetData(instances, i * BatchSize, BatchSize, 0, SetDataOptions.Discard);
                DrawInstances(scene, InstanceBuffer, BatchSize, discard);
            }

            int remainder = count % BatchSize;
            if (remainder > 0)
            {
                InstanceBuffer.SetData(instances, count - remainder, remainder, 0, SetDataOptions.Discard);
                DrawInstances(scene, InstanceBuffer, remainder, discard);
            }
        }
    }
}
