using System;
using SharpDX.Toolkit.Graphics;
using Buffer = SharpDX.Toolkit.Graphics.Buffer;

/// <summary>
/// The GPU batch solver.
/// </summary>
public sealed class ParticleSimulator : BatchScheduler, IDisposable
{
    /// <summary>
    /// Device context reference.
    /// </summary>
    private readonly GraphicsDevice graphicsDevice;
    private readonly Effect solverEffect;
    private readonly Effect updateEffect;
    private readonly Effect applyEffect;
    private readonly Effect prepareEffect;
    private readonly Effect finishEffect;
    private readonly Buffer<float> jointSnapshotBuffer;
    private Buffer<float> jointBuffer;
    private readonly Buffer<float> defaultJointBuffer;
    private readonly Buffer<float> auxiliaryBuffer;
    private readonly Buffer<float> resultBuffer;
    private readonly Buffer<float> parameterSnapshotBuffer;
    /// <summary>
    /// Currently selected parameters buffer.
    /// </summary>
    private Buffer<float> parameterBuffer;

    private readonly Buffer<float> defaultParameterBuffer;

    private IFloatBufferProvider floatBufferProvider;
    private ActionTarget actionTarget;
    private IDoubleArrayProvider doubleArrayProvider;
    private DisposableBase renderSettings;
    /// <summary>
    /// Parameters array to feed from <see cref="parameterBuffer"/>.
    /// </summary>
    private float[] parameterData;
    private double[] modelState;
    /// <summary>
    /// The array of model values to feed to <see cref="jointBuffer"/>.
    /// </summary>
    private float[] modelStateData;
    private float[] resultInitData;
    private float[] resultData;
    private readonly ConstantBlockBuffer constants;
    private readonly Effect composeEffect;
    /// <summary>
    /// The buffer with offsets to per-problem instruction sets.
    /// </summary>
    private Buffer<int> offsetBuffer;
    /// <summary>
    /// Array of offsets to per-problem instruction sets.
    /// </summary>
    private int[] offsets;
    /// <summary>
    /// Instructions buffer.
    /// </summary>
    private Buffer<uint> instructionBuffer;
    /// <summary>
    /// How many batches are dispatched with the solver.
    /// </summary>
    private int dispatchCount;
    /// <summary>
    /// Current maximum batch length.
    /// </summary>
    private int maxBatchLength;

    /// <summary>
    /// Buffers for generationSize samples over generations generations of one problem; the batch
    /// length starts at batchLength (or 1) until a job's effect gives its own. The effects are
    /// named after their fields (the source holds no names for them).
    /// </summary>
    public ParticleSimulator(SharpDX.Toolkit.Content.ContentManager content, int generationSize, int generations, int? batchLength)
        : base(generationSize, generations)
    {
        this.graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        this.solverEffect = GraphicsExtensions.LoadEffect(content, nameof(solverEffect));
        this.updateEffect = GraphicsExtensions.LoadEffect(content, nameof(updateEffect));
        this.applyEffect = GraphicsExtensions.LoadEffect(content, nameof(applyEffect));
        this.prepareEffect = GraphicsExtensions.LoadEffect(content, nameof(prepareEffect));
        this.finishEffect = GraphicsExtensions.LoadEffect(content, nameof(finishEffect));
        this.composeEffect = GraphicsExtensions.LoadEffect(content, nameof(composeEffect));
        int valueCount = generationSize * generations;
        this.jointSnapshotBuffer = Buffer.Structured.New<float>(this.graphicsDevice, valueCount, true);
        this.defaultJointBuffer = Buffer.Structured.New<float>(this.graphicsDevice, valueCount, true);
        this.jointBuffer = this.defaultJointBuffer;
        this.auxiliaryBuffer = Buffer.Structured.New<float>(this.graphicsDevice, valueCount, true);
        this.resultBuffer = Buffer.Structured.New<float>(this.graphicsDevice, generationSize, true);
        this.parameterSnapshotBuffer = Buffer.Structured.New<float>(this.graphicsDevice, valueCount, true);
        this.defaultParameterBuffer = Buffer.Structured.New<float>(this.graphicsDevice, valueCount, true);
        this.parameterBuffer = this.defaultParameterBuffer;
        this.parameterData = new float[valueCount];
        this.modelState = new double[valueCount];
        this.modelStateData = new float[valueCount];
        this.resultInitData = new float[generationSize];
        this.resultData = new float[generationSize];
        this.offsets = new int[1];
        this.constants = new ConstantBlockBuffer(Buffer.Structured.New<float>(this.graphicsDevice, generationSize * (generations + 3) * (this.offsets.Length + 1), true));
        this.offsetBuffer = Buffer.Structured.New<int>(this.graphicsDevice, this.offsets.Length);
        this.instructionBuffer = Buffer.Structured.New<uint>(this.graphicsDevice, 1, true);
        this.maxBatchLength = batchLength ?? 1;
    }

