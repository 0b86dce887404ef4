using ellaZa.Background;
using ellaZa.Codecs.ImageLike;

/// <summary>
/// Puts the background back into a background-subtracted depth frame: marked samples take the
/// background mean. The work is ellaZa's depth restorer.
/// </summary>
internal sealed class DefaultBackgroundUpdater : IBackgroundUpdater
{
    private readonly BytePairKey background;
    private readonly DepthBackgroundRestorer restorer;

    public DefaultBackgroundUpdater(BytePairKey background)
    {
        this.background = background;
        restorer = new DepthBackgroundRestorer(new BackgroundData(background.primaryKey, background.secondaryKey));
    }

    public BytePairKey Background => background;

    public void UpdateBackground(byte[] first, byte[] second) => restorer.Restore(first, second);
}
