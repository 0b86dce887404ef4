/*
 * Header of an item holding a colour bitmap whose pixel layout is given by BitmapFormat. ToBinary
 * writes the base class's common image parameters, then the format as a 32-bit integer, then the
 * optional fields, and FromBinary reads them back in the same order. Equals and GetHashCode add
 * the format and the optional field values to the base results.
 */
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.Bitmap
{
	using System;
	using System.IO;
	using ellaZa.Format;

	/// <summary> Defines the header for item with color bitmap. Inherited from ImageLikeItemHeader. </summary>
	public class BitmapItemHeader : ImageLikeItemHeader, IBitmapItemHeaderReadonly
	{
        private static readonly OptionalFieldsDescriptor<BitmapItemHeader> optionalFields = new OptionalFieldsDescriptor<BitmapItemHeader>();

		/// <summary> Returns pixel format of the data in this color-frame. </summary>
		public BitmapFormat BitmapFormat { get; set; }

		public override int ItemDataSizeInBytes
		{
            // BytesPerPixel shifts the format's integer value right by three, so a value of 24
            // gives 3 bytes per pixel, and 640 by 480 pixels give 921600 bytes in all.
            get { return this.Width * this.Height * this.BitmapFormat.BytesPerPixel(); }
		}

        internal override byte[] ToBinary()
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    WriteCommonImageParameters(writer);
                    writer.Write((int)this.BitmapFormat);
                    optionalFields.WriteFieldsOf(this, writer);
                }
                data = stream.ToArray();
            }
            return data;
        }

        internal override void FromBinary(byte[] data)
        {
            // Null data counts as a corrupt file, not as an empty header.
            if (data == null)
                throw new FileFormatException();

            using (var stream = new MemoryStream(data))
                using (var reader = new BinaryReader(stream))
                {
                    ReadCommonImageParameters(reader);
                    this.BitmapFormat = (BitmapFormat)reader.ReadInt32();
                    optionalFields.ReadFieldsOf(this, reader);
                }
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            // The as cast gives null for any other type, which then compares unequal.
            var other = obj as BitmapItemHeader;
            if (object.ReferenceEquals(other, null))
                return false;

            return this.BitmapFormat == other.BitmapFormat
                && optionalFields.FieldsValuesAreEqual(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                   ^ (int)this.BitmapFormat
                   ^ optionalFields.GetHashCodeOfFieldsValues(this);
        }
	}
}
