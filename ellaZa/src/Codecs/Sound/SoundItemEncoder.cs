/*
 * Encodes sound items without compression. It tags the header with the uncompressed sound type id,
 * copies payloads byte for byte, and writes an empty tail.
 */
using System;
using ellaZa.Format;
using ellaZa;

namespace ellaZa.Codecs.Sound
{
    public class SoundItemEncoder : IItemEncoder
    {
        public SoundItemEncoder(SoundItemHeader header,
            IDeviceDescriptor deviceDescr = null)
        {
            this.header = header;
            this.deviceDescr = deviceDescr;
            typeId = CodecTypeId.SoundUncompressed;
        }

        public ISoundItemHeaderReadonly Header
        {
            get
            {
                return header;
            }
        }

        public TrackKind TrackKind
        {
            get
            {
                return TrackKind.Sound;
            }
        }

        /// <summary>
        /// A new header is built on each read from the current `SoundItemHeader` values.
        /// </summary>
        public ItemHeader EncodedHeader
        {
            get
            {
                return new ItemHeader(deviceDescr)
                {
                    TypeId = (short)typeId,
                    Data = header.ToBinary()
                };
            }
        }

        public ItemTail EncodedTail
        {
            get
            {
                return new ItemTail();
            }
        }

        public bool IsIdentical
        {
            get { return true; }
        }

        /// <summary>
        /// `outBuffer` must hold at least `length` bytes, or `Buffer.BlockCopy` throws.
        /// </summary>
        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
        {
            Buffer.BlockCopy(data, 0, outBuffer, 0, length);
            return length;
        }

        readonly SoundItemHeader header;
        readonly IDeviceDescriptor deviceDescr;
        readonly CodecTypeId typeId;
    }
}
