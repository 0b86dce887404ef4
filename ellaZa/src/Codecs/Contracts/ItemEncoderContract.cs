// ReSharper disable once CheckNamespace

namespace ellaZa.Codecs.Contracts
{
    using System;
    using ellaZa.Format;

    /// <summary>
    /// Implements IItemEncoder with members that only throw NotSupportedException, so reading any
    /// property or calling EncodeItem fails at runtime.
    /// </summary>
    internal abstract class ItemEncoderContract : IItemEncoder
    {
        public TrackKind TrackKind { get { throw new NotSupportedException(); } }
        public ItemHeader EncodedHeader { get { throw new NotSupportedException(); } }
        public ItemTail EncodedTail { get { throw new NotSupportedException(); } }

        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// IsIdentical throws too, so a caller cannot learn from this type whether encoded output
        /// equals the input.
        /// </summary>
        public bool IsIdentical
        {
            get { throw new NotSupportedException(); }
        }
    }
}
