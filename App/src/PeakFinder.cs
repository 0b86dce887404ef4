/*
 * FindPeak blends the input with the texture set by SetSourceTexture at the blend pass's fixed
 * size. It then reduces the result either with a compute effect or through a post-processor, reads
 * back a small array of candidate peaks, and returns the X and Y of the one with the highest Z,
 * rescaled to the input's size. Which path runs depends only on whether reduceEffect is set, and
 * Dispose and BuildCachedTexture follow the same split.
 */
using System;
using System.Linq;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Toolkit.Content;
using Buffer = SharpDX.Toolkit.Graphics.Buffer;

/// <summary>
/// Finds the position of the strongest peak of a texture on the GPU
/// </summary>
public sealed partial class PeakFinder : IDisposable
{
    #region Private members

    private readonly GraphicsDevice device;
    private readonly TwoTextureBlendPass blendPass;
    private readonly TexturePostProcessor postProcessor;
    private readonly Effect reduceEffect;
    private readonly Effect peakEffect;
    private readonly Int3 peakDispatchSize;
    private readonly Buffer<Vector3> peakBuffer;
    private readonly Buffer<Vector3> resultBuffer;
    private readonly Buffer stagingBuffer;
    private readonly Vector3[] peaks;
    private Texture2DBase sourceTexture;
    private Texture2DBase resultTexture;
    private Texture2DBase previousTexture;
    private Texture2DBase cachedTexture;

    #region EffectParameters
    private readonly EffectParameter scaleParameter;
    private readonly EffectParameter thresholdParameter;
    private readonly EffectParameter colorParameter;
    #endregion
    #endregion

    private PeakFinder(ContentManager contentManager, PixelFormat pixelFormat, int width, int height)
    {
        device = GraphicsDeviceExtensions.GetGraphicsDevice(contentManager);
        blendPass = new TwoTextureBlendPass(contentManager, ResourceStrings4.GetString(-194525303), pixelFormat, width, height);
        // Until SetSourceTexture is called, FindPeak blends against a null source.
        sourceTexture = null;
    }

    /// <summary>
    /// Whether the compute reduction pass is used
    /// </summary>
    private bool HasComputeEffect()
    {
        return reduceEffect != null;
    }

    public Texture2DBase GetResultTexture()
    {
        return resultTexture;
    }

    private void SetResultTexture(Texture2DBase texture)
    {
        resultTexture = texture;
    }

    public Texture2DBase GetPreviousTexture()
    {
        return previousTexture;
    }

    private void SetPreviousTexture(Texture2DBase texture)
    {
        previousTexture = texture;
    }

    public Texture2DBase BuildCachedTexture()
    {
        if (HasComputeEffect())
        {
            // The texture is allocated once, at the blend pass's size, and reused on later calls.
            if (cachedTexture == null)
            {
                cachedTexture = GraphicsExtensions.CreateTextureArray(device, blendPass.GetWidth(), blendPass.GetHeight(), PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Default);
            }
            Vector3[] data = peakBuffer.GetData();
            // Each peak's Z is copied into red, green and blue with alpha 1, so the texture shows
            // only peak strength, and X and Y are dropped.
            var positions = data.Select(j => new Vector4(j.Z, j.Z, j.Z, 1f)).ToArray();
            cachedTexture.SetData(positions, 0, 0);
        }
        // Without the compute effect nothing is built here, and this returns the last
        // post-processor output stored by FindPeak, or null before the first call.
        return cachedTexture;
    }

    public float GetDoubleScale()
    {
        return GetScale() * 2f;
    }

    public float GetScale()
    {
        return scaleParameter.GetValue<float>();
    }

    public void SetScale(float value)
    {
        scaleParameter.SetValue(value);
    }

    public float GetThreshold()
    {
        return thresholdParameter.GetValue<float>();
    }

    public void SetThreshold(float value)
    {
        thresholdParameter.SetValue(value);
    }

    public Color GetColor()
    {
        return new Color(colorParameter.GetValue<Vector3>());
    }

    public void SetColor(Color color)
    {
        colorParameter.SetValue(color.ToVector3());
    }

