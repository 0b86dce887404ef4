/*
 * Encodes Bayer color items as JPEG. Each frame is rearranged from Bayer order into tile layout in
 * a Width*Height Gray8 scratch buffer, then compressed with the header's quality. The header it
 * emits carries the background Mean and Max images compressed the same way, while the header
 * object itself keeps the raw bitmaps.
 */
using System;
using System.Linq;
using cytaRia;
using ellaZa.Format;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.BayerJpeg
{
    public class BayerJpegItemEncoder : IImageLikeItemEncoder
    {
        private readonly BayerJpegItemHeader header;
        private readonly IDeviceDescriptor deviceDescr;
        private readonly IJpegCompressor jpegCompressor;
        private readonly CodecTypeId typeId;
        private readonly BitmapInfo bitmapInfo;
        private readonly byte[] buffer;
        private readonly ImageLikeItemTail tail = new ImageLikeItemTail();

        public BayerJpegItemEncoder(BayerJpegItemHeader header, IJpegCompressor jpegCompressor, IDeviceDescriptor deviceDescr = null)
        {
            this.header = header;
            this.jpegCompressor = jpegCompressor;
            this.deviceDescr = deviceDescr;
            this.typeId = CodecTypeId.BayerJpeg;
            this.bitmapInfo = new BitmapInfo { Width = header.Width, Height = header.Height, Format = BitmapFormat.Gray8 };
            // Shared by every EncodeItem call, background encoding included, so one encoder must
            // not be used from two threads at once.
            this.buffer = new byte[bitmapInfo.ImageSizeInBytes];
        }

        public bool IsIdentical { get { return false; } }
        public TrackKind TrackKind { get { return TrackKind.Color; } }
        public IBayerJpegItemHeaderReadonly Header { get { return header; } }
        public ImageLikeItemTail Tail { get { return tail; } }
        public ItemHeader EncodedHeader
        {
            get
            {
                var backup = header.Background;
                try
                {
                    // Swaps in JPEG-compressed backgrounds only for serialization; finally
                    // restores the raw ones even when compression or ToBinary throws.
                    header.Background = new BackgroundData(
                        EncodeBackground(this.header.Background.Mean),
                        EncodeBackground(this.header.Background.Max));
                    return new ItemHeader(deviceDescr) { TypeId = (short)typeId, Data = header.ToBinary() };
                }
                finally
                {
                    header.Background = backup;
                }
            }
        }

        private byte[] EncodeBackground(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            // Twice the input size gives the JPEG output headroom, and the result is trimmed to
            // the length the compressor reports; e.g. a 307200-byte background uses a 614400-byte
            // work array.
            var processedData = new byte[data.Length * 2];
            var length = EncodeItem(data, data.Length, processedData);
            return processedData.Take(length).ToArray();
        }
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
        /// Converts first because the compressor works on the tile layout in buffer; returns the
        /// compressed byte count written to outBuffer.
        /// </summary>
        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
        {
            //0. Convert bayer in 'data' to tile in 'buffer'
            ImageConverters.BayerToTile(data, header.Width, header.Height, buffer);

            //1. Encode jpeg from 'buffer' into 'outBuffer'
            return jpegCompressor.Compress(buffer, buffer.Length, bitmapInfo, header.CompressionQualityFrom1To100, outBuffer);
        }
    }
}
