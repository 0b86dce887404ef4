using cytaRia;

namespace ellaZa.Codecs.ImageLike
{
    /// <summary>
    /// Recording-quality statistics for one item. The per-second rates are StatisticalValue, while
    /// the longest and total figures are plain integer counts.
    /// </summary>
    public interface IImageLikeItemTailReadonly
    {
        /// <summary>Average framerate in frames per second.</summary>
        StatisticalValue FramesPerSecond { get; }

        /// <summary>Average number of bad frames per second.</summary>
        StatisticalValue BadFramesPerSecond { get; }
        
        /// <summary>Average number of frames missed during recording per second (1/x seconds).</summary>
        StatisticalValue FrameGapsPerSecond { get; }

        /// <summary>Max number of bad consequent frames.</summary>
        int LongestBadFramesSegment { get; }

        /// <summary>Longest time gap in one seconds (1/x seconds).</summary>
        int LongestFramesGap { get; }

        /// <summary>Total bad (not fully recorded) frames.</summary>
        int TotalBadFrames { get; }

        /// <summary>Total gaps in recording (short/full frame lost due to physical bus hang).</summary>
        int TotalFrameGaps { get; }
    }
}