    public static PeakFinder Create(ContentManager contentManager, PixelFormat pixelFormat, int width, int height)
    {
        TexturePostProcessor processor = new TexturePostProcessor(contentManager, ResourceStrings4.GetString(-194525341), pixelFormat, width, height);
        return new PeakFinder(contentManager, pixelFormat, width, height, processor);
    }

    public static PeakFinder CreateFromEffectFile(ContentManager contentManager, PixelFormat pixelFormat, int width, int height)
    {
        Effect effect = GraphicsExtensions.LoadEffect(contentManager, ResourceStrings4.GetString(-194525607));
        return new PeakFinder(contentManager, pixelFormat, width, height, effect);
    }

    public void Dispose()
    {
        blendPass.Dispose();

        // Only the objects of the path in use are disposed: the compute path owns reduceEffect and
        // peakBuffer, and the other path owns postProcessor.
        if (HasComputeEffect())
        {
            reduceEffect.Dispose();
            peakBuffer.Dispose();
        }
        else
        {
            postProcessor.Dispose();
        }

        peakEffect.Dispose();
        resultBuffer.Dispose();
        stagingBuffer.Dispose();
        if (cachedTexture != null)
        {
            cachedTexture.Dispose();
        }
    }

    public void SetSourceTexture(Texture2DBase texture)
    {
        sourceTexture = texture;
        // The source also becomes the result texture, so GetResultTexture returns it until it is
        // replaced.
        SetResultTexture(sourceTexture);
    }

    public Vector2 FindPeak(Texture2DBase texture)
    {
        // Opaque blending makes the blend pass write its output without mixing it with what the
        // target held.
        device.SetBlendState(device.BlendStates.Opaque);
        Texture2DBase blended = blendPass.BlendTextures(texture, sourceTexture);
        Texture2DBase processed;
        if (HasComputeEffect())
        {
            SetPreviousTexture(blended);
            // Render targets are unbound before the blended texture is read by compute shaders,
            // since Direct3D 11 does not allow one resource to be bound as render target and
            // shader input at once.
            device.ResetTargets();
            RunReduction(blended);
            ReadPeaks();
        }
        else
        {
            processed = postProcessor.Draw(blended);
            // Keeps the processed texture so that BuildCachedTexture can return it on this path.
            cachedTexture = processed;
            device.ResetTargets();
            ReadPeaks(processed);
        }
        // Peaks are in blend-pass pixels, so for a 1920x1080 input and a 480x270 blend pass the
        // scale is (4, 4), and a peak at (100, 50) becomes (400, 200).
        Vector2 scale = new Vector2((float)texture.Width / blendPass.GetWidth(), (float)texture.Height / blendPass.GetHeight());
        return GetMaxPeak() * scale;
    }

    private void RunReduction(Texture2DBase texture)
    {
        reduceEffect.Parameters[ResourceStrings4.GetString(-194524735)].SetResource(texture);
        GraphicsDeviceExtensions.Dispatch(reduceEffect, texture.Width, texture.Height);
    }

    private void ReadPeaks()
    {
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(peakEffect, peakDispatchSize);
        // Copies resultBuffer into peaks through stagingBuffer, so the CPU sees the values written
        // by the dispatch.
        resultBuffer.GetData(stagingBuffer, peaks);
    }

    private void ReadPeaks(Texture2DBase texture)
    {
        // Binds the processed texture before the shared dispatch, a step the compute path skips.
        peakEffect.Parameters[ResourceStrings4.GetString(-194525579)].SetResource(texture);
        ReadPeaks();
    }

    private Vector2 GetMaxPeak()
    {
        // Starting at float.MinValue with a strict > keeps the first of equal peaks, and with no
        // peaks, or only NaN Z values, the result is (float.MinValue, float.MinValue).
        Vector3 best = new Vector3(float.MinValue);
        for (int i = 0; i < peaks.Length; i++)
        {
            if (peaks[i].Z > best.Z)
            {
                best = peaks[i];
            }
        }
        return new Vector2(best.X, best.Y);
    }
}
