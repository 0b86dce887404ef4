using System;
using System.IO;
using ellaZa.Format;

namespace ellaZa
{
    /// <summary>zalleLix video frame</summary>
    public interface IVideoFrame
    {
        /// <summary>True if valid, false if end of file or error.</summary>
        bool IsValid { get; }

        /// <summary>Zero-based frame number.</summary>
        int Index { get; }

        /// <summary>Raw (uncompressed) frame data.</summary>
        byte[] Data { get; }

        /// <summary>Non-null if an exception was thrown by a last attempt to move to a new frame. Subsequent use of
        /// this <see cref="IVideoFrame"/> instance will try to move to the next frame again.</summary>
        IOException LastIOException { get; }


        /// <summary>
        /// Gives the byte length and offset of one item inside this frame, selected by track and
        /// item index.
        /// </summary>
        void GetItemLengthAndOffset(int trackIndex, int itemIndex, out int length, out int offset);

        /// <summary>Time offset from <see cref="DateTime.MinValue"/> represented in 100-nanosecond units.
        /// Time looping is ignored.</summary>
        TimeSpan? GetItemTimeSpan(int trackIndex, int itemIndex);
    }
}
