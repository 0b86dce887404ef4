/*
 * Finds the position of the brightest pixel. FindBrightestPixel blends a given texture with the
 * one stored by SetSource through a two-texture blend pass, then runs the result through this
 * class's own effect via Draw. It then reads the output back to the CPU and scans it for its
 * largest value. Threshold, scale and tint live only as effect parameters. The readback buffer is
 * chosen by the constructor's pixel format and sized width times height, so scanned textures must
 * match both.
 */
using System.Text;

using SharpDX;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Graphics;

public sealed class BrightestPixelLocator : TexturePostProcessor
{
	#region private メンバ変数

	private SharpDX.Toolkit.Graphics.Texture2DBase source;
	private readonly SharpDX.Vector4[] vectorPixels;
	private readonly float[] scalarPixels;

	private TwoTextureBlendPass blendPass;

	public SharpDX.Toolkit.Graphics.Texture2DBase currentSource;

	public SharpDX.Toolkit.Graphics.Texture2DBase filteredTexture;

	public SharpDX.Toolkit.Graphics.Texture2DBase reducedTexture;

	private SharpDX.Toolkit.Graphics.EffectParameter thresholdParameter;

	private SharpDX.Toolkit.Graphics.EffectParameter scaleParameter;

	private SharpDX.Toolkit.Graphics.EffectParameter tintParameter;
	#endregion


	#region 生成＆廃棄
	/**
	 * コンストラクタです。
	 */
	public BrightestPixelLocator(SharpDX.Toolkit.Content.ContentManager a, SharpDX.Toolkit.Graphics.PixelFormat c, int e, int h) :
		base(a, ResourceStrings4.GetString(-194525341), c, e, h)
	{
		this.blendPass = new TwoTextureBlendPass(a, ResourceStrings4.GetString(-194525303), c, e, h);
		this.tintParameter = this.effect.Parameters[ResourceStrings4.GetString(-194525288)];
		this.scaleParameter = this.effect.Parameters[ResourceStrings4.GetString(-194525270)];
		this.thresholdParameter = this.effect.Parameters[ResourceStrings4.GetString(-194525238)];
		this.effect.Parameters[ResourceStrings4.GetString(-194524245)].SetResource<SharpDX.Toolkit.Graphics.SamplerState>(this.device.SamplerStates.LinearClamp);

		this.source = null;
		// Only one buffer is allocated and the other stays null, so FindMaxPosition picks its
		// branch by texture format and needs it to match this format.
		if (c == PixelFormats2.Rgba32Float)
		{
			this.vectorPixels = new SharpDX.Vector4[e * h];
		}
		else
		{
			this.scalarPixels = new float[e * h];
		}
	}
	#endregion


	#region 関数
	public float ScaledThreshold()
	{
		// Twice the current threshold, e.g. 0.25 gives 0.5.
		return this.GetThreshold() * 2f;
	}

	public float GetThreshold()
	{
		return this.thresholdParameter.GetValue<float>();
	}

	public void SetThreshold(float a)
	{
		this.thresholdParameter.SetValue<float>(a);
	}

	public float GetScale()
	{
		return this.scaleParameter.GetValue<float>();
	}

	public void SetScale(float a)
	{
		this.scaleParameter.SetValue<float>(a);
	}

	public SharpDX.Color GetTint()
	{
		return new SharpDX.Color(this.tintParameter.GetValue<SharpDX.Vector3>());
	}

	public void SetTint(SharpDX.Color a)
	{
		this.tintParameter.SetValue<SharpDX.Vector3>(a.ToVector3());
	}

	/**
	 * 画像を設定します。
	 */
	public void SetSource(SharpDX.Toolkit.Graphics.Texture2DBase a)
	{
		this.source = a;

		// source stays null until this is called.
		this.currentSource = this.source;
	}
	#endregion


	#region ヘルパー関数
	public SharpDX.Vector2 FindBrightestPixel(SharpDX.Toolkit.Graphics.Texture2DBase a)
	{
		// Opaque blending makes each pass overwrite its target instead of mixing with earlier
		// contents.
		this.device.SetBlendState(this.device.BlendStates.Opaque);

		// The filtered and reduced textures are kept in public fields after each call.
		this.filteredTexture = this.blendPass.BlendTextures(a, this.source);
		this.reducedTexture = this.Draw(this.filteredTexture);
		return this.FindMaxPosition(this.reducedTexture);
	}

	private SharpDX.Vector2 FindMaxPosition(SharpDX.Toolkit.Graphics.Texture2DBase a)
	{
		var pos0 = new SharpDX.Vector2(0, 0);
		if (a.Format == PixelFormats2.Rgba32Float)
		{
			a.GetData<SharpDX.Vector4>(this.vectorPixels, 0, 0, false);
			// Only the X channel is compared, but the whole pixel is kept.
			var max = new SharpDX.Vector4(0, 0, 0, 0);

			for (int y = 0; y < a.Height; y++)
			{
				for (int x = 0; x < a.Width; x++)
				{
					// Row-major index into the readback buffer.
					var i = a.Width * y + x;
					if (this.vectorPixels[i].X > max.X)
					{
						max = this.vectorPixels[i];
						pos0 = new SharpDX.Vector2(x, y);
					}
				}
			}
		}
		else
		{
			a.GetData<float>(this.scalarPixels, 0, 0, false);
			// Starting at zero means only values above zero count. If none are, the result is
			// (0,0). Ties keep the first pixel in row order, e.g. a row 0.2, 0.7, 0.7 gives x = 1.
			float max = 0.0f;
			for (int y = 0; y < a.Height; y++)
			{
				for (int x = 0; x < a.Width; x++)
				{
					var i = a.Width * y + x;
					if (this.scalarPixels[i] > max)
					{
						max = this.scalarPixels[i];
						pos0 = new SharpDX.Vector2(x, y);
					}
				}
			}
		}
		return pos0;
	}
	#endregion
}
