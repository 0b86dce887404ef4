/*
 * Finds the location of the strongest response in a texture using GPU passes. Process renders the
 * input through the tinted effect, then dispatches a compute first pass over the rendered size. A
 * reduce pass follows, and its Vector3 results are copied back into the results array through a
 * staging buffer. The entry with the largest Z wins, and its X and Y are rescaled from the tinted
 * effect's resolution to the input's size. The tint and the primary and secondary values are
 * effect parameters that persist between calls.
 */
using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;
public sealed class ScreenEffectRenderer : IDisposable
{
	private readonly GraphicsDevice device;
	private readonly TintedEffect tintedEffect;
	private readonly Effect firstPassEffect;
	private readonly Effect reduceEffect;
	private readonly SharpDX.Int3 reduceGroups;
	private readonly Buffer<Vector3> firstPassBuffer;
	private readonly Buffer<Vector3> resultBuffer;
	private readonly SharpDX.Toolkit.Graphics.Buffer stagingBuffer;
	private readonly Vector3[] results;
	private readonly EffectParameter primaryParameter;
	private readonly EffectParameter secondaryParameter;
	/// <summary>
	/// The radius is stored as half the primary value: SetRadius(10) stores 5, and GetRadius then
	/// returns 10.
	/// </summary>
	public float GetRadius()
	{
		return GetPrimaryValue() * 2f;
	}

	public void SetRadius(float radius)
	{
		SetPrimaryValue(radius / 2f);
	}

	public float GetPrimaryValue()
	{
		return primaryParameter.GetValue<float>();
	}

	public void SetPrimaryValue(float value)
	{
		primaryParameter.SetValue(value);
	}

	public float GetSecondaryValue()
	{
		return secondaryParameter.GetValue<float>();
	}

	public void SetSecondaryValue(float value)
	{
		secondaryParameter.SetValue(value);
	}

	public Color GetTint()
	{
		return tintedEffect.GetTint();
	}

	public void SetTint(Color tint)
	{
		tintedEffect.SetTint(tint);
	}

	/// <summary>
	/// Releases the effects and GPU buffers held here. The device is not disposed.
	/// </summary>
	public void Dispose()
	{
		tintedEffect.Dispose();
		firstPassEffect.Dispose();
		firstPassBuffer.Dispose();
		reduceEffect.Dispose();
		resultBuffer.Dispose();
		stagingBuffer.Dispose();
	}

	public void SetSourceTexture(Texture2DBase texture)
	{
		tintedEffect.SetOverlayTexture(texture);
	}

	public Vector2 Process(Texture2DBase texture)
	{
		Texture2DBase rendered = tintedEffect.RenderWithTexture(texture);
		RunFirstPass(rendered);
		ReduceAndReadBack();
		// If the input is 1920 wide and the tinted effect renders at 480, the scale is 4, so a
		// maximum found at X 100 becomes 400.
		Vector2 scale = new Vector2(texture.Width / (float)tintedEffect.GetWidth(), texture.Height / (float)tintedEffect.GetHeight());
		return FindMaximum() * scale;
	}

	private void RunFirstPass(Texture2DBase texture)
	{
		firstPassEffect.Parameters[ResourceStrings4.GetString(-194525516)].SetResource(texture);
		// Clears the bound targets so the rendered texture is not still bound as an output while
		// the compute pass reads it.
		device.ResetTargets();
		GraphicsDeviceExtensions.Dispatch(firstPassEffect, texture.Width, texture.Height);
	}

	private void ReduceAndReadBack()
	{
		GraphicsDeviceExtensions.ApplyComputeAndDispatch(reduceEffect, reduceGroups);
		// The GPU data is copied through the staging buffer into results, which FindMaximum then
		// scans.
		resultBuffer.GetData(stagingBuffer, results);
	}

	private void ReduceAndReadBack(Texture2DBase texture)
	{
		reduceEffect.Parameters[ResourceStrings4.GetString(-194525579)].SetResource(texture);
		ReduceAndReadBack();
	}

	private Vector2 FindMaximum()
	{
		// The search starts below any finite Z. A strict comparison keeps the first of several
		// equal maxima, and an entry whose Z is NaN is never chosen.
		Vector3 best = new Vector3(float.MinValue);
		for (int i = 0; i < results.Length; i++)
		{
			if (results[i].Z > best.Z)
			{
				best = results[i];
			}
		}
		return new Vector2(best.X, best.Y);
	}
}
