using SharpDX;

/// <summary>
/// Holds a background reference together with a start index, end index and pattern; only the
/// background is exposed.
/// </summary>
internal sealed class BackgroundLayer : IBackgroundUpdater
{
    readonly BytePairKey background;
    readonly int startIndex, endIndex;
    readonly BayerPattern pattern;

    public BackgroundLayer(BytePairKey sBone, int siBone, int eiBone, BayerPattern aRigidBody)
    {
        background = sBone;
        startIndex = siBone;
        endIndex = eiBone;
        pattern = aRigidBody;
    }

    public BytePairKey Background
    {
        get
        {
            return background;
        }
    }

    /// <summary>
    /// Puts the background back where the Bayer frame holds the marker (ellaZa's Bayer restorer);
    /// the start and end index are the frame's width and height.
    /// </summary>
    public void UpdateBackground(byte[] first, byte[] second)
    {
        new ellaZa.Background.BayerBackgroundRestorer(new ellaZa.Codecs.ImageLike.BackgroundData(background.primaryKey, background.secondaryKey), startIndex, endIndex, (ellaZa.Codecs.ImageLike.Color.Bayer.BayerPattern)pattern).Restore(first, second);
    }
}
