using ellaZa.Background;

/// <summary>
/// The full Process of BackgroundBinding (Optimization.cs), which the source did not hold: the
/// Bayer background subtraction, done by ellaZa's BayerBackgroundSubtractor on the same
/// background (mean and max frames), size and pattern.
/// </summary>
internal sealed partial class BackgroundBinding
{
    /// <summary>
    /// Replaces the 2x2 cells that match the background with the pattern's marker bytes; result
    /// is the share of the frame's cells kept as they were (the foreground share, as
    /// DepthSensorSource's Process gives it).
    /// </summary>
    public void Process(byte[] source, int stride, byte[] destination, out double result)
    {
        var subtractor = new BayerBackgroundSubtractor(
            new ellaZa.Codecs.ImageLike.BackgroundData(m_background.primaryKey, m_background.secondaryKey),
            m_width, m_height, (ellaZa.Codecs.ImageLike.Color.Bayer.BayerPattern)m_pattern);
        subtractor.Subtract(source, stride, destination);

        bool grbg = m_pattern == BayerPattern.Grbg;
        byte top0 = grbg ? BayerBackgroundSubtractor.BACKGROUND_G1 : BayerBackgroundSubtractor.BACKGROUND_R;
        byte top1 = grbg ? BayerBackgroundSubtractor.BACKGROUND_R : BayerBackgroundSubtractor.BACKGROUND_G1;
        byte bottom0 = grbg ? BayerBackgroundSubtractor.BACKGROUND_B : BayerBackgroundSubtractor.BACKGROUND_G2;
        byte bottom1 = grbg ? BayerBackgroundSubtractor.BACKGROUND_G2 : BayerBackgroundSubtractor.BACKGROUND_B;
        int cells = 0;
        int kept = 0;
        for (int y = 0; y + 1 < m_height; y += 2)
        {
            for (int x = 0; x + 1 < m_width; x += 2)
            {
                int top = y * m_width + x;
                int bottom = top + m_width;
                cells++;
                if (destination[top] != top0 || destination[top + 1] != top1
                    || destination[bottom] != bottom0 || destination[bottom + 1] != bottom1)
                {
                    kept++;
                }
            }
        }
        result = cells == 0 ? 0d : (double)kept / cells;
    }
}
