using System;
using System.Collections.Generic;
using System.Linq;
using ellaZa.Codecs.Gyro;
using ellaZa.Format;
using zalleLixMath;

namespace ellaZa.Codecs.Gyro
{
    /// <summary>
    /// Reads one gyro item laid out as four doubles (W, X, Y, Z), an optional Int64 tick timestamp,
    /// then raw packets of timestamp, Int32 size and bytes.
    /// </summary>
    public sealed class GyroBinaryReader
    {
        private readonly byte[] buffer;
        private int dataLength;
        private Quaternion rotation;
        private TimeSpan rotationTimeStamp;

        public GyroBinaryReader(GyroItemDecoder decoder)
        {
            this.Decoder = decoder;
            // The scratch buffer is sized once from the header, so every decoded item must fit
            // within MaxItemDataSizeInBytes.
            this.buffer = new byte[decoder.Header.MaxItemDataSizeInBytes];
        }

        public GyroItemDecoder Decoder { get; private set; }

        public void Decode(byte[] data, int offset, int length)
        {
            dataLength = Decoder.DecodeItem(data, offset, length, buffer);

            // Anything shorter than a quaternion (32 bytes) cannot hold a rotation and is
            // rejected.
            if (dataLength < (4 * sizeof(double)))
                throw new FileFormatException();

            int pos = 0;
            rotation.W = ReadDouble(ref pos);
            rotation.X = ReadDouble(ref pos);
            rotation.Y = ReadDouble(ref pos);
            rotation.Z = ReadDouble(ref pos);
            if (Decoder.TypeId == 501)
            {
                //This is old hardware, and it turns out its rotation sensor returns values that are a bit different from the identity transformation
                //and thus a bit different from what we now use for new hardware. Positive rotation for these sensors about the y axis is around the
                //video-negative y axis. Since this library assumes positive rotation about the y axis is about the video-positive y axis, we must flip the
                //x and z axes (these are already flipped in a way, because old hardware also has a slightly different video coordinate system).
                rotation.X *= -1;
                rotation.Z *= -1;
            }

            // Items of only 32 bytes carry no timestamp and report zero; items of 40 bytes or more
            // read ticks right after the quaternion.
            rotationTimeStamp = dataLength >= GyroBinaryWriter.MinimumSizeInBytes
                ? TimeSpan.FromTicks(ReadInt64(ref pos))
                : TimeSpan.Zero;
        }

        public Quaternion Rotation { get { return rotation; } }
        public TimeSpan RotationTimeStamp { get { return rotationTimeStamp; } }

        /// <summary>
        /// Lazily walks the packets that follow the 40-byte fixed part, each with 12 bytes of
        /// overhead. Enumeration reads the shared buffer, so it must finish before the next Decode
        /// call.
        /// </summary>
        public IEnumerable<GyroRawDataItem> RawDataItems
        {
            get
            {
                int offset = GyroBinaryWriter.MinimumSizeInBytes;

                while (offset + GyroBinaryWriter.RAW_DATA_PACKET_OVERHEAD_SIZE <= dataLength)
                {
                    TimeSpan itemTimeStamp = TimeSpan.FromTicks(BitConverter.ToInt64(buffer, offset));
                    offset += 8;
                    int size = BitConverter.ToInt32(buffer, offset);
                    offset += 4;
                    // A negative or overrunning size ends the walk quietly instead of throwing,
                    // keeping the packets read so far.
                    if (size < 0 || offset + size > dataLength)
                        break;

                    // Each packet gets its own copy, so callers keep valid data after the buffer
                    // is reused.
                    byte[] rawPackage = new byte[size];
                    Buffer.BlockCopy(buffer, offset, rawPackage, 0, size);
                    offset += size;

                    yield return new GyroRawDataItem() { TimeStamp = itemTimeStamp, RawDataPackage = rawPackage };
                }
            }
        }

        private double ReadDouble(ref int offset)
        {
            double res = BitConverter.ToDouble(buffer, offset);
            offset += sizeof(double);
            return res;
        }

        private Int64 ReadInt64(ref int offset)
        {
            Int64 res = BitConverter.ToInt64(buffer, offset);
            offset += sizeof(Int64);
            return res;
        }
    }
}
