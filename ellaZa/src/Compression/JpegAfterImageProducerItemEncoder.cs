/*
 * Wraps a JpegItemEncoder so that raw item bytes first pass through an image producer, and only
 * the produced bitmap is JPEG-compressed. The constructor copies size, fields of view and
 * background from the source header into a JpegItemHeader with the given quality. It hands that
 * header, with the producer's bitmap format, to the inner encoder. EncodeItem and EncodedHeader
 * both run data through the producer and read its LastImage, which the next production overwrites.
 */
using ellaZa.Codecs;
using ellaZa.Codecs.ImageLike;
using ellaZa.Codecs.ImageLike.Color;
using ellaZa.Codecs.ImageLike.Color.Jpeg;
using ellaZa.Format;
using ellaZa.Player;
using cytaRia.Imaging;

namespace ellaZa.Compression
{
    public class JpegAfterImageProducerItemEncoder : IImageLikeItemEncoder
    {
        private readonly JpegItemHeader header;
        private readonly IImageProducer imageProducer;
        private readonly JpegItemEncoder jpegItemEncoder;

        /// <summary>
        /// Exposes a caller's array to the producer through ILockableBits without allocating.
        /// LockBits enters a monitor that UnlockBits must exit on the same thread, so the two calls
        /// have to be paired.
        /// </summary>
        private class LockableWrapper : ILockableBits
        {
            private readonly byte[] data;
            private readonly object syncRoot = new object();

            public LockableWrapper(byte[] data)
            {
                this.data = data;
            }

            #region Implementation of ILockableBits

            public byte[] LockBits()
            {
                System.Threading.Monitor.Enter(syncRoot);
                return data;
            }

            public void UnlockBits()
            {
                System.Threading.Monitor.Exit(syncRoot);
            }

            public void AccessBits(System.Action<byte[]> bitsAccessor)
            {
                lock (syncRoot)
                {
                    bitsAccessor.Invoke(data);
                }
            }

            #endregion
        }

        public JpegAfterImageProducerItemEncoder(
            IImageLikeItemHeaderReadonly header, int compressionQuality,
            IImageProducer imageProducer,
            IJpegCompressor compressor, IDeviceDescriptor deviceDescr = null)
        {
            // The quality argument goes straight into CompressionQualityFrom1To100, and the
            // remaining fields are copied from the source header.
            this.header = new JpegItemHeader
                {
                    CompressionQualityFrom1To100 = compressionQuality,
                    Width = header.Width,
                    Height = header.Height,
                    HorizontalFovInDegrees = header.HorizontalFovInDegrees,
                    VerticalFovInDegrees = header.VerticalFovInDegrees,
                    Background = header.Background
                };

            this.imageProducer = imageProducer;
            jpegItemEncoder = new JpegItemEncoder(this.header, this.imageProducer.BitmapFormat, compressor, deviceDescr);
        }

        #region Implementation of IImageLikeItemEncoder
        public ImageLikeItemTail Tail
        {
            get { return jpegItemEncoder.Tail; }
        }

        #endregion

        #region Implementation of IItemEncoder

        public TrackKind TrackKind
        {
            get { return jpegItemEncoder.TrackKind; }
        }

        public ItemHeader EncodedHeader
        {
            get {
                // Swaps in producer-converted mean and max backgrounds on the header given to the
                // inner encoder and reads its encoded header. It then restores the raw background
                // in finally, even if encoding throws.
                var oldBg = header.Background;
                try
                {
                    header.Background = new BackgroundData(
                        EncodeBackground(header.Background.Mean),
                        EncodeBackground(header.Background.Max)
                        );
                    return jpegItemEncoder.EncodedHeader;
                }
                finally
                {
                    header.Background = oldBg;
                }
            }
        }

        public ItemTail EncodedTail
        {
            get { return jpegItemEncoder.EncodedTail; }
        }

        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
        {
            // Locking the producer keeps concurrent calls from overwriting its single LastImage
            // between production and compression.
            lock (imageProducer)
            {
                imageProducer.ProduceImageFromBuffer(new LockableWrapper(data));

                var res = 0;
                // The JPEG encoder gets the produced image and its full length, and res carries
                // the encoder's returned count out of the callback.
                imageProducer.LastImage.AccessBits(
                    (d) => { res = jpegItemEncoder.EncodeItem(d, d.Length, outBuffer); });

                return res;
            }
        }

        public bool IsIdentical
        {
            get { return false; }
        }
        #endregion

        #region Helpers
        private byte[] EncodeBackground(byte[] data)
        {
            // Null or empty background data yields null without touching the producer.
            if (data != null && data.Length > 0)
            {
                imageProducer.ProduceImageFromBuffer(new LockableWrapper(data));

                byte[] res = null;
                imageProducer.LastImage.AccessBits(
                    (d) => {
                        // Copies the produced bits because LastImage is reused and would be
                        // overwritten by the next production, for example the Max conversion that
                        // follows Mean.
                        res = new byte[d.Length];
                        System.Buffer.BlockCopy(d, 0, res, 0, d.Length);
                    });

                return res;
            }

            return null;
        }
        #endregion
    }
}
