// ReSharper disable once CheckNamespace
namespace ellaZa.Codecs.Contracts
{
    using System;

    /// <summary>
    /// Implements IItemDecoder with a DecodeItem that only throws NotSupportedException, so no data
    /// is ever decoded through it.
    /// </summary>
    internal abstract class ItemDecoderContract : IItemDecoder
    {
        public int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer)
        {
            throw new NotSupportedException();
        }
    }
}
