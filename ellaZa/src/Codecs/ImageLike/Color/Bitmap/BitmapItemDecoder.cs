using ellaZa.Format;
using ellaZa.Tools;
using cytaRia.Imaging;


namespace ellaZa.Codecs.ImageLike.Color.Bitmap
{
	/// <summary> 
	/// Represents a decoder of items of the color bitmap video format.
	/// </summary>
	public class BitmapItemDecoder : IImageLikeItemDecoder
	{
		private readonly BitmapItemHeader header;
        private readonly ImageLikeItemTail tail;

		private readonly IDataCompressor compressor;

        public readonly CodecTypeId TypeId;

		/// <summary>
		/// Creates a new instance of the Bitmap item's decoder.
		/// </summary>
		/// <param name="rawItemHeader">Binary image of the header obtained from file.</param>
        /// <param name="rawItemTail">Binary image of the tail obtained from file.</param>
		public BitmapItemDecoder(IItemHeaderReadonly rawItemHeader, IDataReadonly rawItemTail)
		{
            // The header is parsed before the type id is examined, so a malformed header throws
            // regardless of codec.
            this.header = new BitmapItemHeader();
			this.header.FromBinary(rawItemHeader.Data);

            this.tail = new ImageLikeItemTail();
            // An empty or missing tail leaves all statistics at their defaults instead of failing.
            if (rawItemTail.Data != null && rawItemTail.Data.Length > 0)
                this.tail.FromBinary(rawItemTail.Data);

            TypeId = (CodecTypeId)rawItemHeader.TypeId;
            // Any type id other than the two subtracted-background ones falls back to the
            // pass-through compressor, so uncompressed data is copied as is.
            switch (TypeId)
            {
                case CodecTypeId.BitmapSubtractedBackgroundLzf:
                    this.compressor = new LZF();
                    break;
                case CodecTypeId.BitmapSubtractedBackgroundLz4:
                    this.compressor = new LZ4();
                    break;
                default:
                    this.compressor = new DummyCompressor();
                    break;
            }
		}
		
        public IBitmapItemHeaderReadonly Header
		{
			get { return header; }
		}

        IImageLikeItemHeaderReadonly IImageLikeItemDecoder.Header
        {
            get { return this.Header; }
        }

        public IImageLikeItemTailReadonly Tail
        {
            get { return this.tail; }
        }

		/// <summary>
		/// Decodes frame of the video.
		/// </summary>
		/// <param name="data">Binary data.</param>
		/// <param name="offset">Offset in data array.</param>
		/// <param name="length">Length of the binary data.</param>
		/// <param name="outBuffer">Ouput buffer.</param>
		/// <returns>Length of binary data in output buffer.</returns>
		public int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer)
		{
            // The return value is whatever the compressor wrote; it is not checked against the
            // expected frame size here.
            int nwritten = this.compressor.Decompress(data, offset, length, outBuffer, outBuffer.Length);
			return nwritten;
		}

		/// <summary>
		/// Indicates whether background is subtracted from item's data.
		/// </summary>
		public bool IsBackgroundSubtracted
		{
			get
			{
				// Background subtraction is inferred only from the codec id, not from the header
				// contents.
				return this.TypeId == CodecTypeId.BitmapSubtractedBackgroundLzf
				    || this.TypeId == CodecTypeId.BitmapSubtractedBackgroundLz4;
			}
		}

		/// <summary>
		/// Returns bitmap format of the item's data;
		/// </summary>
        public BitmapFormat BitmapFormat
		{
			get { return this.header.BitmapFormat; }
		}

		/// <summary>
		/// Returns info about background of item's data.
		/// </summary>
		public BackgroundData Background
		{
			get { return this.header.Background; }
		}

		/// <summary> Returns width of item bitmap in pixels. </summary>
		public int ItemWidth
		{
			get { return this.header.Width; }
		}

		/// <summary> Returns height of item bitmap in pixels. </summary>
		public int ItemHeight
		{
			get { return this.header.Height; }
		}

		/// <summary> Returns uncompressed size of item's data. </summary>
		public int ItemDataSizeInBytes
		{
			get { return this.header.ItemDataSizeInBytes; }
		}
	}
}
