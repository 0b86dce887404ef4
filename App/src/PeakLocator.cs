/*
 * Finds the brightest point near an approximate position in a texture, in steps of a fifth of a
 * pixel. LocatePeak resamples an 11×11 window around the guess into a 55×55 target, finds the
 * largest value on the CPU, and divides the position by 5. The window rectangles from the latest
 * call are kept, so GetPeakRegion, GetSearchRegion and GetPeakTexture describe the most recent
 * LocatePeak. The constructor also builds an 11×11 Gaussian weight texture and two helper passes.
 */
using System;

using cytaRia;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

using PixelFormat = SharpDX.Toolkit.Graphics.PixelFormat;
using ResourceUsage = SharpDX.Direct3D11.ResourceUsage;

public sealed class PeakLocator : TexturePostProcessor
{
    public readonly Texture2D GaussianTexture;
    private Rectangle mRect;
    private Rectangle mRect5x;
    private readonly int mCenterSize;
    private readonly int mDataSize;
    private readonly int mDataSize5x;
    private TexturePostProcessor mDownsampler;
    private readonly TexturePostProcessor mTransposer;
    private readonly Vector4[] mD;
    public static readonly int KernelSide = 11;
    /// <summary>
    /// sizeParameter receives the texel size of the input, for example 1/640 by 1/480 for a 640×480
    /// input.
    /// </summary>
    public PeakLocator(ContentManager content, PixelFormat format, int inputWidth, int inputHeight)
        : base(content, ResourceStrings4.GetString(-194525502), format,
            5 * KernelSide, 5 * KernelSide)
    {
        mDataSize = inputWidth;
        mDataSize5x = inputHeight;
        Vector2 v = new Vector2(1.0f / inputWidth, 1.0f / inputHeight);
        sizeParameter.SetValue(v);
        RenderPass.SetSamplers(effect, device.SamplerStates.LinearClamp);
        mCenterSize = KernelSide;
        Vector4[] gausskernel = GenerateGaussKernel(mCenterSize);
        GaussianTexture =    GraphicsExtensions.CreateTextureFromData(device, mCenterSize, mCenterSize, PixelFormats2.Rgba32Float, gausskernel, TextureFlags.ShaderResource, ResourceUsage.Immutable);
        mDownsampler =    new TexturePostProcessor(content, ResourceStrings4.GetString(-194525461), PixelFormats2.Rgba32Float, inputWidth, inputHeight);
        mTransposer =      new TexturePostProcessor(content, ResourceStrings4.GetString(-194525461), PixelFormats2.Rgba32Float, 11, 11);
        this.mD = new Vector4[(KernelSide)*(KernelSide)];
    }

    public Rectangle GetPeakRegion() { return mRect; }

    public Rectangle GetSearchRegion() { return mRect5x; }

    /// <summary>
    /// Uses the rectangles from the latest LocatePeak. Before any call, both rectangles are empty.
    /// </summary>
    public Texture2DBase GetPeakTexture()
    {
        Texture2DBase retval;
        retval = mDownsampler.DrawInRect(GetTarget(), mRect, mRect5x);
        return retval;
    }

    public override void Dispose()
    {
        DisposableHelper.SafeDispose(mTransposer, mDownsampler, GaussianTexture);
        base.Dispose();
    }
    /// <summary>
    /// Evaluates exp(-π r²) at each texel centre mapped onto [-1,1]. For size 11, x=0 maps to
    /// -0.909 and x=5 maps to 0, so the centre weight is 1, an edge-midpoint texel is about 0.075,
    /// and a corner is about 0.006. All four channels get the same weight.
    /// </summary>
    private static Vector4[] GenerateGaussKernel(int size)
    {
        Vector4[] data = new Vector4[size * size];
        for (int y = 0; y < size; y++)
        {
            float ry = y;
            ry += 0.5f;
            ry /= size;
            ry *= 2;
            ry -= 1;
            for (int x = 0; x < size; x++)
            {
                int index = y * size + x;
                float rx = ((x + 0.5f) / size) * 2 - 1;
                float r2 = rx * rx + ry * ry;
                double intensity = Math.Exp(-2 * (Math.PI * 0.5f) * r2);
                data[index] = new Vector4((float)intensity);
            }
        }
        return data;
    }

    /// <summary>
    /// The window's corner is the truncated guess minus 5, since 11/2 is 5 in integer division: a
    /// guess of (100.7, 40.2) gives (95, 35). A peak at (27, 30) in the 55×55 target then maps to
    /// (27/5+95, 30/5+35) = (100.4, 41).
    /// </summary>
    public Vector2 LocatePeak(Texture2DBase inputTextures, Vector2 approxCenter)
    {
        mRect.Width = mCenterSize;
        mRect.Height = mCenterSize;
        mRect.X = -mRect.Width / 2 + (int)approxCenter.X;
        mRect.Y = -mRect.Height / 2 + (int)approxCenter.Y;

        mRect5x.Width = mRect.Width * 5;
        mRect5x.Height = mRect.Height * 5;
        mRect5x.X = 0;
        mRect5x.Y = 0;

        Vector2 result = GetPeak(DrawInRect(inputTextures, mRect5x, mRect), mRect5x) / 5 + new Vector2(mRect.X, mRect.Y);
        return result;
    }

    /// <summary>
    /// Scans row by row for the largest value: the first channel for Rgba32Float, the single
    /// channel otherwise. Only a strictly greater value replaces the best, so ties keep the
    /// earliest, and if no value exceeds 0 the result is (0,0).
    /// </summary>
    private static Vector2 GetPeak(Texture2DBase texture, Rectangle rectangle)
    {
        int index, i, j;
        float maxVal;
        Vector2 res = new Vector2(0, 0);

        if (texture.Format == PixelFormats2.Rgba32Float)
        {
            Vector4[] data = new Vector4[rectangle.Width * rectangle.Height];
            texture.GetData<Vector4>(data);
            Vector4 maxVal4 = new Vector4(0, 0, 0, 0);
            for (j = 0; j < rectangle.Height; j++)
            {
                for (i = 0; i < rectangle.Width; i++)
                {
                    index = rectangle.Width * j + i;
                    if (data[index].X > maxVal4.X)
                    {
                        maxVal4 = data[index];
                        res = new Vector2(i, j);
                    }
                }
            }
        }
        else
        {
            float[] data = new float[rectangle.Width * rectangle.Height];
            texture.GetData<float>(data);
            maxVal = 0;
            for (j = 0; j < rectangle.Height; j++)
            {
                for (i = 0; i < rectangle.Width; i++)
                {
                    index = rectangle.Width * j + i;
                    if (data[index] > maxVal)
                    {
                        maxVal = data[index];
                        res = new Vector2(i, j);
                    }
                }
            }
        }

        return res;
    }
}
