/*
 * Holds the YUV item header: the common image parameters plus the chroma sampling mode, followed
 * by any registered optional fields. Binary reading and writing use the same field order. Equality
 * and hashing cover the base fields, the sampling mode and the optional fields.
 */
using System;
using System.IO;
using System.Linq;
using ellaZa;

namespace ellaZa.Codecs.ImageLike.Color.Yuv
{
    public class YuvItemHeader : ImageLikeItemHeader, IYuvItemHeaderReadonly
    {
        public YuvSampling YuvSampling { get; set; }

        /// <summary>
        /// Integer arithmetic multiplies before dividing. Yuv422 uses 2 bytes per pixel (640x480
        /// gives 614400). I420 uses 1.5 bytes per pixel (640x480 gives 460800; an odd 3x3 gives
        /// 27/2 = 13). Any other sampling value throws.
        /// </summary>
        public override int ItemDataSizeInBytes
        {
            get
            {
                switch (this.YuvSampling)
                {
                    case YuvSampling.Yuv422:
                        return Width * Height * 2;
                    case YuvSampling.I420:
                        return Width * Height * 3 / 2;
                    default:
                        throw new NotSupportedException(string.Format(
                            "YuvSampling '{0}' is not supported here", this.YuvSampling));
                }
            }
        }

        /// <summary>
        /// The order written here (common parameters, sampling as an int32, then optional fields)
        /// must match `FromBinary` exactly.
        /// </summary>
        internal override byte[] ToBinary()
        {
            using (var memStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memStream))
                {
                    this.WriteCommonImageParameters(writer);
                    writer.Write((int)this.YuvSampling);
                    optionalFields.WriteFieldsOf(this, writer);
                }
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// A null buffer is reported as a format error. A sampling value not defined in the enum is
        /// still accepted here, and only fails later in `ItemDataSizeInBytes`.
        /// </summary>
        internal override void FromBinary(byte[] data)
        {
            if (data == null)
            {
                throw new FileFormatException();
            }
            using (var memStream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(memStream))
                {
                    this.ReadCommonImageParameters(reader);
                    this.YuvSampling = (YuvSampling)reader.ReadInt32();
                    optionalFields.ReadFieldsOf(this, reader);
                }
            }
        }

        /// <summary>
        /// Base equality is checked first, then the type, so a header of another type fails even if
        /// its base fields match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            var other = obj as YuvItemHeader;
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return this.YuvSampling == other.YuvSampling
                && optionalFields.FieldsValuesAreEqual(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ ((int)this.YuvSampling)
                ^ optionalFields.GetHashCodeOfFieldsValues(this);
        }

        static readonly OptionalFieldsDescriptor<YuvItemHeader> optionalFields
            = new OptionalFieldsDescriptor<YuvItemHeader>();
    }
}
