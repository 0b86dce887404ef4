/*
 * Abstract base for image item headers, holding size, optional fields of view and background data.
 * It writes and reads the shared prefix of each derived header's binary form. Derived classes
 * supply the rest of the layout and the per-item data size.
 */
using System;
using System.IO;

namespace ellaZa.Codecs.ImageLike
{
    public abstract class ImageLikeItemHeader : IImageLikeItemHeaderReadonly
    {
        public abstract int ItemDataSizeInBytes { get; }
        internal abstract byte[] ToBinary();
        internal abstract void FromBinary(byte[] data);
        
        /// <summary>
        /// Copies the common fields only; derived headers copy their own extras.
        /// </summary>
        public void FillFrom(IImageLikeItemHeaderReadonly header)
        {
            this.Background = header.Background;
            Width = header.Width;
            Height = header.Height;
            HorizontalFovInDegrees = header.HorizontalFovInDegrees;
            VerticalFovInDegrees = header.VerticalFovInDegrees;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public BackgroundData Background { get; set; }

        public Double? HorizontalFovInDegrees { get; set; }
        public Double? VerticalFovInDegrees { get; set; }

        protected void WriteCommonImageParameters(BinaryWriter writer)
        {
            writer.Write(Width);
            writer.Write(Height);
            // Value is double, so -1 is written as an 8-byte double, keeping the layout fixed
            // whether or not a field of view is set.
            writer.Write(HorizontalFovInDegrees.HasValue ? HorizontalFovInDegrees.Value : -1);
            writer.Write(VerticalFovInDegrees.HasValue ? VerticalFovInDegrees.Value : -1);
            writer.Write(Background);
        }

        protected void ReadCommonImageParameters(BinaryReader reader)
        {
            Width = reader.ReadInt32();
            Height = reader.ReadInt32();
            // Rejects negative sizes and any size whose pixel count overflows int, e.g.
            // 50000x50000 is 2.5 billion and fails.
            if (Width < 0 || Height < 0 || (long)Width * Height > int.MaxValue)
                throw new FileFormatException();
            HorizontalFovInDegrees = reader.ReadDouble();
            VerticalFovInDegrees = reader.ReadDouble();
            Background = reader.ReadBackgroundData ();

            // Non-positive values, including the -1 written for an unset field of view, become
            // null again on read.
            if (HorizontalFovInDegrees <= 0 && HorizontalFovInDegrees.HasValue)
                HorizontalFovInDegrees = null;
            if (VerticalFovInDegrees <= 0 && VerticalFovInDegrees.HasValue)
                VerticalFovInDegrees = null;
        }

        /// <summary>
        /// Compares the common fields; a null field of view equals only another null.
        /// </summary>
        public override bool Equals(object obj)
        {
            ImageLikeItemHeader header = obj as ImageLikeItemHeader;
            if (ReferenceEquals(header, null))
                return false;

            return this.Width == header.Width &&
                this.Height == header.Height &&
                this.HorizontalFovInDegrees == header.HorizontalFovInDegrees &&
                this.VerticalFovInDegrees == header.VerticalFovInDegrees &&
                this.Background.Equals(header.Background);
        }

        public override int GetHashCode()
        {
            // Missing fields of view hash as -1, the same value ToBinary writes for them.
            return this.Width.GetHashCode()
                ^ this.Height.GetHashCode()
                ^ (this.HorizontalFovInDegrees.HasValue ? this.HorizontalFovInDegrees.Value : -1).GetHashCode()
                ^ (this.VerticalFovInDegrees.HasValue ? this.VerticalFovInDegrees.Value : -1).GetHashCode()
                ^ this.Background.GetHashCode();
        }
    } 
}
