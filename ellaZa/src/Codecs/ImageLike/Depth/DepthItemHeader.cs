/*
 * Header of an item holding a depth map of 16-bit values, two bytes per pixel. Beyond the base
 * class's common image parameters it stores no fixed field. The depth-to-colour mapping travels
 * only as optional field 1, which the static constructor registers with a packing getter and an
 * unpacking setter. Equals and GetHashCode add the optional field values to the base results.
 */
using velveMex;
using ellaZa.Codecs.ImageLike.Color;

namespace ellaZa.Codecs.ImageLike.Depth
{
	using System;
	using System.IO;
	using ellaZa.Format;

	/// <summary> Defines the header for item with Depth media-frame (map). Inherited from ImageLikeItemHeader. </summary>
	public class DepthItemHeader : ImageLikeItemHeader, IDepthItemHeaderReadonly
	{
        private static readonly OptionalFieldsDescriptor<DepthItemHeader> optionalFields = new OptionalFieldsDescriptor<DepthItemHeader>();

        /// <summary>
        /// Runs once before the type is first used, so field 1 is known to the shared descriptor
        /// before any header is written or read.
        /// </summary>
        static DepthItemHeader()
        {
            optionalFields.RegisterField(1, 
                h => GetBytes(h.DepthToColorApproximation),
                (h, data) => h.DepthToColorApproximation = ToDepthToColorApproximation(data));
        }

		public override int ItemDataSizeInBytes
		{
			// A 640 by 480 map gives 614400 bytes.
			get { return this.Width*this.Height*sizeof (ushort); }
		}

        public IDepthToColorApproximation DepthToColorApproximation { get; set; }

        internal override byte[] ToBinary()
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // Unlike the Bayer and bitmap headers, there is no fixed field between the
                    // common parameters and the optional fields.
                    WriteCommonImageParameters(writer);
					optionalFields.WriteFieldsOf(this, writer);
                }
                data = stream.ToArray();
            }
            return data;
        }

        internal override void FromBinary(byte[] data)
        {
            if (data == null)
                throw new FileFormatException();

            using (var stream = new MemoryStream(data))
                using (var reader = new BinaryReader(stream))
                {
                    ReadCommonImageParameters(reader);
					optionalFields.ReadFieldsOf(this, reader);
                }
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var other = obj as DepthItemHeader;
            if (object.ReferenceEquals(other, null))
                return false;

			// The base comparison has already passed, so only the optional field values are left
			// to compare.
			return optionalFields.FieldsValuesAreEqual(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
				   ^ optionalFields.GetHashCodeOfFieldsValues(this);
        }

        /// <summary>
        /// Packs the mapping as seven little-endian doubles, 56 bytes in all; a null mapping
        /// becomes an empty array.
        /// </summary>
        private static byte[] GetBytes(IDepthToColorApproximation depthToColorApproximation)
        {
            if (depthToColorApproximation == null)
                return new byte[0];
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // ToDepthToColorApproximation reads the seven values in exactly this order, so
                // reordering one side scrambles every stored coefficient.
                writer.Write(depthToColorApproximation.DepthCoefficient);
                writer.Write(depthToColorApproximation.HorizontalOffset);
                writer.Write(depthToColorApproximation.HorizontalXCoefficient);
                writer.Write(depthToColorApproximation.HorizontalYCoefficient);
                writer.Write(depthToColorApproximation.VerticalOffset);
                writer.Write(depthToColorApproximation.VerticalXCoefficient);
                writer.Write(depthToColorApproximation.VerticalYCoefficient);
                return stream.ToArray();
            }
        }

        private static IDepthToColorApproximation ToDepthToColorApproximation(byte[] data)
        {
            // Null or empty data stands for no mapping, the inverse of what GetBytes produces for
            // null.
            if (data == null || data.Length == 0)
                return null;
            using (var stream = new MemoryStream(data))
            using (var reader = new BinaryReader(stream))
            {
                // Data shorter than 56 bytes makes ReadDouble throw EndOfStreamException; any
                // bytes after the seventh double are ignored.
                return new DepthToColorApproximation
                       {
                           DepthCoefficient = reader.ReadDouble(),
                           HorizontalOffset = reader.ReadDouble(),
                           HorizontalXCoefficient = reader.ReadDouble(),
                           HorizontalYCoefficient = reader.ReadDouble(),
                           VerticalOffset = reader.ReadDouble(),
                           VerticalXCoefficient = reader.ReadDouble(),
                           VerticalYCoefficient = reader.ReadDouble()
                       };
            }
        }
	}
}
