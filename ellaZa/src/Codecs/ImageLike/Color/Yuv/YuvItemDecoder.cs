/*
 * Builds a YUV item reader from a raw header and tail. The constructor parses the header, loads
 * the tail only when it has data, and fixes a decompressor from the type id. The same id decides
 * IsBackgroundSubtracted, so the choice of compressor and that flag stay in step. DecodeItem
 * passes each stored frame to the chosen decompressor. Dimensions and data size come from the
 * parsed header.
 */
using ellaZa.Format;
using ellaZa.Tools;
using ellaZa;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.Yuv
{
    /// <summary>
    /// Reads YUV items and picks the decompressor from the stored type id.
    /// </summary>
    public class YuvItemDecoder : IImageLikeItemDecoder
    {
        public YuvItemDecoder(IItemHeaderReadonly rawItemHeader, IDataReadonly rawItemTail)
        {
            header = new YuvItemHeader();
            header.FromBinary(rawItemHeader.Data);
            tail = new ImageLikeItemTail();
            // A null or empty tail leaves a default tail instead of failing.
            if (rawItemTail.Data != null && rawItemTail.Data.Length != 0)
            {
                tail.FromBinary(rawItemTail.Data);
            }
            // The id is cast without a range check, so an unknown value falls to the default case
            // below.
            TypeId = (CodecTypeId)rawItemHeader.TypeId;
            switch (TypeId)
            {
                // LZF ids are still decoded even though the encoder writes only LZ4.
                case CodecTypeId.YuvSubtractedBackgroundLzf:
                    compressor = new LZF();
                    break;
                case CodecTypeId.YuvSubtractedBackgroundLz4:
                    compressor = new LZ4();
                    break;
                // Any other id is read as uncompressed data.
                default:
                    compressor = new DummyCompressor();
                    break;
            }
        }

        public IYuvItemHeaderReadonly Header
        {
            get { return header; }
        }

        IImageLikeItemHeaderReadonly IImageLikeItemDecoder.Header
        {
            get { return Header; }
        }

        public IImageLikeItemTailReadonly Tail
        {
            get { return tail; }
        }

        public int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer)
        {
            // The whole outBuffer length is passed as the output limit, so the buffer must hold a
            // full decoded frame. The decompressor's result is returned unchanged.
            return this.compressor.Decompress(data, offset, length, outBuffer, outBuffer.Length);
        }

        public BitmapFormat BitmapFormat
        {
            // YUV isn't described by a bitmap format, so callers get Unknown.
            get { return BitmapFormat.Unknown; }
        }

        public bool IsBackgroundSubtracted
        {
            // Only the two compressed ids count as background-subtracted. Uncompressed items
            // report false.
            get { return TypeId == CodecTypeId.YuvSubtractedBackgroundLzf
                || TypeId == CodecTypeId.YuvSubtractedBackgroundLz4; }
        }

        public BackgroundData Background
        {
            get { return header.Background; }
        }

        public int ItemWidth
        {
            get { return header.Width; }
        }

        public int ItemHeight
        {
            get { return header.Height; }
        }

        public int ItemDataSizeInBytes
        {
            // This delegates to the header, which throws NotSupportedException for any sampling
            // other than 4:2:2 or I420.
            get { return header.ItemDataSizeInBytes; }
        }

        readonly YuvItemHeader header;
        readonly ImageLikeItemTail tail;
        readonly IDataCompressor compressor;
        public readonly CodecTypeId TypeId;
    }
}
