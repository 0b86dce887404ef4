/*
 * Header of an item holding a Bayer-pattern image at one byte per pixel. ToBinary writes the base
 * class's common image parameters, then BayerPattern as a 32-bit integer, then the optional
 * fields. FromBinary reads them back in that same order, so the two methods must change together.
 * Equals and GetHashCode extend the base results with the pattern and the optional field values.
 */
namespace ellaZa.Codecs.ImageLike.Color.Bayer
{
	using System;
	using System.IO;
	using ellaZa.Format;

	/// <summary> Defines the header for item with Bayer image. Inherited from ImageLikeItemHeader. </summary>
	public class BayerItemHeader : ImageLikeItemHeader, IBayerItemHeaderReadonly
	{
        private static readonly OptionalFieldsDescriptor<BayerItemHeader> optionalFields = new OptionalFieldsDescriptor<BayerItemHeader>();

		/// <summary> Returns item's bayer pattern. </summary>
        public BayerPattern BayerPattern { get; set; }

		public override int ItemDataSizeInBytes
		{
			// A 640 by 480 item gives 307200 bytes.
			get { return this.Width * this.Height; }
		}

        internal override byte[] ToBinary()
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                // The writer is disposed before ToArray so everything it wrote has reached the
                // stream; MemoryStream.ToArray still works after the stream is closed.
                using (var writer = new BinaryWriter(stream))
                {
                    WriteCommonImageParameters(writer);
                    writer.Write((int)this.BayerPattern);
                    optionalFields.WriteFieldsOf(this, writer);
                }
                data = stream.ToArray();
            }
            return data;
        }

        internal override void FromBinary(byte[] data)
        {
            // Null data is reported as a file format error, not read as an empty header.
            if (data == null)
                throw new FileFormatException();

            using (var stream = new MemoryStream(data))
                using (var reader = new BinaryReader(stream))
                {
                    ReadCommonImageParameters(reader);
                    this.BayerPattern = (BayerPattern)reader.ReadInt32();
                    optionalFields.ReadFieldsOf(this, reader);
                }
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            // Any object that is not a BayerItemHeader becomes null here and compares unequal.
            var other = obj as BayerItemHeader;
            if (object.ReferenceEquals(other, null))
                return false;

            return this.BayerPattern == other.BayerPattern
                   && optionalFields.FieldsValuesAreEqual(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                   ^ (int)this.BayerPattern
                   ^ optionalFields.GetHashCodeOfFieldsValues(this);
        }
	}
}
