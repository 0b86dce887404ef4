/*
 * Holds a sound item's channel count, sample rate and bytes per channel, followed by any
 * registered optional fields. These fields derive the largest item size allowed for three seconds
 * of audio. The three ints are written and read in the same fixed order. Equality and hashing use
 * them plus the optional fields.
 */
using System.Linq;
using System.IO;
using ellaZa;

namespace ellaZa.Codecs.Sound
{
    public class SoundItemHeader : ISoundItemHeaderReadonly
    {
        const int MAX_ITEM_LENGTH_IN_SECONDS = 3;

        public int Channels { get; set; }

        public int FrequencyHz { get; set; }

        public int BytesPerChannel { get; set; }

        /// <summary>
        /// For example, 2 channels × 2 bytes × 48000 Hz × 3 s = 576000 bytes.
        /// </summary>
        public int MaxItemSizeInBytes { get {
            return Channels * BytesPerChannel * FrequencyHz * MAX_ITEM_LENGTH_IN_SECONDS; } }

        internal byte[] ToBinary()
        {
            using (var memStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memStream))
                {
                    writer.Write(Channels);
                    writer.Write(FrequencyHz);
                    writer.Write(BytesPerChannel);
                    optionalFields.WriteFieldsOf(this, writer);
                }
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// A null buffer is a format error. Data too short for the three ints throws from
        /// `BinaryReader`.
        /// </summary>
        internal void FromBinary(byte[] data)
        {
            if (data == null)
            {
                throw new FileFormatException();
            }
            using (var memStream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(memStream))
                {
                    Channels = reader.ReadInt32();
                    FrequencyHz = reader.ReadInt32();
                    BytesPerChannel = reader.ReadInt32();
                    optionalFields.ReadFieldsOf(this, reader);
                }
            }
        }

        static readonly OptionalFieldsDescriptor<SoundItemHeader> optionalFields = new OptionalFieldsDescriptor<SoundItemHeader>();

        public override bool Equals(object obj)
        {
            var other = obj as SoundItemHeader;
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return Channels == other.Channels
                && FrequencyHz == other.FrequencyHz
                && BytesPerChannel == other.BytesPerChannel
                && optionalFields.FieldsValuesAreEqual(this, other);
        }

        /// <summary>
        /// Fields are combined with XOR, so swapped values, such as a channel count equal to
        /// another header's bytes per channel, give the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Channels ^ FrequencyHz ^ BytesPerChannel
                ^ optionalFields.GetHashCodeOfFieldsValues(this);
        }
    }
}
