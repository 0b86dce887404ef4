using System;
using cytaRia.Imaging;

/// <summary>
/// Turns Bayer mosaic frames into a BGR bitmap of the same width and height, with the demosaic
/// chosen once from the colour filter pattern at construction.
/// </summary>
internal sealed class BayerDemosaicConverter : IImageSource
{
    private readonly int width;
    private readonly int height;
    private readonly int frameCount;
    private readonly BitmapProvider image;
    private readonly Action<byte[], int, int, byte[], int> demosaic;

    /// <summary>
    /// Packed Bayer headers carry their own pattern.
    /// </summary>
    public BayerDemosaicConverter(IBoneSource header) : this(header, header.GetBones())
    {
    }

    public BayerDemosaicConverter(IVideoConfig header, BayerPattern pattern)
    {
        width = header.GetWidth();
        height = header.GetHeight();
        frameCount = header.GetFrameCount();
        image = new BitmapProvider(width, height, (BitmapFormat)34);
        if (pattern == BayerPattern.Rggb)
            demosaic = ImageConverters.BayerRggbToBgr;
        else if (pattern == BayerPattern.Grbg)
            demosaic = ImageConverters.BayerGrbgToBgr;
        else
            throw new NotSupportedException(pattern.ToString());
    }

    public IFrameBuffer GetFrame() => new LockedByteSource(frameCount);

    public BitmapFormat GetFormat() => image.GetInfo().Format;

    public IImageFrame GetInfo() => image;

    /// <summary>
    /// Demosaics one raw frame into the shared bitmap; both buffers are reset even when it fails.
    /// </summary>
    public void SetBuffer(IFrameBuffer frame)
    {
        try
        {
            byte[] mosaic = frame.GetData();
            try
            {
                demosaic(mosaic, width, height, image.GetData(), GetFormat().BytesPerPixel());
            }
            finally
            {
                image.Reset();
            }
        }
        finally
        {
            frame.Reset();
        }
    }
}
