/*
 * Converts raw Bayer-mosaic item buffers into a single reusable Bgr32 image. The constructor reads
 * the buffer size and dimensions from the item header and picks the demosaicing routine for the
 * RGGB or GRBG pattern once. ProduceImageFromBuffer then locks the source and the image and runs
 * that routine. The result stays in LastImage until the next call overwrites it.
 */
using System;
using cytaRia;
using ellaZa;
using ellaZa.Codecs.ImageLike.Color.Bayer;
using ellaZa.Player;
using cytaRia.Imaging;

namespace ellaZa.Player
{
    public class BayerImageProducer : IImageProducer
    {
        private readonly int srcBufferSize;
        private readonly int width;
        private readonly int height;
        private readonly ProducedImage image;
        private readonly Action<byte[], byte[]> convertingRoutine;

        #region Implementation of ISourceBufferProvider

        public ILockableBits CreateSourceBuffer()
        {
            // Each call allocates a new buffer of the header's item data size.
            return new LockableBuffer(srcBufferSize);
        }

        #endregion

        /// <summary>
        /// Takes the pattern from the Bayer header itself, while the other constructor lets callers
        /// pass a pattern for any image-like header.
        /// </summary>
        public BayerImageProducer(IBayerItemHeaderReadonly header) :
            this(header, header.BayerPattern)
        {
        }

        public BayerImageProducer(Codecs.ImageLike.IImageLikeItemHeaderReadonly header, BayerPattern bayerPattern)
        {
            srcBufferSize = header.ItemDataSizeInBytes;
            width = header.Width;
            height = header.Height;

            image = new ProducedImage(width, height, BitmapFormat.Bgr32);

            switch (bayerPattern)
            {
                case BayerPattern.Rggb:
                    convertingRoutine = DebayerRggb;
                    break;
                case BayerPattern.Grbg:
                    convertingRoutine = DebayerGrbg;
                    break;
                default:
                    // Any other pattern fails at construction, so convertingRoutine is never null
                    // afterwards.
                    throw new NotSupportedException(
                        string.Format("Bayer pattern '{0}' is not supported.", bayerPattern));
            }
        }

        #region Implementation of IImageProducer

        public BitmapFormat BitmapFormat
        {
            get { return image.Info.Format; }
        }

        public IProducedImage LastImage
        {
            get { return image; }
        }

        public void ProduceImageFromBuffer(ILockableBits srcBuffer)
        {
            // The source is locked before the image and released after it, and the nested finally
            // blocks release both even if conversion throws.
            var bufferBits = srcBuffer.LockBits();
            try {
                var imageBits = image.LockBits();
                try {
                    convertingRoutine.Invoke(bufferBits, imageBits);
                }
                finally {
                    image.UnlockBits();
                }
            }
            finally {
                srcBuffer.UnlockBits();
            }
        }
        #endregion

        #region Helpers
        private void DebayerGrbg(byte[] bufferBits, byte[] imageBits)
        {
            // The pixel stride is taken from the Bgr32 output format.
            ImageConverters.BayerGrbgToBgr(bufferBits, width, height, imageBits, this.BitmapFormat.BytesPerPixel());
        }

        private void DebayerRggb(byte[] bufferBits, byte[] imageBits)
        {
            ImageConverters.BayerRggbToBgr(bufferBits, width, height, imageBits, this.BitmapFormat.BytesPerPixel());
        }
        #endregion
    }
}
