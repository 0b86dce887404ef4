/*
 * Serializes the file header: begin marker, 16-bit version, GUID as a length-prefixed blob and
 * creation moment via DateTime.ToBinary. Read takes them back in the same order, checking the
 * marker first.
 */
using System;
using System.IO;

namespace ellaZa.Format
{
    internal class FilePrefix : IElement
    {
        private const uint SIGN_STRING = Markers.FileBeginMarker;

        public short Version { get; set; }
        public Guid Guid { get; set; }
        public DateTime CreationMoment { get; set; }

        #region Implementation of IElement
        public void Write(BinaryWriter writer)
        {
            writer.Write(SIGN_STRING);
            writer.Write(Version);
            // WriteData adds a 4-byte length, so the GUID takes 20 bytes in the stream.
            writer.WriteData(Guid.ToByteArray());
            writer.Write(CreationMoment.ToBinary());
        }

        public void Read(BinaryReader reader)
        {
            reader.CheckMarker(SIGN_STRING);
            Version = reader.ReadInt16();
            var guidBlob = reader.ReadData();
            // The Guid constructor throws unless the blob holds exactly 16 bytes.
            Guid = new Guid(guidBlob);
            // FromBinary restores the DateTimeKind that ToBinary packed into the value.
            CreationMoment = DateTime.FromBinary(reader.ReadInt64());
        }
        #endregion

        #region Object-overrides
        public override bool Equals(object obj)
        {
            var vh = obj as FilePrefix;
            if (ReferenceEquals(vh, null)) return false;
            return Version == vh.Version
                && Guid == vh.Guid
                && CreationMoment == vh.CreationMoment;
        }

        public override int GetHashCode()
        {
            return Version ^ Guid.GetHashCode() ^ CreationMoment.GetHashCode();
        }
        #endregion
    }
}
