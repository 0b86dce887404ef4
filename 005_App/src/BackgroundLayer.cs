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
}
