/*
 * Decodes one block of motion capture data. Load copies the block through the BufferReader into a
 * buffer reused between calls, then reads a four-double orientation and, if the block is long
 * enough, a tick timestamp. EnumerateFrames lazily walks the chunks stored after the header,
 * reading from whatever the latest Load left in the buffer, so Load must come first.
 */
using System;
using System.Collections.Generic;

internal sealed class MocapFrameReader
{
    /// <summary>
    /// Four doubles, 32 bytes: W, X, Y, Z.
    /// </summary>
    private const int OrientationDataSize = 4 * sizeof(double);
    /// <summary>
    /// An 8-byte tick time followed by a 4-byte payload length.
    /// </summary>
    private const int ChunkHeaderSize = sizeof(long) + sizeof(int);

    private BufferReader Source;
    private readonly byte[] _MocapDataStreamBuffer;
    private int BufferSize;

    private zalleLixMath.Quaternion _BodyOrientation;
    private TimeSpan _Time;

    public MocapFrameReader(BufferReader source)
    {
        SetSource(source);
        // Sized once from source.GetBuffer().GetPriority().
        _MocapDataStreamBuffer = new byte[source.GetBuffer().GetPriority()];
    }

    public BufferReader GetSource()
    {
        return Source;
    }

    private void SetSource(BufferReader source)
    {
        Source = source;
    }

    public void Load(byte[] data, int dataIndex, int dataSize)
    {
        BufferSize = GetSource().CopyBlock(data, dataIndex, dataSize, _MocapDataStreamBuffer);

        // Blocks shorter than the 32-byte orientation throw NullDataException.
        if (BufferSize < OrientationDataSize)
            throw new NullDataException();

        int dataCursor = 0;

        _BodyOrientation.W = ReadDouble(ref dataCursor);
        _BodyOrientation.X = ReadDouble(ref dataCursor);
        _BodyOrientation.Y = ReadDouble(ref dataCursor);
        _BodyOrientation.Z = ReadDouble(ref dataCursor);

        // When the source Code is 501, X and Z are negated.
        if (GetSource().Code == 501)
        {
            _BodyOrientation.X *= -1;
            _BodyOrientation.Z *= -1;
        }

        // The timestamp is read right after the orientation. Shorter blocks get TimeSpan.Zero.
        _Time = BufferSize >= PoseWriter.HeaderLength ?
            TimeSpan.FromTicks(ReadInt64(ref dataCursor)) : TimeSpan.Zero;
    }

    public zalleLixMath.Quaternion GetRotation()
    {
        return _BodyOrientation;
    }

    public TimeSpan GetTimestamp()
    {
        return _Time;
    }

    public IEnumerable<Chunk> EnumerateFrames()
    {
        var dataCursor = PoseWriter.HeaderLength;

        // Needs a full 12-byte chunk header. With BufferSize 100 and a chunk at 40, the header
        // ends at 52, and a length of 30 fits, ending at 82. A header at 82 ends at 94, and a
        // length of 10 would reach 104, so enumeration stops there.
        while (dataCursor + ChunkHeaderSize <= BufferSize)
        {
            var time = TimeSpan.FromTicks(BitConverter.ToInt64(_MocapDataStreamBuffer, dataCursor));
            dataCursor += sizeof(long);

            var blockSize = BitConverter.ToInt32(_MocapDataStreamBuffer, dataCursor);
            dataCursor += sizeof(int);

            if (blockSize < 0 || dataCursor + blockSize > BufferSize)
                break;

            // The payload is copied into a new array, so each yielded chunk keeps its bytes after
            // the next Load.
            var jsonBlockBytes = new byte[blockSize];
            Buffer.BlockCopy(_MocapDataStreamBuffer, dataCursor, jsonBlockBytes, 0, blockSize);
            dataCursor += blockSize;

            yield return new Chunk
            {
                Duration = time,
                Payload = jsonBlockBytes
            };
        }
    }

    private double ReadDouble(ref int dataCursor)
    {
        // BitConverter uses the machine's byte order.
        double value = BitConverter.ToDouble(_MocapDataStreamBuffer, dataCursor);
        dataCursor += sizeof(System.Double);
        return value;
    }

    private long ReadInt64(ref int dataCursor)
    {
        long value = BitConverter.ToInt64(_MocapDataStreamBuffer, dataCursor);
        dataCursor += sizeof(System.Int64);
        return value;
    }
}
