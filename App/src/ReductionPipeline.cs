/*
 * Runs a GPU compute pass and then a reduction pass on the same device. The result buffer is read
 * back to the CPU through a staging buffer and added into caller-held double totals.
 */
using System;
using SharpDX.Toolkit.Graphics;

public sealed class ReductionPipeline : IDisposable
{
	private readonly GraphicsDevice graphicsDevice;

	private readonly Effect computeEffect;

	private readonly Effect reduceEffect;

	private readonly int itemCount;

	private readonly int itemMultiplier;

	private readonly Texture2DBase inputTexture;

	private readonly uint textureWidth;

	private readonly uint textureHeight;

	private readonly uint dispatchWidth;

	private readonly uint dispatchHeight;

	private readonly int outputWidth;

	private readonly int outputHeight;

	private readonly uint groupSize;

	private readonly SharpDX.Toolkit.Graphics.Buffer<float> inputBuffer;

	private readonly SharpDX.Toolkit.Graphics.Buffer<float> resultBuffer;

	private readonly SharpDX.Toolkit.Graphics.Buffer<float> stagingBuffer;

	private readonly float[] results;

	private readonly float scale;

	/// <summary>
	/// Releases the two effects and the three buffers; graphicsDevice and inputTexture are not
	/// disposed here.
	/// </summary>
	public void Dispose()
	{
		this.computeEffect.Dispose();
		this.reduceEffect.Dispose();
		this.inputBuffer.Dispose();
		this.resultBuffer.Dispose();
		this.stagingBuffer.Dispose();
	}

	/// <summary>
	/// The compute pass dispatches itemCount * itemMultiplier by dispatchWidth * dispatchHeight
	/// groups. The reduce pass follows; for example, 1000 items with groupSize 256 give 4 groups.
	/// </summary>
	public void RunReduction()
	{
		this.computeEffect.CurrentTechnique.Passes[0].Apply();
		this.graphicsDevice.Dispatch(this.itemCount * this.itemMultiplier, (int)(this.dispatchWidth * this.dispatchHeight), 1);
		this.computeEffect.CurrentTechnique.Passes[0].UnApply(false);
		this.reduceEffect.CurrentTechnique.Passes[0].Apply();
		// One reduce group per groupSize items, rounded up so the trailing items get a group too.
		this.graphicsDevice.Dispatch((int)((this.itemCount + this.groupSize - 1) / this.groupSize), 1, 1);
		this.reduceEffect.CurrentTechnique.Passes[0].UnApply(false);
	}

	/// <summary>
	/// Adds into totals instead of overwriting them, so totals must be zeroed to start a fresh sum.
	/// Only the first totals.Length results are used.
	/// </summary>
	public void AccumulateResults(double[] totals)
	{
		this.resultBuffer.GetData<float>(this.stagingBuffer, this.results);
		for (int i = 0; i < totals.Length; i++)
		{
			totals[i] += this.results[i];
		}
	}

	public float[] GetInputData()
	{
		return this.inputBuffer.GetData();
	}
}
