/*
 * Reads a gyro track's item header and decodes items by copying them unchanged, rejecting any item
 * longer than the header's MaxItemDataSizeInBytes with FileFormatException; the item tail is not
 * used.
 */
using System;
using ellaZa.Format;

namespace ellaZa.Codecs.Gyro
{
    public class GyroItemDecoder : IItemDecoder
    {
        private readonly GyroItemHeader header;
        public readonly Int16 TypeId;

        public GyroItemDecoder(IItemHeaderReadonly rawItemHeader, IDataReadonly rawItemTail)
        {
            header = new GyroItemHeader();
            header.FromBinary(rawItemHeader.Data);
            // Kept for GyroBinaryReader, which adjusts rotation signs by this id.
            TypeId = rawItemHeader.TypeId;
        }

        public IGyroItemHeaderReadonly Header { get { return header; } }

        public int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer)
        {
            if (length > header.MaxItemDataSizeInBytes)
                throw new FileFormatException();
            Buffer.BlockCopy(data, offset, outBuffer, 0, length);
            return length;
        }
    }
}
