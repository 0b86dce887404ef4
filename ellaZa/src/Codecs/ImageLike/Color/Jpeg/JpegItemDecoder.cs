/*
 * Parses a stored JPEG item header and optional tail, then turns the header's compressed
 * background images into raw pixel buffers. Those buffers come from the same decompressor that
 * decodes every later item. Each decode is checked against the header's width and height, and the
 * output pixel format is whatever the supplied decompressor produces. The background is always
 * reported as not subtracted.
 */
using System.Linq;
using ellaZa;
using ellaZa.Format;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.Jpeg
{
    public class JpegItemDecoder : IImageLikeItemDecoder
    {
        /// <summary>
        /// The order of assignments matters: `DecodeBackground` reads `header` and `BitmapFormat`,
        /// which goes through `decompressor`, so both must be set before the call at the end.
        /// </summary>
        public JpegItemDecoder(IItemHeaderReadonly rawItemHeader, IDataReadonly rawItemTail, IJpegDecompressor decompressor)
        {
            header = new JpegItemHeader();
            header.FromBinary(rawItemHeader.Data);
            this.decompressor = decompressor;
            tail = new ImageLikeItemTail();
            // An absent or empty tail leaves `tail` as a freshly constructed default instead of
            // being parsed.
            if (rawItemTail.Data != null && rawItemTail.Data.Length != 0)
            {
                tail.FromBinary(rawItemTail.Data);
            }
            TypeId = (CodecTypeId)rawItemHeader.TypeId;
            // After this call, `header.Background` holds decoded pixels, not the JPEG bytes that
            // were stored.
            DecodeBackground();
        }

        public IJpegItemHeaderReadonly Header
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

        /// <summary>
        /// Rebuilds the background from decoded copies of both its mean and max images; either may
        /// come back null if it was absent.
        /// </summary>
        void DecodeBackground()
        {
            this.header.Background = new BackgroundData(
                DecodeBackground(header.Background.Mean),
                DecodeBackground(header.Background.Max)
            );
        }

        /// <summary>
        /// The output buffer is sized from the header's dimensions and the decompressor's format;
        /// for example, 640x480 at 3 bytes per pixel gives 921600 bytes. A decode that fills a
        /// different number of bytes is treated as a corrupt file. Null or empty input yields null.
        /// </summary>
        byte[] DecodeBackground(byte[] data)
        {
            if (data != null && data.Length != 0)
            {
                var bitmapInfo = new BitmapInfo
                {
                    Width = header.Width,
                    Height = header.Height,
                    Format = this.BitmapFormat
                };
                var result = new byte[bitmapInfo.ImageSizeInBytes];
                int length = DecodeItem(data, 0, data.Length, result);
                if (length != result.Length)
                {
                    throw new FileFormatException();
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Decompresses into `outBuffer` and rejects any image whose reported width or height
        /// differs from the header. The return value is the number of bytes the decompressor wrote.
        /// </summary>
        public int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer)
        {
            BitmapInfo info;
            var actualLength = this.decompressor.Decompress(data, offset, length, outBuffer, out info);
            if (info.Width != this.header.Width || info.Height != this.header.Height)
            {
                throw new FileFormatException();
            }
            return actualLength;
        }

        public BitmapFormat BitmapFormat
        {
            get
            {
                return decompressor.OutputFormat;
            }
        }

        public bool IsBackgroundSubtracted
        {
            get { return false; }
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

        /// <summary>
        /// For example, 2 bytes per pixel at 320x240 gives 153600.
        /// </summary>
        public int ItemDataSizeInBytes
        {
            get
            {
                var bpp = this.BitmapFormat.BytesPerPixel();
                return bpp * this.ItemWidth * this.ItemHeight;
            }
        }

        readonly JpegItemHeader header;
        readonly ImageLikeItemTail tail;
        readonly IJpegDecompressor decompressor;
        public readonly CodecTypeId TypeId;
    }
}
