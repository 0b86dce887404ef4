using ellaZa.Background;
using ellaZa.Codecs.ImageLike;
using ellaZa.Codecs.ImageLike.Color.Yuv;

/// <summary>
/// Background subtraction of a YUV colour stream: pixel groups that match the background are
/// replaced by the marker values that ColorKeyBlitter puts the background back for. The work is
/// ellaZa's YUV subtractor (PixelFormat3 and YuvSampling share their values).
/// </summary>
internal sealed class ForegroundMaskFilter : IHasBackground
{
    private readonly BytePairKey background;
    private readonly YuvBackgroundSubtractor subtractor;

    public ForegroundMaskFilter(BytePairKey background, int width, int height, PixelFormat3 pixelFormat)
    {
        this.background = background;
        subtractor = new YuvBackgroundSubtractor(new BackgroundData(background.primaryKey, background.secondaryKey), width, height, (YuvSampling)pixelFormat);
    }

    public BytePairKey Background => background;

    public void Process(byte[] source, int length, byte[] destination) => subtractor.Subtract(source, length, destination);
}
