/*
 * Decodes Bayer color items that were stored as JPEG. Each item is decompressed into a scratch
 * buffer in tile layout and then rearranged into Bayer order in the caller's buffer. At
 * construction it parses the header and optional tail. It then runs the stored background Mean and
 * Max images through the same decoding, so Background holds bitmaps rather than JPEG bytes.
 */
using System;
using System.IO;
using cytaRia;
using ellaZa.Format;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.BayerJpeg
{
    public class BayerJpegItemDecoder : IImageLikeItemDecoder
    {
        private readonly BayerJpegItemHeader header;
        private readonly ImageLikeItemTail tail;
        private readonly IJpegDecompressor jpegDecompressor;
        private readonly byte[] buffer;
        public readonly Int16 TypeId;

        public BayerJpegItemDecoder(IItemHeaderReadonly rawItemHeader, IDataReadonly rawItemTail, IJpegDecompressor jpegDecompressor)
        {
            this.jpegDecompressor = jpegDecompressor;

            header = new BayerJpegItemHeader();
            header.FromBinary(rawItemHeader.Data);
            // Scratch for the decompressed tile, Width*Height bytes per the header, e.g. 307200
            // for 640x480.
            buffer = new byte[header.ItemDataSizeInBytes];

            tail = new ImageLikeItemTail();
            // An absent or empty tail leaves the default tail in place.
            if (rawItemTail.Data != null && rawItemTail.Data.Length > 0)
                tail.FromBinary(rawItemTail.Data);

            this.TypeId = rawItemHeader.TypeId;
            // Runs last because decoding needs the parsed header and the decompressor assigned
            // above.
            DecodeBackground();
        }

        public IBayerJpegItemHeaderReadonly Header { get { return header; } }
        IImageLikeItemHeaderReadonly IImageLikeItemDecoder.Header { get { return Header; } }
        public IImageLikeItemTailReadonly Tail { get { return tail; } }

        private void DecodeBackground()
        {
            header.Background = new BackgroundData(
                DecodeBackground(this.header.Background.Mean),
                DecodeBackground(this.header.Background.Max));
        }

        private byte[] DecodeBackground(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            var bitmapInfo = new BitmapInfo { Width = header.Width, Height = header.Height, Format = BitmapFormat };

            var backgroundBitmap = new byte[bitmapInfo.ImageSizeInBytes];

            var res = DecodeItem(data, 0, data.Length, backgroundBitmap);
            // The decoded length must equal the bitmap size for the decompressor's output format,
            // otherwise the background is treated as corrupt.
            if (res != backgroundBitmap.Length)
                throw new FileFormatException();

            return backgroundBitmap;
        }

        public int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer)
        {
            //0. Decode jpeg into buffer
            BitmapInfo bitmapInfo;
            this.jpegDecompressor.Decompress(data, offset, length, buffer, out bitmapInfo);

            //1. Convert tile in 'buffer' to Bayer in 'outBuffer'
            ImageConverters.BayerFromTile(buffer, header.Width, header.Height, outBuffer);

            // Reports the scratch buffer size, Width*Height, whatever the JPEG stream held.
            return buffer.Length;
        }

        public BitmapFormat BitmapFormat { get { return this.jpegDecompressor.OutputFormat; } }
        /// <summary>
        /// Items of this codec are never reported as background-subtracted.
        /// </summary>
        public bool IsBackgroundSubtracted { get { return false; } }
        public BackgroundData Background { get { return this.header.Background; } }
        public int ItemWidth { get { return Header.Width; } }
        public int ItemHeight { get { return Header.Height; } }
        public int ItemDataSizeInBytes { get { return Header.ItemDataSizeInBytes; } }
    }
}
