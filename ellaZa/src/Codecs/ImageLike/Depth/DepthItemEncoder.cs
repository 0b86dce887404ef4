using System.Linq;
using ellaZa.Format;
using ellaZa.Tools;

namespace ellaZa.Codecs.ImageLike.Depth
{
    /// <summary> Represents encoder of depth video for LZ4 compressed video format. </summary>
    public class DepthItemEncoder : IImageLikeItemEncoder
    {
        private readonly DepthItemHeader header;
        private readonly ImageLikeItemTail tail = new ImageLikeItemTail();
        private readonly CodecTypeId typeId;
        /// <summary>
        /// Always LZ4; the type id only marks whether background was subtracted.
        /// </summary>
        private readonly IDataCompressor compressor = new LZ4();
        private readonly byte[] buffer;

        private readonly IDeviceDescriptor deviceDescr;

        /// <summary> Creates a new instance of a depth item encoder. </summary>
        /// <param name="isBackgroundSubtracted">Indicates whether backgroud needs to be subtracted.</param>
        /// <param name="header">Header of the item.</param>
        /// <param name="deviceDescr">Descriptor of the device. May be null.</param>
        public DepthItemEncoder(bool isBackgroundSubtracted, DepthItemHeader header, IDeviceDescriptor deviceDescr = null)
		{
			this.header = header;
            this.deviceDescr = deviceDescr;
            // Sized from the header at construction, so later header size changes are not
            // reflected.
            this.buffer = new byte[header.ItemDataSizeInBytes];
            this.typeId = isBackgroundSubtracted ? CodecTypeId.DepthSubtractedBackgroundLz4 : CodecTypeId.DepthLz4;
        }

        /// <summary> Gets whether this encoder encodes data identically. </summary>
        public bool IsIdentical
        {
            // Always false: depth data is always compressed.
            get { return false; }
        }

        /// <summary> Gets the configured TrackKind. </summary>
        public TrackKind TrackKind
        {
            get { return TrackKind.Depth; }
        }

        public IDepthItemHeaderReadonly Header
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
            get { return this.CreateItemHeader(this.deviceDescr); }
        }

        public ItemTail EncodedTail
        {
            get { return new ItemTail() { Data = this.tail.ToBinary() }; }

        }

        /// <summary>
        /// Encodes item of the video with specified compressor.
        /// </summary>
        /// <param name="data">The source data.</param>
        /// <param name="length">Length of the source data.</param>
        /// <param name="outBuffer">The output buffer.</param>
        /// <returns>Length of encoded data in outBuffer.</returns>
        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
        {
            var nbytes = this.compressor.Compress(data, 0, length, outBuffer, outBuffer.Length);
			return nbytes;
        }

        private ItemHeader CreateItemHeader(IDeviceDescriptor deviceDescr)
        {
            // The header holds raw backgrounds; they are compressed only for the serialised copy.
            var oldBg = header.Background;
            try
            {
                // Backgrounds use the same compressor as frames, which DepthItemDecoder mirrors
                // when reading.
                this.header.Background = new BackgroundData(EncodeBackground(this.header.Background.Mean), EncodeBackground(this.header.Background.Max));
                return new ItemHeader(deviceDescr)
                {
                    TypeId = (short)this.typeId,
                    Data = this.header.ToBinary()
                };
            }
            finally
            {
                // Restored even if serialisation throws, so later calls compress the raw data
                // again rather than already compressed bytes.
                this.header.Background = oldBg; // to leave the original header untouched
            }
        }

        private byte[] EncodeBackground(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            // Twice the input size leaves room for incompressible data that LZ4 slightly expands.
            var output = new byte[data.Length * 2];
            int acqLength = this.EncodeItem(data, data.Length, output);
            // Trimmed to the compressed length so the header stores no trailing zeros.
            return output.Take(acqLength).ToArray();
        }
    }
}
