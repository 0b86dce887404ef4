using ellaZa.Format;
using ellaZa.Tools;
using cytaRia.Imaging;

using SysBitConverter = System.BitConverter;

namespace ellaZa.Codecs.ImageLike.Depth
{
	/// <summary> 
	/// Represents a decoder of depth frame data into item of the depth temporal compressed 
	/// video format.
	/// </summary>
	public class DepthItemDecoder : IImageLikeItemDecoder
    {
		private readonly DepthItemHeader header;
        private readonly ImageLikeItemTail tail;
		private readonly IDataCompressor compressor;
        private readonly byte[] buffer;

		public readonly CodecTypeId TypeId;

		/// <summary>
		/// Creates a new instance of the depth item's decoder.
		/// </summary>
		/// <param name="rawItemHeader">Binary image of the header obtained from file.</param>
        /// <param name="rawItemTail">Binary image of the tail obtained from file.</param>
		public DepthItemDecoder(IItemHeaderReadonly rawItemHeader, IDataReadonly rawItemTail)
		{
            this.header = new DepthItemHeader();
			this.header.FromBinary(rawItemHeader.Data);

            this.tail = new ImageLikeItemTail();
            if (rawItemTail.Data != null && rawItemTail.Data.Length != 0)
                this.tail.FromBinary(rawItemTail.Data);

            // Checked in long so width*height*2 cannot overflow int before the buffer is sized;
            // 46341x46341 is rejected.
            if (this.header.Width < 0 || this.header.Height < 0
                || (long)this.header.Width * this.header.Height * sizeof(ushort) > int.MaxValue)
                throw new FileFormatException();

            // Scratch buffer sized to one full frame; every decode must fill it exactly.
            this.buffer = new byte[this.header.ItemDataSizeInBytes];

			TypeId = (CodecTypeId)rawItemHeader.TypeId;
            // Unlisted type ids leave the compressor null, so decoding such an item throws.
            switch (TypeId)
            {
                case CodecTypeId.DepthSubtractedBackgroundLzf:
                case CodecTypeId.DepthLzf:
                    this.compressor = new LZF();
                    break;
                case CodecTypeId.DepthSubtractedBackgroundLz4:
                case CodecTypeId.DepthLz4:
                    this.compressor = new LZ4();
                    break;
            }

		    // Must run after the compressor and buffer are set, since background arrays are
		    // compressed like frames.
		    DecodeBackground();
		}

		public IDepthItemHeaderReadonly Header
		{
			get { return this.header; }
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
        /// <returns>Number of depth values in output buffer.</returns>
		public int DecodeItem(byte[] data, int offset, int length, ushort[] outBuffer)
		{
            // A frame that does not decompress to exactly width*height*2 bytes is rejected as
            // corrupt.
            int nwritten = compressor.Decompress(data, offset, length, buffer, buffer.Length);
            if (nwritten != buffer.Length)
                throw new FileFormatException();

            // Copies bytes into the ushort array; outBuffer must hold at least nwritten bytes.
            System.Buffer.BlockCopy(buffer, 0, outBuffer, 0, nwritten);

			// 640x480 depth gives 614400 bytes, reported as 307200 values.
			return nwritten / sizeof (ushort);
		}

        private void DecodeBackground()
        {
            var newBg = new BackgroundData();
		    // Replaces the compressed background arrays from the file with decompressed ones, so
		    // Background always exposes raw data.
		    newBg.Mean = DecodeBackground(this.header.Background.Mean);
		    newBg.Max = DecodeBackground(this.header.Background.Max);
            this.header.Background = newBg;
        }

        private byte[] DecodeBackground(byte[] data)
        {
            // A missing background stays null rather than becoming an all-zero frame.
            if (data == null || data.Length == 0)
                return null;
            
            var decompressedData = new byte[buffer.Length];
            int acqLength = DecodeItem(data, 0, data.Length, decompressedData);
            
            if (acqLength != decompressedData.Length)
                throw new FileFormatException();

            return decompressedData;
        }

	    public int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer)
        {
            int nwritten = compressor.Decompress(data, offset, length, outBuffer, outBuffer.Length);

            // Compared with the frame buffer size, not outBuffer, so every call must decode one
            // full frame.
            if (nwritten != buffer.Length)
                throw new FileFormatException();

            return nwritten;
        }

        /// <summary>
		/// Indicates whether background is subtracted from item's data.
		/// </summary>
		public bool IsBackgroundSubtracted
		{
			get { return this.TypeId == CodecTypeId.DepthSubtractedBackgroundLzf
			    || this.TypeId == CodecTypeId.DepthSubtractedBackgroundLz4; }
		}

		/// <summary>
		/// Returns bitmap format of the item's data;
		/// </summary>
        public BitmapFormat BitmapFormat
		{
			get { return BitmapFormat.Unknown; }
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
