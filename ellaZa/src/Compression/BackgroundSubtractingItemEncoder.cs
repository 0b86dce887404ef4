/*
 * Wraps another image-like encoder: each frame has the background removed into an internal buffer
 * first, then is passed to the wrapped encoder. Header, tail and track kind come straight from the
 * wrapped encoder, while `IsIdentical` is always false because the output never equals the input.
 */
using ellaZa.Background;
using ellaZa.Format;
using ellaZa;

namespace ellaZa.Compression
{
    public class BackgroundSubtractingItemEncoder : Codecs.ImageLike.IImageLikeItemEncoder
    {
        public bool IsIdentical
        {
            get { return false; }
        }

        public TrackKind TrackKind
        {
            get { return this.encoder.TrackKind; }
        }

        public Codecs.ImageLike.ImageLikeItemTail Tail
        {
            get { return this.encoder.Tail; }
        }

        public ItemHeader EncodedHeader
        {
            get { return this.encoder.EncodedHeader; }
        }

        public ItemTail EncodedTail
        {
            get { return this.encoder.EncodedTail; }
        }

        /// <summary>
        /// One buffer is reused for every call, so calls on one instance must not overlap. The
        /// buffer's size is fixed by the background when the encoder is constructed.
        /// </summary>
        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
        {
            this.subtractor.Subtract(data, length, this.buffer);
            return this.encoder.EncodeItem(this.buffer, length, outBuffer);
        }

        public BackgroundSubtractingItemEncoder(Codecs.ImageLike.IImageLikeItemEncoder encoder,
            IBackgroundSubtractor subtractor)
        {
            this.encoder = encoder;
            this.subtractor = subtractor;
            // The buffer is sized to the background's mean image, which assumes every frame has
            // the same size as that image.
            this.buffer = new byte[subtractor.Background.Mean.Length];
        }

        readonly Codecs.ImageLike.IImageLikeItemEncoder encoder;
        readonly IBackgroundSubtractor subtractor;
        readonly byte[] buffer;
    }
}
