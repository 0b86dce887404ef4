/*
 * Builds one gyro item in a fixed byte array. The first 40 bytes hold the rotation quaternion and
 * its timestamp. After them come raw sensor packets, each framed as an 8-byte tick count, a 4-byte
 * length and the bytes. AppendRawDataPacket writes at the stream position, and
 * SetRotationAndItsTimeStamp fills the prefix without moving that position. Either Flush copies or
 * encodes what was written and rewinds to just after the prefix, and the prefix keeps the last
 * rotation until it is set again.
 */
using System;
using System.IO;
using zalleLixMath;

namespace ellaZa.Codecs.Gyro
{
    public sealed class GyroBinaryWriter
    {
        internal const int QUATERNION_SIZE_IN_BYTES = 4 * sizeof(double);
        internal const int TIMESPAN_SIZE_IN_BYTES = sizeof(Int64);
        private const int MAX_DELAY_BETWEEN_FRAMES_IN_SECONDS = 5; // 1 second may not enough for some old archives
        internal const int RAW_DATA_PACKET_OVERHEAD_SIZE = TIMESPAN_SIZE_IN_BYTES + sizeof(Int32);

        public readonly int RawDataPacketSize;
        public readonly int ExpectedPackagesPerSecond;

        private readonly int rawDataItemSize;
        private readonly byte[] buffer;
        private readonly MemoryStream stream;
        private readonly BinaryWriter writer;

        public static readonly int MinimumSizeInBytes = 
            QUATERNION_SIZE_IN_BYTES +
            TIMESPAN_SIZE_IN_BYTES;

        public GyroBinaryWriter(int rawDataPacketSize, int expectedPackagesPerSecond)
        {
            this.RawDataPacketSize = rawDataPacketSize;
            this.ExpectedPackagesPerSecond = expectedPackagesPerSecond;

            rawDataItemSize = RAW_DATA_PACKET_OVERHEAD_SIZE + rawDataPacketSize;
            // Capacity holds the prefix plus five seconds of packets at the expected rate; e.g.
            // 20-byte packets at 100 per second give 40 + 32*100*5 = 16040 bytes.
            int bufferSize = MinimumSizeInBytes + rawDataItemSize * expectedPackagesPerSecond * MAX_DELAY_BETWEEN_FRAMES_IN_SECONDS;
            buffer = new byte[bufferSize];
            stream = new MemoryStream(buffer);
            writer = new BinaryWriter(stream);
            ResetStreamPosition();
        }

        public int SizeInBytes
        {
            get { return buffer.Length; }
        }

        public bool AppendRawDataPacket(TimeSpan packetTimeStamp, byte[] data, int offset, int length)
        {
            // Refuses the packet, writing nothing, once less than one full item (RawDataPacketSize
            // plus 12 framing bytes) remains; the MemoryStream wraps the fixed array and cannot
            // grow.
            if (stream.Position + rawDataItemSize > buffer.Length)
                return false;

            writer.Write(packetTimeStamp.Ticks);
            writer.Write(length);
            writer.Write(data, offset, length);
            writer.Flush();
            return true;
        }

        public void SetRotationAndItsTimeStamp(Quaternion rotation, TimeSpan rotationTimeStamp)
        {
            // Saves and restores the append position, so setting the rotation at any time leaves
            // queued packets in place.
            long oldPos = stream.Position;
            stream.Position = 0;
            writer.Write(rotation.W);
            writer.Write(rotation.X);
            writer.Write(rotation.Y);
            writer.Write(rotation.Z);
            writer.Write(rotationTimeStamp.Ticks);
            writer.Flush();
            stream.Position = oldPos;
        }

        public int Flush(byte[] dstBuffer, int offset)
        {
            // Position marks the end of written data; with no packets it is 40, so the output
            // always includes the prefix.
            int availableSize = (int)stream.Position;
            Buffer.BlockCopy(buffer, 0, dstBuffer, offset, availableSize);
            ResetStreamPosition();
            return availableSize;
        }

        public int Flush(GyroItemEncoder encoder, byte[] dstBuffer)
        {
            int dataLength = (int)stream.Position;
            int encodedDataLength = encoder.EncodeItem(buffer, dataLength, dstBuffer);
            ResetStreamPosition();
            return encodedDataLength;
        }

        private void ResetStreamPosition()
        {
            stream.Position = GyroBinaryWriter.MinimumSizeInBytes;
        }
    }
}
