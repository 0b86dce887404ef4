using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>Runs the error and reduction compute passes on the GPU.</summary>
public sealed class GpuBatchProcessor : IDisposable
{
    private readonly GraphicsDevice graphicsDevice;

    private readonly Effect distanceEffect;

    private readonly Effect reduceEffect;

    private readonly int errorCount;

    private readonly int featureCount;

    private readonly int groupsPerFeature;

    private readonly int sampleCount;

    private readonly int templateCount;

    private readonly Texture2DBase inputTexture;

    private readonly uint threadsX;

    private readonly uint threadsY;

    private readonly uint blocksX;

    private readonly uint blocksY;

    private readonly uint strideX;

    private readonly uint strideY;

    private readonly uint offsetX;

    private readonly uint offsetY;

    private readonly int paddedWidth;

    private readonly int paddedHeight;

    private readonly uint reduceGroupSize;

    private readonly SharpDX.Toolkit.Graphics.Buffer<Vector4> neighborBuffer;

    private readonly SharpDX.Toolkit.Graphics.Buffer<float> errorBuffer;

    private readonly SharpDX.Toolkit.Graphics.Buffer<float> stagingBuffer;

    private readonly float[] errorData;

    private readonly float weight;

    private readonly float[] weights;

    private readonly EffectParameter weightsParameter;

    /// <summary>
    /// Four poses per template over sampleCount camera slices of the input texture, one error per
    /// pose. The effects are named after their fields and the weights parameter is bound by its
    /// field name (RenderPass.BindEffectParameters), as the source holds no names for them; the
    /// dispatch layout is one group per feature and block.
    /// </summary>
    public GpuBatchProcessor(SharpDX.Toolkit.Content.ContentManager content, int templateCount, int sampleCount, Texture2DBase inputTexture, int width, int height)
    {
        this.graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        this.distanceEffect = GraphicsExtensions.LoadEffect(content, nameof(distanceEffect));
        this.reduceEffect = GraphicsExtensions.LoadEffect(content, nameof(reduceEffect));
        this.templateCount = templateCount;
        this.sampleCount = sampleCount;
        this.inputTexture = inputTexture;
        this.paddedWidth = width;
        this.paddedHeight = height;
        this.featureCount = templateCount * 4;
        this.errorCount = this.featureCount;
        this.groupsPerFeature = 1;
        this.blocksX = 1;
        this.blocksY = 1;
        this.reduceGroupSize = 1;
        this.weight = 1f;
        this.weights = new float[this.featureCount];
        this.errorData = new float[this.errorCount];
        this.neighborBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<Vector4>(this.graphicsDevice, this.featureCount * sampleCount, true);
        this.errorBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(this.graphicsDevice, this.errorCount, true);
        this.stagingBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(this.graphicsDevice, this.errorCount);
        RenderPass.BindEffectParameters(this, this.reduceEffect);
    }

    /// <summary>Gets the distance errors.</summary>
    /// <returns>The error buffer.</returns>
    public SharpDX.Toolkit.Graphics.Buffer<float> GetResultBuffer() => this.errorBuffer;

    /// <summary>Runs the distance pass and then the weighted reduction pass.</summary>
    /// <param name="root">The feature that gets the weight when not all are used.</param>
    /// <param name="useAll">if set to <c>true</c> every feature gets the weight.</param>
    public void RunWeightedPasses(int root, bool useAll)
    {
        // The distance pass must finish writing errors before the reduction reads them, so the two
        // dispatches keep this order.
        this.distanceEffect.CurrentTechnique.Passes[0].Apply();
        // X covers every group of every feature; Y covers every block, e.g. 4 features with 8
        // groups each over 3x2 blocks dispatch 32 by 6 groups.
        this.graphicsDevice.Dispatch(this.featureCount * this.groupsPerFeature, (int)(this.blocksX * this.blocksY), 1);
        this.distanceEffect.CurrentTechnique.Passes[0].UnApply();
        if (useAll)
        {
            // Only the first featureCount entries are rewritten; any entries past that keep their
            // earlier values.
            for (var i = 0; i < this.featureCount; i++)
            {
                this.weights[i] = this.weight;
            }
        }
        else
        {
            // Every weight is cleared first so a root chosen on an earlier call does not keep its
            // weight.
            for (var i = 0; i < this.featureCount; i++)
            {
                this.weights[i] = 0;
            }

            // Root must be in 0..featureCount-1; any other index throws before the weights are
            // uploaded.
            this.weights[root] = this.weight;
        }

        // The weights are uploaded after they are filled and before the reduction pass that reads
        // them.
        this.weightsParameter.SetValue(this.weights);

        this.reduceEffect.CurrentTechnique.Passes[0].Apply();
        // The group count rounds up, so with errorCount 1000 and group size 256 four groups run and
        // the last 232 errors get a group.
        this.graphicsDevice.Dispatch((int)((this.errorCount + this.reduceGroupSize - 1) / this.reduceGroupSize), 1, 1);
        this.reduceEffect.CurrentTechnique.Passes[0].UnApply();
    }

    /// <summary>Adds the error data to the given sums.</summary>
    /// <param name="data">The data.</param>
    public void ReadBackResults(double[] data)
    {
        // The copy goes through the staging buffer because the GPU error buffer is read back into
        // errorData on the CPU.
        this.errorBuffer.GetData(this.stagingBuffer, this.errorData);
        // Data must be no longer than errorData; results are added, so callers clear the sums
        // before the first read.
        for (var i = 0; i < data.Length; i++)
        {
            data[i] += this.errorData[i];
        }
    }

    /// <summary>Gets the neighbors.</summary>
    /// <returns>The array value.</returns>
    public Vector4[] GetVectorData() => this.neighborBuffer.GetData();

    /// <summary>
    /// Disposes the effects and buffers.
    /// </summary>
    public void Dispose()
    {
        // Only the effects and buffers created here are disposed; the graphics device and input
        // texture are left to their owner.
        this.distanceEffect.Dispose();
        this.reduceEffect.Dispose();
        this.neighborBuffer.Dispose();
        this.errorBuffer.Dispose();
        this.stagingBuffer.Dispose();
    }
}
