/*
 * Serializes the JPEG item header as the base image fields, a 32-bit quality value and then the
 * registered optional fields. FromBinary reads these in the same order that ToBinary writes them,
 * so the two must change together. Equality and hashing extend the base class with the quality and
 * the optional fields. The setter does not check the range, so a stored quality of 0 or 150 reads
 * back unchanged. Only negative values become null.
 */
using System;
using System.IO;
using System.Linq;
using ellaZa;

namespace ellaZa.Codecs.ImageLike.Color.Jpeg
{
    /// <summary>
    /// Header for JPEG items: the common image fields, then a quality value, then optional fields.
    /// </summary>
    public class JpegItemHeader : ImageLikeItemHeader, IJpegItemHeaderReadonly
    {
        public int? CompressionQualityFrom1To100
        {
            get { return this.compressionQualityFrom1To100; }
            set { this.compressionQualityFrom1To100 = value; }
        }

        public override int ItemDataSizeInBytes
        {
            // Three bytes per pixel. For example, 640 x 480 gives 921600 bytes.
            get { return Width * Height * 3; }
        }

        /// <summary>
        /// Setting the quality to 75 writes 75; a null quality writes -1.
        /// </summary>
        internal override byte[] ToBinary()
        {
            using (var memStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memStream))
                {
                    this.WriteCommonImageParameters(writer);
                    // -1 stands for a missing quality on disk.
                    writer.Write(this.CompressionQualityFrom1To100 ?? -1);
                    optionalFields.WriteFieldsOf(this, writer);
                }
                // The writer is disposed first so its output is flushed; MemoryStream.ToArray
                // still works after the stream is closed.
                return memStream.ToArray();
            }
        }

        internal override void FromBinary(byte[] data)
        {
            // A null buffer is reported as a format error rather than as an argument error from
            // MemoryStream.
            if (data == null)
            {
                throw new FileFormatException();
            }
            using (var memStream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(memStream))
                {
                    this.ReadCommonImageParameters(reader);
                    this.CompressionQualityFrom1To100 = reader.ReadInt32();
                    // Any negative stored value reads back as no quality, so null round-trips
                    // through -1.
                    if (this.CompressionQualityFrom1To100 < 0)
                    {
                        this.CompressionQualityFrom1To100 = null;
                    }
                    // Optional fields follow the quality here, in the same order ToBinary writes
                    // them.
                    optionalFields.ReadFieldsOf(this, reader);
                }
            }
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            var other = obj as JpegItemHeader;
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // The nullable comparison treats two nulls as equal, and treats null as different from
            // any number.
            return this.CompressionQualityFrom1To100 == other.CompressionQualityFrom1To100
                && optionalFields.FieldsValuesAreEqual(this, other);
        }

        public override int GetHashCode()
        {
            // Null is hashed as -1, the same value used on disk.
            return base.GetHashCode()
                ^ (this.CompressionQualityFrom1To100 ?? -1)
                ^ optionalFields.GetHashCodeOfFieldsValues(this);
        }

        int? compressionQualityFrom1To100;

        /// <summary>
        /// The descriptor is static, so all JPEG headers share one set of registered optional
        /// fields.
        /// </summary>
        static readonly OptionalFieldsDescriptor<JpegItemHeader> optionalFields
            = new OptionalFieldsDescriptor<JpegItemHeader>();
    }
}
