/*
 * Encodes YUV colour items in one of two modes chosen at construction. Background-subtracted
 * frames are compressed with LZ4 and tagged with the subtracted-background type id. Other frames
 * go through `DummyCompressor` and are tagged as uncompressed. The header is serialised as given,
 * and the tail starts empty.
 */
using ellaZa.Format;
using ellaZa.Tools;
using ellaZa;

namespace ellaZa.Codecs.ImageLike.Color.Yuv
{
    public class YuvItemEncoder : IImageLikeItemEncoder
    {
        public YuvItemEncoder(bool isBackgroundSubtracted, YuvItemHeader header,
            IDeviceDescriptor deviceDescr = null)
        {
            this.header = header;
            this.deviceDescr = deviceDescr;
            // The type id and the compressor are chosen from the same flag, so they always agree
            // with each other and with `IsIdentical`.
            this.typeId = isBackgroundSubtracted
                ? CodecTypeId.YuvSubtractedBackgroundLz4 : CodecTypeId.YuvUncompressed;
            this.compressor = isBackgroundSubtracted
                ? (IDataCompressor)new LZ4()
                : new DummyCompressor();
        }

        public bool IsIdentical
        {
            get { return typeId == CodecTypeId.YuvUncompressed; }
        }

        public TrackKind TrackKind
        {
            get
            {
                return TrackKind.Color;
            }
        }

        public IYuvItemHeaderReadonly Header
        {
            get
            {
                return header;
            }
        }

        public ImageLikeItemTail Tail
        {
            get
            {
                return tail;
            }
        }

        /// <summary>
        /// A new `ItemHeader` is built on every read from the current header state.
        /// </summary>
        public ItemHeader EncodedHeader
        {
            get
            {
                return new ItemHeader(deviceDescr)
                {
                    TypeId = (short)typeId,
                    Data = header.ToBinary()
                };
            }
        }

        public ItemTail EncodedTail
        {
            get
            {
                return new ItemTail
                {
                    Data = tail.ToBinary()
                };
            }
        }

        /// <summary>
        /// The whole `outBuffer` length is passed as the capacity, and the compressor's return
        /// value is passed back as the encoded length.
        /// </summary>
        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
        {
            return compressor.Compress(data, 0, length, outBuffer, outBuffer.Length);
        }

        readonly YuvItemHeader header;
        readonly ImageLikeItemTail tail = new ImageLikeItemTail();
        readonly IDeviceDescriptor deviceDescr;
        readonly IDataCompressor compressor;
        readonly CodecTypeId typeId;
    }
}
