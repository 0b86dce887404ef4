namespace cytaRia.Imaging
{
    /// <summary> The class contains extension methods to work with bitmaps. </summary>
    public static class BitmapFormatExtensions
    {
        /// <summary> Returns number of bytes per pixel in bitmap. </summary>
        public static int BytesPerPixel(this BitmapFormat format)
        {
            // The format value is taken as bits per pixel, so a value of 24 gives 3 bytes; values
            // below 8 give 0.
            return ((int)format) >> 3;
        }
    }

    /// <summary> The structure defines minimal information about bitmap. </summary>
    public struct BitmapInfo
    {
		/// <summary> Width in pixels. </summary>
        public int Width;

		/// <summary> Height in pixels. </summary>
        public int Height;

		/// <summary> Pixel format. </summary>
        public BitmapFormat Format;

		/// <summary> Returns image size in bytes. </summary>
		public int ImageSizeInBytes
		{
			// Computed in int, so large dimensions overflow; 640x480 at 3 bytes gives 921600.
			get { return this.Width * this.Height * this.Format.BytesPerPixel(); }
		}

		/// <summary> Returns stride (number of bytes, in line). </summary>
		public int Stride
		{
			// Rows are tightly packed with no alignment padding, unlike row strides that round up
			// to 4 bytes.
			get { return this.Width * this.Format.BytesPerPixel(); }
		}

        public static bool operator ==(BitmapInfo left, BitmapInfo right)
        {
            return left.Width == right.Width
                   && left.Height == right.Height
                   && left.Format == right.Format;	
        }

        public static bool operator !=(BitmapInfo left, BitmapInfo right)
        {
            return !(left == right);
        }

        /// <summary> Returns hash code of the structure (bitmap size and format). </summary>
        public override int GetHashCode()
        {
            return this.Width ^ this.Height ^ ((int)this.Format);
        }

        /// <summary> 
        /// Indicates whether the current object is equal to another object of the same type. 
        /// </summary>
        public override bool Equals(object obj)
        {
            // Boxed null and other types return false before the unboxing cast.
            if (object.ReferenceEquals(obj, null) || !(obj is BitmapInfo))
                return false;

			var right = (BitmapInfo)obj;

            return right == this;
        }
    }
}