    /// <inheritdoc />
    public override GenerationCounter CreateBatch(int width, int height)
    {
        return new GeneticSettings(width, height);
    }

    private string GetTechniqueName()
    {
        // The technique name ends in the generation size, so each size needs a matching technique
        // in every effect.
        return ResourceStrings4.GetString(-194524456) + this.GetFirst().GenerationSize;
    }

    /// <inheritdoc />
    protected override void LoadNextJob()
    {
        base.LoadNextJob();
        this.floatBufferProvider = this.GetFirst().GetRoot() as IFloatBufferProvider;
        this.actionTarget = this.GetFirst().GetTimeline() as ActionTarget;
        this.doubleArrayProvider = this.GetFirst().GetRoot() as IDoubleArrayProvider;
        this.renderSettings = this.GetFirst().GetTimeline();
        // The joint and parameter buffers fall back to the default buffers when the job's
        // providers are not of the expected types.
        this.jointBuffer = ((this.actionTarget != null) ? this.actionTarget.GetOutputBuffer() : this.defaultJointBuffer);

        String techniqueName = this.GetTechniqueName();

        this.solverEffect.CurrentTechnique = this.solverEffect.Techniques[techniqueName];
        this.updateEffect.CurrentTechnique = this.updateEffect.Techniques[techniqueName];
        this.updateEffect.Parameters[ResourceStrings4.GetString(-194561813)].SetValue((float)((GeneticSettings)this.ActiveBatch).GetCrossoverRate());
        this.updateEffect.Parameters[ResourceStrings4.GetString(-194606226)].SetValue((float)((GeneticSettings)this.ActiveBatch).GetMutationRate());
        this.updateEffect.Parameters[ResourceStrings4.GetString(-194606233)].SetValue((uint)this.RemainingGenerations);

        this.parameterBuffer = this.floatBufferProvider != null ? this.floatBufferProvider.GetFloatBuffer() : this.defaultParameterBuffer;
        this.updateEffect.Parameters[ResourceStrings4.GetString(-194606223)].SetResource(this.parameterBuffer);
        this.applyEffect.CurrentTechnique = this.applyEffect.Techniques[techniqueName];
        this.applyEffect.Parameters[ResourceStrings4.GetString(-194606223)].SetResource(this.parameterBuffer);
        this.applyEffect.Parameters[ResourceStrings4.GetString(-194606206)].SetResource(this.jointBuffer);
        this.applyEffect.Parameters[ResourceStrings4.GetString(-194606233)].SetValue((uint)this.RemainingGenerations);
        this.finishEffect.CurrentTechnique = this.finishEffect.Techniques[techniqueName];
        this.finishEffect.Parameters[ResourceStrings4.GetString(-194606223)].SetResource(this.parameterBuffer);
        this.solverEffect.Parameters[ResourceStrings4.GetString(-194606233)].SetValue((uint)this.RemainingGenerations);
        // The maximum batch length is read back from the update effect, so it follows the shader's
        // setting rather than a value in this class.
        this.maxBatchLength = (int)this.updateEffect.Parameters[ResourceStrings4.GetString(-194606168)].GetValue<uint>();
        ResetGenerations();
    }

    /// <summary>
    /// Resets the generation counter and the dispatch count.
    /// </summary>
    private void ResetGenerations()
    {
        this.GenerationsDone = 0;
        // For example, 10 remaining generations with a batch length of 4 gives 3 dispatches.
        this.dispatchCount = (int)Math.Ceiling(RemainingGenerations / (double)this.maxBatchLength);
        this.resultBuffer.SetData(this.resultInitData, 0, 0, 0, SetDataOptions.Discard);
        PrepareOffsets();
    }

    /// <summary>
    /// Prepares instruction offsets for the batched solver mode.
    /// </summary>
    private void PrepareOffsets()
    {
        this.instructionBuffer.SetData(new uint[1], 0, 0, 0, SetDataOptions.Discard);
        // Each problem block holds three more generation-sized slots than the data it starts
        // after. A block that would run past the constant buffer's size starts again at 0, so
        // later blocks can overlap earlier ones.
        int blockOffset = this.GenerationSize * this.RemainingGenerations;
        int blockSize = this.GenerationSize * (this.RemainingGenerations + 3);
        for (int i = 0; i < this.offsets.Length; i++)
        {
            if (blockOffset + blockSize > this.constants.BufferSize)
                // Reset to zero if out of boundaries.
                blockOffset = 0;
            this.offsets[i] = blockOffset;
            blockOffset += blockSize;
        }
        this.offsetBuffer.SetData(this.offsets, 0, 0, 0, SetDataOptions.Discard);
    }

