/*
 * Turns raw pixel buffers into an image in a target format, Bgr32 unless another is given. The
 * constructor sizes source buffers from the item header and picks one of two strategies. When
 * source and target formats match, the image simply exposes the last supplied source buffer.
 * Otherwise pixels are converted into a separate image. Callers fill a buffer from
 * CreateSourceBuffer, pass it to ProduceImageFromBuffer, then read LastImage, which is the same
 * object across calls.
 */
using System;
using cytaRia;
using ellaZa.Codecs.ImageLike;
using cytaRia.Imaging;

namespace ellaZa.Player
{
    public class BitmapImageProducer : IImageProducer
    {
        /// <summary>
        /// Byte size of one source frame: width times height times the source format's bytes per
        /// pixel. Every buffer from CreateSourceBuffer has this size.
        /// </summary>
        private readonly int srcBufferSize;

        private readonly IImplementation implementation;

        public ILockableBits CreateSourceBuffer()
        {
            return new LockableBuffer(srcBufferSize);
        }

        /// <summary>
        /// For a 640x480 header and a source format whose BytesPerPixel() is 3, each source buffer
        /// holds 640*480*3 = 921,600 bytes. Unsupported format pairs fail here, in
        /// ConverterImplementation, not when a frame is produced.
        /// </summary>
        public BitmapImageProducer(IImageLikeItemHeaderReadonly header, BitmapFormat srcFormat, BitmapFormat dstFormat = BitmapFormat.Bgr32)
        {
            srcBufferSize = header.Width * header.Height * srcFormat.BytesPerPixel();

            implementation = srcFormat == dstFormat ? (IImplementation) new OneToOneImplementation(header.Width, header.Height, srcFormat) : new ConverterImplementation(header.Width, header.Height, srcFormat, dstFormat);
        }

        public BitmapFormat BitmapFormat
        {
            get { return implementation.Image.Info.Format; }
        }

        public IProducedImage LastImage { get { return implementation.Image; } }

        public void ProduceImageFromBuffer(ILockableBits srcBuffer)
        {
            implementation.ProduceImageFromBuffer(srcBuffer);
        }

        private sealed class OneToOneImplementation : IImplementation
        {
            private readonly ProducedFromSrcBufferImage imageFromLastSrcBuffer;

            public OneToOneImplementation(int width, int height, BitmapFormat format)
            {
                imageFromLastSrcBuffer = new ProducedFromSrcBufferImage(width, height, format);
            }

            #region IImplementation Members

            public IProducedImage Image { get { return imageFromLastSrcBuffer; } }

            /// <summary>
            /// No pixels are copied. The image now reads straight from the caller's buffer, so
            /// later writes to that buffer show up in the image.
            /// </summary>
            public void ProduceImageFromBuffer(ILockableBits srcBuffer)
            {
                imageFromLastSrcBuffer.SetSrcBuffer(srcBuffer);
            }

            #endregion

            private sealed class ProducedFromSrcBufferImage : IProducedImage
            {
                private ILockableBits srcBuffer;

                /// <summary>
                /// Guards the srcBuffer reference, so SetSrcBuffer cannot swap the buffer while a
                /// reader holds the bits.
                /// </summary>
                private readonly object syncRoot = new object();

                public ProducedFromSrcBufferImage(int width, int height, BitmapFormat format)
                {
                    Info = new BitmapInfo {Width = width, Height = height, Format = format};
                }

                public void SetSrcBuffer(ILockableBits srcBuffer)
                {
                    lock (syncRoot) this.srcBuffer = srcBuffer;
                }

                #region IProducedImage Members

                public BitmapInfo Info { get; private set; }

                /// <summary>
                /// Takes syncRoot and keeps it after returning, so the caller must call UnlockBits
                /// on the same thread. If the inner LockBits throws, including when no buffer has
                /// been set and srcBuffer is null, the monitor is released before rethrowing.
                /// </summary>
                public byte[] LockBits()
                {
                    System.Threading.Monitor.Enter(syncRoot);
                    try
                    {
                        return srcBuffer.LockBits();
                    }
                    catch
                    {
                        System.Threading.Monitor.Exit(syncRoot);
                        throw;
                    }
                }

                /// <summary>
                /// Releases in reverse order of LockBits: first the buffer's own lock, then
                /// syncRoot.
                /// </summary>
                public void UnlockBits()
                {
                    srcBuffer.UnlockBits();
                    System.Threading.Monitor.Exit(syncRoot);
                }

                public void AccessBits(Action<byte[]> bitsAccessor)
                {
                    lock (syncRoot) srcBuffer.AccessBits(bitsAccessor);
                }

                #endregion
            }
        }

        /// <summary>
        /// Copies each frame into an image it owns, using a converter chosen once in the
        /// constructor.
        /// </summary>
        private sealed class ConverterImplementation : IImplementation
        {
            private readonly ProducedImage image;

            private readonly Action<byte[], byte[]> converter;

            public ConverterImplementation(int width, int height, BitmapFormat srcFormat, BitmapFormat dstFormat)
            {
                image = new ProducedImage(width, height, dstFormat);

                // Only a Bgr32 target is handled, from an Rgb24 or Bgr24 source. Any other pair
                // throws NotSupportedException.
                switch (dstFormat)
                {
                    case BitmapFormat.Bgr32:
                        switch (srcFormat)
                        {
                            case BitmapFormat.Rgb24: converter = ConvertRgb24ToBgr32; break;
                            case BitmapFormat.Bgr24: converter = ConvertBgr24ToBgr32; break;
                            default:
                                throw new NotSupportedException(string.Format("Source bitmap format '{0}' is not supported.", srcFormat));
                        }
                        break;
                    default:
                        throw new NotSupportedException(string.Format("Destination bitmap format '{0}' is not supported when source format is not equal to destination.", dstFormat));
                }
            }

            #region IImplementation Members

            public IProducedImage Image
            {
                get { return image; }
            }

            /// <summary>
            /// Locks the source, then the image, and unlocks in reverse order. The nested finally
            /// blocks release both even if the converter throws.
            /// </summary>
            public void ProduceImageFromBuffer(ILockableBits srcBuffer)
            {
                var bufferBits = srcBuffer.LockBits();
                try
                {
                    var imageBits = image.LockBits();
                    try
                    {
                        converter(bufferBits, imageBits);
                    }
                    finally
                    {
                        image.UnlockBits();
                    }
                }
                finally
                {
                    srcBuffer.UnlockBits();
                }
            }

            #endregion

            /// <summary>
            /// Converts width times height pixels, giving ImageConverters the bytes per pixel of
            /// the source format and of the image format. ConvertRgb24ToBgr32 differs only in
            /// calling RgbToBgr.
            /// </summary>
            private void ConvertBgr24ToBgr32(byte[] bufferBits, byte[] imageBits)
            {
                ImageConverters.BgrToBgr(bufferBits, BitmapFormat.Bgr24.BytesPerPixel(), image.Info.Width * image.Info.Height, imageBits, image.Info.Format.BytesPerPixel());
            }

            private void ConvertRgb24ToBgr32(byte[] bufferBits, byte[] imageBits)
            {
                ImageConverters.RgbToBgr(bufferBits, BitmapFormat.Rgb24.BytesPerPixel(), image.Info.Width * image.Info.Height, imageBits, image.Info.Format.BytesPerPixel());
            }
        }

        /// <summary>
        /// Common surface of both strategies, so the outer class can forward calls without knowing
        /// which one was picked.
        /// </summary>
        private interface IImplementation
        {
            IProducedImage Image { get; }

            void ProduceImageFromBuffer(ILockableBits srcBuffer);
        }
    }
}
