/*
 * Runs a single-pass compute effect over a float input buffer and adds its float results into a
 * double array on the CPU. The caller binds the input with BindInputBuffer, runs DispatchKernel,
 * and then calls AccumulateOutput, which copies outputBuffer back through stagingBuffer. The
 * constructor's count sizes outputBuffer, stagingBuffer and readbackData.
 */
using System;
using cytaRia;
using SharpDX.Toolkit.Graphics;

public sealed class ComputeShaderRunner : IDisposable
{
	private readonly GraphicsDevice device;
	private readonly SharpDX.Direct3D11.DeviceContext context;
	private readonly Effect effect;
	private readonly int threadGroupSize;
	private Buffer<float> inputBuffer;
	private readonly Buffer<float> outputBuffer;
	private readonly Buffer<float> stagingBuffer;
	private readonly float[] readbackData;
	/// <summary>
	/// One output value for each of count elements; the effect is named after this class (the
	/// source holds no name for it).
	/// </summary>
	public ComputeShaderRunner(SharpDX.Toolkit.Content.ContentManager content, int count)
	{
		this.device = GraphicsDeviceExtensions.GetGraphicsDevice(content);
		this.effect = GraphicsExtensions.LoadEffect(content, nameof(ComputeShaderRunner));
		this.outputBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(this.device, count, true);
		this.stagingBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(this.device, count);
		this.readbackData = new float[count];
	}
	public Buffer<float> GetOutputBuffer()
	{
		return this.outputBuffer;
	}
	public void BindInputBuffer(Buffer<float> buffer, float value)
	{
		this.inputBuffer = buffer;
		this.effect.Parameters[ResourceStrings4.GetString(-194632220)].SetResource(buffer);
		this.SetScalarParameter(value);
	}
	public void Dispose()
	{
		// The bound input buffer is not disposed here; it is left to the caller that supplied it.
		DisposableHelper.SafeDispose(this.effect, this.outputBuffer, this.stagingBuffer);
	}
	public void SetScalarParameter(float value)
	{
		EffectParameter effectParameter = this.effect.Parameters[ResourceStrings4.GetString(-194632206)];
		effectParameter.SetValue(value);
	}
	public void DispatchKernel(int count, int groupCount)
	{
		EffectParameter effectParameter = this.effect.Parameters[ResourceStrings4.GetString(-194632691)];
		// The element count goes to the shader as an unsigned int. groupCount sets only the X
		// dimension of the dispatch, so the caller picks it to cover count elements.
		effectParameter.SetValue((uint)count);
		this.effect.CurrentTechnique.Passes[0].Apply();
		this.device.Dispatch(groupCount, 1, 1);
		this.effect.CurrentTechnique.Passes[0].UnApply(false);
	}
	public void AccumulateOutput(double[] target)
	{
		this.outputBuffer.GetData(this.stagingBuffer, this.readbackData);
		// The loop runs to target.Length rather than count, so target must be no longer than
		// readbackData. Values are added, not assigned, so target accumulates across calls.
		for (int i = 0; i < target.Length; i++)
		{
			target[i] += this.readbackData[i];
		}
	}
}
