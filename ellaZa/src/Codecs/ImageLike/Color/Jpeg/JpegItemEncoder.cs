/*
 * Builds item headers and payloads for JPEG colour items, either by compressing raw bitmaps or by
 * passing data that is already JPEG through unchanged. The choice is fixed by which constructor is
 * used and is captured in a delegate that every `EncodeItem` call runs. Header serialisation runs
 * the same delegate on the background's mean and max images, writing the encoded versions into the
 * output. The encoder's own header keeps its raw background afterwards.
 */
using System;
using System.Linq;
using ellaZa.Format;
using ellaZa;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.Jpeg
{
    public class JpegItemEncoder : IImageLikeItemEncoder
    {
        /// <summary>
        /// Compressing mode: the dimensions come from the header and the pixel layout from
        /// `format`. When the header has no quality set, quality 100 is used.
        /// </summary>
        public JpegItemEncoder(JpegItemHeader header, BitmapFormat format, IJpegCompressor compressor,
            IDeviceDescriptor deviceDescr = null)
        {
            this.header = header;
            this.deviceDescr = deviceDescr;
            typeId = CodecTypeId.Jpeg;
            var bitmapInfo = new BitmapInfo
            {
                Width = this.header.Width,
                Height = this.header.Height,
                Format = format
            };
            this.IsIdentical = false;
            encodeAction = (data, length, outBuffer) => {
                return compressor.Compress(data, length, bitmapInfo,
                    this.header.CompressionQualityFrom1To100 ?? 100, outBuffer);
            };
        }

        /// <summary>
        /// Pass-through mode: input bytes are copied to the output as they are, so callers must
        /// supply JPEG data already.
        /// </summary>
        public JpegItemEncoder(JpegItemHeader header, IDeviceDescriptor deviceDescr = null)
        {
            this.header = header;
            this.deviceDescr = deviceDescr;
            typeId = CodecTypeId.Jpeg;
            this.IsIdentical = true;
            encodeAction = (data, length, outBuffer) => {
                Buffer.BlockCopy(data, 0, outBuffer, 0, length);
                return length;
            };
        }

        public bool IsIdentical { get; private set; }

        public TrackKind TrackKind
        {
            get
            {
                return TrackKind.Color; 
            }
        }

        public IJpegItemHeaderReadonly Header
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
        /// A new header is built on each read, which re-encodes the background every time.
        /// </summary>
        public ItemHeader EncodedHeader
        {
            get
            {
                return CreateItemHeader(deviceDescr);
            }
        }

        /// <summary>
        /// The tail is serialised fresh on each read, so changes made through `Tail` show up in
        /// later reads.
        /// </summary>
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

        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
        {
            return this.encodeAction(data, length, outBuffer);
        }

        /// <summary>
        /// Swaps the header's background for its encoded form only long enough to serialise it. The
        /// `finally` puts the original back even if encoding or serialisation throws, so later
        /// encodes never compress an already encoded background.
        /// </summary>
        ItemHeader CreateItemHeader(IDeviceDescriptor deviceDescr)
        {
            var backup = header.Background;
            ItemHeader result;
            try
            {
                header.Background = new BackgroundData(
                    EncodeBackground(header.Background.Mean),
                    EncodeBackground(header.Background.Max)
                );
                result = new ItemHeader(deviceDescr)
                {
                    TypeId = (short)typeId,
                    Data = header.ToBinary()
                };
            }
            finally
            {
                header.Background = backup;
            }
            return result;
        }

        /// <summary>
        /// The output buffer is twice the input size, and the result is trimmed to the bytes
        /// actually written. For example, a 1000-byte image gets a 2000-byte buffer; if 300 bytes
        /// are written, a 300-byte array is returned. Null or empty input yields null.
        /// </summary>
        byte[] EncodeBackground(byte[] data)
        {
            if (data != null && data.Length != 0)
            {
                var outBuffer = new byte[data.Length * 2];
                var encodedLength = EncodeItem(data, data.Length, outBuffer);
                return outBuffer.Take(encodedLength).ToArray();
            }
            return null;
        }

        readonly JpegItemHeader header;
        readonly ImageLikeItemTail tail = new ImageLikeItemTail();
        readonly IDeviceDescriptor deviceDescr;
        readonly EncodeAction encodeAction;
        readonly CodecTypeId typeId;
        delegate int EncodeAction(byte[] data, int length, byte[] outBuffer);
    }
}
