/*
 * Decodes uncompressed sound items by parsing the stored sound header and copying payload bytes
 * straight to the output. The raw type id is kept as a short.
 */
using System;
using ellaZa.Format;
using ellaZa;

namespace ellaZa.Codecs.Sound
{
    public class SoundItemDecoder : IItemDecoder
    {
        public SoundItemDecoder(IItemHeaderReadonly rawItemHeader, IDataReadonly rawItemTail)
        {
            header = new SoundItemHeader();
            header.FromBinary(rawItemHeader.Data);
            TypeId = rawItemHeader.TypeId;
        }

        public ISoundItemHeaderReadonly Header
        {
            get { return header; }
        }

        /// <summary>
        /// The copy starts at `offset` in the source and at 0 in the destination, and the returned
        /// length always equals the input length.
        /// </summary>
        public int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer)
        {
            Buffer.BlockCopy(data, offset, outBuffer, 0, length);
            return length;
        }

        readonly SoundItemHeader header;
        public readonly short TypeId;
    }
}
