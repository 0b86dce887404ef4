/*
 * Passes gyro items through unchanged under the GyroQuaternion type id, and supplies the
 * serialized item header and an empty tail for the track.
 */
using ellaZa.Format;

namespace ellaZa.Codecs.Gyro
{
    public class GyroItemEncoder : IItemEncoder
    {
        private readonly GyroItemHeader header;
        private readonly IDeviceDescriptor deviceDescr;
        private readonly CodecTypeId typeId;

        public GyroItemEncoder(GyroItemHeader header, IDeviceDescriptor deviceDescr = null)
        {
            this.header = header;
            this.deviceDescr = deviceDescr;
            this.typeId = CodecTypeId.GyroQuaternion;
        }

        public IGyroItemHeaderReadonly Header { get { return header; } }
        public TrackKind TrackKind
        {
            get 
            {
                return TrackKind.Gyro;
            }
        }

        /// <summary>
        /// Serializes the header on every read, so changes made to the header object after
        /// construction show up in the next encoded header; deviceDescr may be null.
        /// </summary>
        public ItemHeader EncodedHeader
        {
            get
            {
                return new ItemHeader(deviceDescr) { TypeId = (short)typeId, Data = header.ToBinary() };
            }
        }

        public ItemTail EncodedTail
        {
            get { return new ItemTail(); }
        }

        //we are not compressing it, only copying.
        public bool IsIdentical
        {
            get
            {
                return true;
            }
        }

        // copies the data into the out buffer, and return how many bytes were copied
        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
        {
            // outBuffer must hold at least length bytes; the copy always starts at index 0 of both
            // arrays.
            System.Buffer.BlockCopy(data, 0, outBuffer, 0, length);
            return length;
        }
    }
}
