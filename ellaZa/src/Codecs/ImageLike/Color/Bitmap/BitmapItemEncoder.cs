using ellaZa.Format;
using ellaZa.Tools;

namespace ellaZa.Codecs.ImageLike.Color.Bitmap
{
	/// <summary> Represents encoder of color bitmap video items, either uncompressed or LZ4 compressed. </summary>
	public class BitmapItemEncoder : IImageLikeItemEncoder
	{
		private readonly BitmapItemHeader header;
        private readonly ImageLikeItemTail tail = new ImageLikeItemTail();

        private readonly CodecTypeId typeId;
		private readonly IDataCompressor compressor;

        private readonly IDeviceDescriptor deviceDescr;

		/// <summary>
		/// Creates a new instance of a bitmap item encoder.
		/// </summary>
		/// <param name="isBackgroundSubtracted">Indicates whether backgroud needs to be subtracted.</param>
		/// <param name="header">Header of the item.</param>
		/// <param name="deviceDescr">Descriptor of the device. May be null.</param>
        public BitmapItemEncoder(bool isBackgroundSubtracted, BitmapItemHeader header, IDeviceDescriptor deviceDescr = null)
		{
			this.header = header;
            this.deviceDescr = deviceDescr;
            // Background subtraction always implies LZ4; LZF is only ever decoded, never produced.
            this.typeId = isBackgroundSubtracted
				? CodecTypeId.BitmapSubtractedBackgroundLz4
                : CodecTypeId.BitmapUncompressed;
			// The cast gives the conditional expression a common type for both branches.
			this.compressor = isBackgroundSubtracted ? (IDataCompressor)new LZ4() : new DummyCompressor();
		}

        /// <summary> Gets whether this encoder encodes data identically. </summary>
        public bool IsIdentical
        {
            // True only for the uncompressed id, where the output bytes equal the input.
            get { return this.typeId == CodecTypeId.BitmapUncompressed; }
        }

        /// <summary> Gets the configured TrackKind. </summary>
        public TrackKind TrackKind
        {
            get { return TrackKind.Color; }
        }

        public IBitmapItemHeaderReadonly Header
        {
            get { return this.header; }
        }

        public ImageLikeItemTail Tail
        {
            get { return this.tail; }
        }

		/// <summary> Gets the encoded item's header. </summary>
		/// <returns>The item's header data.</returns>
        public ItemHeader EncodedHeader
        {
            get
            {
                // A new header is built on each access, serialising the current state of the
                // shared header object.
                return new ItemHeader(this.deviceDescr)
                {
                    TypeId = (short)this.typeId,
                    Data = this.header.ToBinary()
                };
            }
        }

        public ItemTail EncodedTail
        {
            get { return new ItemTail() { Data = this.tail.ToBinary() }; }
        }

		/// <summary> Encodes item of the video with specified compressor. </summary>
		/// <param name="data">The source data.</param>
		/// <param name="length">Length of the source data.</param>
		/// <param name="outBuffer">The output buffer.</param>
		/// <returns>Length of encoded data in outBuffer.</returns>
		public int EncodeItem(byte[] data, int length, byte[] outBuffer)
		{
			// Input always starts at offset 0; length must not exceed the data array.
			var nbytes = this.compressor.Compress(data, 0, length, outBuffer, outBuffer.Length);
			return nbytes;
		}
	}
}