    /// <summary>
    /// Copies the current parameters back from the GPU.
    /// </summary>
    private void ReadBackParameters()
    {
        if (this.doubleArrayProvider != null)
        {
            this.parameterBuffer.GetData(this.parameterData);
            // Copies only GenerationSize × RemainingGenerations values, so the provider's array
            // must hold at least that many.
            for (int i = 0; i < this.GenerationSize * this.RemainingGenerations; i++)
            {
                this.doubleArrayProvider.GetDoubleValues()[i] = this.parameterData[i];
            }
        }

        this.GetFirst().Update();
    }

    private void EvaluateFirst()
    {
        this.GetFirst().Refresh();
    }

    /// <summary>
    /// Refreshes the model state and uploads it to the GPU.
    /// </summary>
    private void RefreshModelState()
    {
        this.ReadBackParameters();
        this.EvaluateFirst();

        // The model state is uploaded only when the job has render settings; otherwise the joint
        // buffer keeps its current contents.
        if (this.renderSettings != null)
        {
            this.renderSettings.ApplyValues(this.modelState);
            for (int i = 0; i < this.modelState.Length; i++)
            {
                this.modelStateData[i] = (float)this.modelState[i];
            }
            this.jointBuffer.SetData(this.modelStateData, 0, 0, 0, SetDataOptions.Discard);
        }
    }

    /// <inheritdoc />
    protected override void StepGeneration()
    {
        // The first step seeds the parameters from the constant buffer and snapshots the parameter
        // and joint buffers before running the solver. Later steps run prepare, update, a CPU
        // refresh, compose and apply, in that order.
        if (this.GenerationsDone > 0)
        {
            // Batch mode.
            this.constants.TakeBlock(this.GenerationSize * (this.RemainingGenerations + 3));
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(this.prepareEffect, 1);
            this.updateEffect.Parameters[ResourceStrings4.GetString(-194606159)].SetResource(this.constants.Buffer);
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(this.updateEffect, this.dispatchCount);

            // This sits between the update and compose dispatches because the CPU-side model must
            // see the updated parameters before the joint data is rebuilt.
            RefreshModelState();

            GraphicsDeviceExtensions.ApplyComputeAndDispatch(this.composeEffect, 1);
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(this.applyEffect, this.dispatchCount);
        }
        else
        {
            int originOffset = this.GenerationSize * this.RemainingGenerations;
            int instructionsOffset = this.constants.TakeBlock(originOffset);
            SharpDX.Direct3D11.ResourceRegion rr = new SharpDX.Direct3D11.ResourceRegion
            {
                Left = instructionsOffset * sizeof(int),
                Right = (instructionsOffset + originOffset) * sizeof(int),
                Bottom = 1,
                Back = 1
            };
            ((SharpDX.Direct3D11.DeviceContext)this.graphicsDevice).CopySubresourceRegion(this.constants.Buffer, 0, rr, parameterBuffer, 0, 0, 0, 0);
            this.graphicsDevice.Copy(parameterBuffer, parameterSnapshotBuffer);

            RefreshModelState();

            // The joint snapshot is taken after the refresh so that it holds the freshly uploaded
            // model state.
            this.graphicsDevice.Copy(jointBuffer, jointSnapshotBuffer);
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(this.solverEffect, this.dispatchCount);
        }
        this.GenerationsDone++;
    }

    /// <inheritdoc />
    public override void FinishGeneration()
    {
        if (this.GetFirst() != null)
        {
            // Does nothing when there is no active first item.
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(this.finishEffect, this.RemainingGenerations);
            ReadBackParameters();
        }
    }

    /// <summary>
    /// Gets the first value of the GPU result buffer.
    /// </summary>
    /// <returns></returns>
    public float GetFirstSample()
    {
        this.resultBuffer.GetData(this.resultData);
        return this.resultData[0];
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Buffers obtained from providers are not disposed here, since they are not owned by this
        // class.
        cytaRia.DisposableHelper.SafeDispose(new Object[]
        {
            this.solverEffect,
            this.updateEffect,
            this.applyEffect,
            this.finishEffect,
            this.prepareEffect
        });
        cytaRia.DisposableHelper.SafeDispose(new Object[]
        {
            this.constants,
            this.jointSnapshotBuffer,
            this.auxiliaryBuffer,
            this.resultBuffer,
            this.parameterSnapshotBuffer,
            this.defaultParameterBuffer,
            this.defaultJointBuffer
        });
        cytaRia.DisposableHelper.SafeDispose(new Object[]
        {
            this.composeEffect,
            this.instructionBuffer
        });
    }
}
