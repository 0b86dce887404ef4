/*
 * Serializes the file trailer: index table position, tail position and total length as three
 * 64-bit values followed by the end marker. That gives 28 bytes, as SelfSizeInBytes computes (8 ×
 * 3 + 4).
 */
using System.IO;

namespace ellaZa.Format
{
    internal class FilePostfix : IElement
    {
        private const uint SIGN_STRING = Markers.FileEndMarker;

        public long IndexTablePosition { get; set; }
        public long TailPosition { get; set; }
        public long TotalLength { get; set; }

        #region Implementation of IElement
        public static int SelfSizeInBytes {
            get { return sizeof(long) * 3 + sizeof(uint); }
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(IndexTablePosition);
            writer.Write(TailPosition);
            writer.Write(TotalLength);
            writer.Write(SIGN_STRING);
        }

        public void Read(BinaryReader reader)
        {
            IndexTablePosition = reader.ReadInt64();
            TailPosition = reader.ReadInt64();
            TotalLength = reader.ReadInt64();
            // The marker is read last, after the positions, so a trailer read from the wrong
            // offset fails here with FileFormatException.
            reader.CheckMarker(SIGN_STRING);
        }
        #endregion

        #region Object-overrides
        /// <summary>
        /// The marker is constant, so only the three positions take part in equality and hashing.
        /// </summary>
        public override bool Equals(object obj)
        {
            var fp = obj as FilePostfix;
            if (ReferenceEquals(fp, null)) return false;
            return IndexTablePosition == fp.IndexTablePosition
                && TailPosition == fp.TailPosition
                && TotalLength == fp.TotalLength;
        }

        public override int GetHashCode()
        {
            return IndexTablePosition.GetHashCode() ^ TailPosition.GetHashCode() ^ TotalLength.GetHashCode();
        }
        #endregion
    }
}
