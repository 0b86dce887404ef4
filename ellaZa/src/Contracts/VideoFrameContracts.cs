/*
 * Abstract class that implements IVideoFrame with every member left abstract, so it adds no
 * behaviour of its own.
 */
using System;
using System.IO;

namespace ellaZa.Contracts
{
    /// <remarks>
    /// It's a contract (i.e. just a stub) for <see cref="IVideoFrame"/>.
    /// </remarks>
    internal abstract class VideoFrameContracts : IVideoFrame
    {
        #region Implementation of IVideoFrame
        public abstract bool IsValid { get; }

        public abstract int Index { get; }

        public abstract byte[] Data { get; }

        public abstract IOException LastIOException { get; }

        public abstract void GetItemLengthAndOffset(int trackIndex, int itemIndex, out int length, out int offset);

        /// <summary>
        /// The nullable result lets a frame report that an item carries no time span.
        /// </summary>
        public abstract TimeSpan? GetItemTimeSpan(int trackIndex, int itemIndex);
        #endregion
    }
}
