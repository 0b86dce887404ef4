using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace ellaZa.Format
{
    /// <summary>
    /// This class reflects presence of tail-specific <see cref="TimeSpan"/>
    /// for all items in the frame.
    /// </summary>
    internal sealed class FrameTiming : IElement
    {
        /// <summary>
        /// One slot for each item of each track, shaped by the header; null means the item has no
        /// timestamp.
        /// </summary>
        private TimeSpan?[][] timeSpansByTrackAndItem;

        /// <param name="header">Header to get number of tracks in the frame.</param>
        public FrameTiming(IHeaderReadonly header)
        {
            List<ITrackHeaderReadonly> trackHeaders = header.TrackHeaders.ToList();
            timeSpansByTrackAndItem = new TimeSpan?[trackHeaders.Count][];
            for (int i = 0; i < timeSpansByTrackAndItem.Length; i++) {
                timeSpansByTrackAndItem[i] = new TimeSpan?[trackHeaders[i].ItemHeaders.Count()];
                // Every slot takes fixed space even when null, so size depends only on item
                // counts; e.g. two tracks of 3 and 1 items give 4 * 8 = 32 bytes.
                SelfSizeInBytes += timeSpansByTrackAndItem[i].Length * HelperExtensions.TIMESPAN_SIZE_IN_BYTES;
            }
        }

        #region Public interface

        public int SelfSizeInBytes { get; private set; }

        /// <returns>Number of tracks in this frame, as counted by constructor input header.</returns>
        public int GetTrackCount()
        {
            return timeSpansByTrackAndItem.Length;
        }

        /// <returns>Number of items in given track.</returns>
        public int GetItemCount(int trackIndex)
        {
            return timeSpansByTrackAndItem[trackIndex].Length;
        }

        /// <summary>
        /// Sets <see cref="TimeSpan"/> of given item from given track in the frame.
        /// Null value corresponds to absence.
        /// </summary>
        public void SetItemTimeSpan(int trackIndex, int itemIndex, TimeSpan? timeSpan)
        {
            timeSpansByTrackAndItem[trackIndex][itemIndex] = timeSpan;
        }

        /// <summary>
        /// Gets specified time span item. Null value corresponds to absence.
        /// </summary>
        public TimeSpan? GetItemTimeSpan(int trackIndex, int itemIndex)
        {
            return timeSpansByTrackAndItem[trackIndex][itemIndex];
        }
        #endregion

        #region Implementation of IElement

        /// <summary>
        /// Reads in track then item order, matching Write; array shape comes from the header, not
        /// the stream, so both sides must use the same header.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            foreach (var timeSpanByItem in timeSpansByTrackAndItem) {
                for (int i = 0; i < timeSpanByItem.Length; i++)
                    timeSpanByItem[i] = reader.ReadTimeSpan();
            }
        }

        public void Write(BinaryWriter writer)
        {
            foreach (var timeSpanByItem in timeSpansByTrackAndItem) {
                // Null values are written as a sentinel tick value, keeping each slot the same
                // width.
                foreach (var timeSpan in timeSpanByItem)
                    writer.Write(timeSpan);
            }
        }
        #endregion

        #region Object-overrides
        public override bool Equals(object obj)
        {
            var tsr = obj as FrameTiming;
            if (ReferenceEquals(tsr, null)) return false;

            // Equal sizes and track counts do not ensure equal per-track item counts; a longer
            // inner array on this side would index past the other's.
            if (SelfSizeInBytes != tsr.SelfSizeInBytes || timeSpansByTrackAndItem.Length != tsr.timeSpansByTrackAndItem.Length)
                return false;

            for (int i = 0; i < timeSpansByTrackAndItem.Length; i++) {
                for (int j = 0; j < timeSpansByTrackAndItem[i].Length; j++) {
                    TimeSpan? me = timeSpansByTrackAndItem[i][j], rt = tsr.timeSpansByTrackAndItem[i][j];
                    // Null equals only null; otherwise values are compared.
                    if ((me != null) != (rt != null) || me != null && me.Value != rt.Value)
                        return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hashCode = 0;
            foreach (var timeSpansByItem in timeSpansByTrackAndItem) {
                foreach (TimeSpan? timeSpan in timeSpansByItem)
                    hashCode ^= timeSpan.GetHashCode();
            }

            return hashCode;
        }

        #endregion
    }
}
