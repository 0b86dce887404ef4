/*
 * Header for JPEG-compressed Bayer items, adding the Bayer pattern and JPEG quality to the common
 * image header. It serializes the common image parameters first, then the pattern and the quality
 * as 4-byte integers, then optional fields. No optional fields are registered for this type.
 */
using System;
using System.IO;
using ellaZa.Codecs.ImageLike.Color.Bayer;

namespace ellaZa.Codecs.ImageLike.Color.BayerJpeg
{
    public class BayerJpegItemHeader : ImageLikeItemHeader, IBayerJpegItemHeaderReadonly
    {
        private static readonly OptionalFieldsDescriptor<BayerJpegItemHeader> optionalFields;

        private int compressionQualityFrom1To100 = 100;

        /// <summary>
        /// Copies the pattern and common image fields from an uncompressed Bayer header;
        /// CompressionQualityFrom1To100 is not copied and keeps its current value, 100 by default.
        /// </summary>
        public void FillFrom(IBayerItemHeaderReadonly bayerHeader)
        {
            BayerPattern = bayerHeader.BayerPattern;
            base.FillFrom(bayerHeader);
        }
        public BayerPattern BayerPattern { get; set; }

        /// <summary>
        /// The setter stores any value without range checks.
        /// </summary>
        public int CompressionQualityFrom1To100 {
            get
            {
                return compressionQualityFrom1To100;
            }
            set
            {
                compressionQualityFrom1To100 = value;
            }
        }

        /// <summary>
        /// One byte per pixel of the unpacked Bayer frame, e.g. 640x480 gives 307200.
        /// </summary>
        public override int ItemDataSizeInBytes
        {
            get
            {
                return this.Width * this.Height;
            }
        }

        internal override byte[] ToBinary()
        {
            using (var m = new MemoryStream())
            {
                using (var writer = new BinaryWriter(m))
                {
                    WriteCommonImageParameters(writer);
                    writer.Write((int)BayerPattern);
                    writer.Write(CompressionQualityFrom1To100);
                    optionalFields.WriteFieldsOf(this, writer);
                }

                return m.ToArray();
            }
        }

        internal override void FromBinary(byte[] data)
        {
            if (data == null)
                throw new FileFormatException();

            using (var m = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(m))
                {
                    ReadCommonImageParameters(reader);
                    // Read order must match ToBinary: after the common parameters come the pattern
                    // and then the quality.
                    BayerPattern = (BayerPattern)reader.ReadInt32();
                    CompressionQualityFrom1To100 = reader.ReadInt32();
                    optionalFields.ReadFieldsOf(this, reader);
                }
            }
        }

        public override bool Equals(object obj)
        {
            // Base equality runs first, so width, height, fields of view and background must match
            // before the Bayer-specific fields are compared.
            if(!base.Equals(obj))
                return false;

            var header = obj as BayerJpegItemHeader;
            if (ReferenceEquals(header, null))
                return false;

            return this.BayerPattern == header.BayerPattern &&
                this.CompressionQualityFrom1To100 == header.CompressionQualityFrom1To100 &&
                optionalFields.FieldsValuesAreEqual(this, header);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ ((int)this.BayerPattern)
                ^ this.CompressionQualityFrom1To100
                ^ optionalFields.GetHashCodeOfFieldsValues(this);
        }

        static BayerJpegItemHeader()
        {
            optionalFields = new OptionalFieldsDescriptor<BayerJpegItemHeader>();
        }
    }
}
