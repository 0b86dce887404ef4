/*
 * Encodes Bayer color items. A constructor flag chooses between LZ4 compression under the
 * background-subtracted type id and DummyCompressor under the uncompressed type id. Header and
 * tail are serialized at the moment EncodedHeader and EncodedTail are read.
 */
using ellaZa.Format;
using ellaZa.Tools;

namespace ellaZa.Codecs.ImageLike.Color.Bayer
{
    public class BayerItemEncoder : IImageLikeItemEncoder
    {
        private readonly BayerItemHeader header;
        private readonly IDeviceDescriptor deviceDescr;
        private readonly IDataCompressor compressor;
        private readonly CodecTypeId typeId;
        private readonly ImageLikeItemTail tail = new ImageLikeItemTail();        

        public BayerItemEncoder(bool isBackgroundSubtracted, BayerItemHeader header, IDeviceDescriptor deviceDescr = null)
        {
            this.header = header;
            this.deviceDescr = deviceDescr;
            this.typeId = isBackgroundSubtracted ? CodecTypeId.BayerSubtractedBackgroundLz4 : CodecTypeId.BayerUncompressed;
            this.compressor = isBackgroundSubtracted ?
                (IDataCompressor)new LZ4() 
                :
                new DummyCompressor();
        }

        /// <summary>
        /// Only the uncompressed variant reports its output as identical to its input.
        /// </summary>
        public bool IsIdentical { get { return typeId == CodecTypeId.BayerUncompressed; } }
        public TrackKind TrackKind { get { return TrackKind.Color; } }
        public IBayerItemHeaderReadonly Header { get { return header; } }
        public ImageLikeItemTail Tail { get { return tail; } }
        public ItemHeader EncodedHeader
        {
            get
            {
                return new ItemHeader(deviceDescr) { TypeId = (short)typeId, Data = header.ToBinary() };
            }
        }

        /// <summary>
        /// Serializes the shared tail object at read time, so tail values set during encoding must
        /// be in place before this is read.
        /// </summary>
        public ItemTail EncodedTail
        {
            get
            {
                return new ItemTail()
                {
                    Data = tail.ToBinary(),
                };
            }
        }

        /// <summary>
        /// Compresses data from index 0, passing outBuffer.Length as the output limit.
        /// </summary>
        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
        {
            return compressor.Compress(data, 0, length, outBuffer, outBuffer.Length);
        }
    }
}
