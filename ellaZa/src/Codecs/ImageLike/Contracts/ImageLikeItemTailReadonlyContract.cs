/*
 * An abstract class bound to IImageLikeItemTailReadonly by ContractClassFor, where Code Contracts
 * can attach conditions to the tail's frame statistics; each getter throws
 * NotImplementedException.
 */
using System;
using System.Diagnostics.Contracts;
using cytaRia;

namespace ellaZa.Codecs.ImageLike.Contracts
{
    /// <summary>
    /// Carries the contracts for the read-only tail; the bodies are never run.
    /// </summary>
    [ContractClassFor(typeof(IImageLikeItemTailReadonly))]
    abstract class ImageLikeItemTailReadonlyContract : IImageLikeItemTailReadonly
    {
        /// <summary>
        /// The three statistical values match the fixed fields ImageLikeItemTail writes first,
        /// ahead of its four Int32 counters.
        /// </summary>
        public StatisticalValue FramesPerSecond
        {
            get { throw new NotImplementedException(); }
        }

        public StatisticalValue BadFramesPerSecond
        {
            get { throw new NotImplementedException(); }
        }

        public StatisticalValue FrameGapsPerSecond
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// These counters stay zero when a decoder receives an empty tail and skips parsing it.
        /// </summary>
        public int LongestBadFramesSegment
        {
            get { throw new NotImplementedException(); }
        }

        public int LongestFramesGap
        {
            get { throw new NotImplementedException(); }
        }

        public int TotalBadFrames
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Placeholder only, matching the mutable tail's counters.
        /// </summary>
        public int TotalFrameGaps
        {
        	get { throw new NotImplementedException(); }
        }
    }
}
