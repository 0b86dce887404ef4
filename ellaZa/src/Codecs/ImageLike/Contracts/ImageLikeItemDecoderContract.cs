/*
 * An abstract class linked to IImageLikeItemDecoder by ContractClassFor, giving Code Contracts a
 * place to state conditions on the decoder's properties and DecodeItem; every member throws
 * NotImplementedException.
 */
using System;
using System.Diagnostics.Contracts;
using ellaZa.Codecs.ImageLike.Color;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Contracts
{
    /// <summary>
    /// Carries the contracts for IImageLikeItemDecoder; the bodies are never run.
    /// </summary>
    [ContractClassFor(typeof(IImageLikeItemDecoder))]
    abstract class ImageLikeItemDecoderContract : IImageLikeItemDecoder
    {
        /// <summary>
        /// The depth decoder returns Unknown here, so callers cannot count on a concrete format.
        /// </summary>
        public BitmapFormat BitmapFormat
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsBackgroundSubtracted
        {
            get { throw new NotImplementedException(); }
        }

        public BackgroundData Background
        {
            get { throw new NotImplementedException(); }
        }

        public int ItemWidth
        {
            get { throw new NotImplementedException(); }
        }

        public int ItemHeight
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The bitmap decoder gives width*height*bytes per pixel here; the depth decoder uses two
        /// bytes per value.
        /// </summary>
        public int ItemDataSizeInBytes
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The bitmap and depth decoders return the header and tail they parsed in their
        /// constructors, exposed as read-only views.
        /// </summary>
        public IImageLikeItemHeaderReadonly Header
        {
            get { throw new NotImplementedException(); }
        }

        public IImageLikeItemTailReadonly Tail
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Placeholder only; real decoders decide how outBuffer is filled.
        /// </summary>
        public int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer)
        {
            throw new NotImplementedException();
        }
    }
}
