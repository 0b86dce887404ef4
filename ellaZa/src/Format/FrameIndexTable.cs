using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace ellaZa.Format
{
    /// <summary>
    /// This class represents an index of frame data (length and offset).
    /// </summary>
    internal sealed class FrameIndexTable : IElement
    {
        /// <summary>
        /// Byte lengths of each item of each track in one frame; 0 marks an absent item, and items
        /// lie back to back in track then item order.
        /// </summary>
        private int[][] lengthsByTrackAndItem;

        /// <param name="header">Header to get number of tracks in the frame.</param>
        public FrameIndexTable(IHeaderReadonly header)
        {
            List<ITrackHeaderReadonly> trackHeaders = header.TrackHeaders.ToList();
            lengthsByTrackAndItem = new int[trackHeaders.Count][];
            // The leading int is FrameIndex; e.g. two tracks of 2 and 3 items give 4 + 5 * 4 = 24
            // bytes.
            SelfSizeInBytes = sizeof(int); // index itself
            for (int i = 0; i < lengthsByTrackAndItem.Length; i++) {
                lengthsByTrackAndItem[i] = new int[trackHeaders[i].ItemHeaders.Count()];
                SelfSizeInBytes += lengthsByTrackAndItem[i].Length * sizeof(int);
            }
        }

        #region Public Members
        public int FrameIndex { get; set; }

        public int SelfSizeInBytes { get; private set; }

        /// <returns>Number of tracks in this frame, as counted by constructor input header.</returns>
        public int GetTrackCount()
        {
            return lengthsByTrackAndItem.Length;
        }

        /// <returns>Number of items in given track.</returns>
        public int GetItemCount(int trackIndex)
        {
            return lengthsByTrackAndItem[trackIndex].Length;
        }

        /// <summary>
        /// Sets length of given item of given track in the frame.
        /// Set length to 0 to indicate that such item is absent.
        /// </summary>
        public void SetItemLength(int trackIndex, int itemIndex, int length)
        {
            lengthsByTrackAndItem[trackIndex][itemIndex] = length;
        }

        /// <summary>
        /// Gets length and offset of given item of given track.
        /// Length of 0 means absence of this item in the frame.
        /// </summary>
        public void GetItemLengthAndOffset(int trackIndex, int itemIndex, out int length, out int offset)
        {
            offset = 0;
            for (int i = 0; i <= trackIndex; ++i)
            {
                var jLim = (i == trackIndex) ? itemIndex : lengthsByTrackAndItem[i].Length;
                for (int j = 0; j < jLim; ++j)
                    offset += lengthsByTrackAndItem[i][j];
            }

            length = lengthsByTrackAndItem[trackIndex][itemIndex];
        }

        /// <returns>Calculates and returns total length of all items in the frame.</returns>
        public int GetFrameDataLength()
        {
            // Needs at least one track and the last track to hold an item, otherwise indexing
            // fails.
            int tracksCount = GetTrackCount();

            int lastTrack = tracksCount - 1;
            int lastItem = GetItemCount(lastTrack) - 1;
            int offset, length;

            GetItemLengthAndOffset(lastTrack, lastItem, out length, out offset);

            return offset + length;
        }
        #endregion

        public void Read(BinaryReader reader)
        {
            // Shape comes from the header, so the stream must be written against the same header.
            FrameIndex = reader.ReadInt32();
            foreach (var lengthsByItem in lengthsByTrackAndItem) {
                for (int i = 0; i < lengthsByItem.Length; i++) {
                    var length = reader.ReadInt32();
                    // Negative lengths would shift later offsets, so the file is rejected.
                    if (length < 0)
                        throw new FileFormatException();
                    lengthsByItem[i] = length;
                }
            }
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(FrameIndex);
            foreach (var lengthsByItem in lengthsByTrackAndItem) {
                foreach (var length in lengthsByItem)
                    writer.Write(length);
            }
        }

        #region Object-overrides
        public override bool Equals(object obj)
        {
            var fit = obj as FrameIndexTable;
            if (ReferenceEquals(fit, null)) return false;

            // Equal size and track count do not ensure matching per-track item counts before the
            // inner loop indexes the other table.
            if ((FrameIndex != fit.FrameIndex) || (SelfSizeInBytes != fit.SelfSizeInBytes) || (lengthsByTrackAndItem.Length != fit.lengthsByTrackAndItem.Length))
                return false;

            for (int i = 0; i < lengthsByTrackAndItem.Length; i++) {
                for (int j = 0; j < lengthsByTrackAndItem[i].Length; j++) {
                    if (lengthsByTrackAndItem[i][j] != fit.lengthsByTrackAndItem[i][j])
                        return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Lengths are left out of the hash; tables that differ only in lengths collide but
            // stay consistent with Equals.
            return FrameIndex ^ SelfSizeInBytes;
        }
        #endregion
    }
}
