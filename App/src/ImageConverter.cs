using cytaRia.Imaging;
using ellaZa.Background;
using ellaZa.Codecs.ImageLike;

/// <summary>
/// Background subtraction of a colour bitmap stream that is written with its background: each
/// frame's pixels that match the background are replaced by the marker colour, so they compress
/// away and are restored on reading. The work is ellaZa's bitmap subtractor.
/// </summary>
internal sealed class ImageConverter : IHasBackground
{
    private readonly BytePairKey background;
    private readonly BitmapBackgroundSubtractor subtractor;

    public ImageConverter(BytePairKey background, BitmapFormat format, int width, int height)
    {
        this.background = background;
        subtractor = new BitmapBackgroundSubtractor(new BackgroundData(background.primaryKey, background.secondaryKey), format, width, height);
    }

    public BytePairKey Background => background;

    public void Process(byte[] source, int length, byte[] destination) => subtractor.Subtract(source, length, destination);
}
