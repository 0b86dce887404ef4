/*
 * Buffers timestamped binary records after a fixed 40-byte header inside a preallocated array,
 * then hands the filled part to a caller as raw bytes or through a codec. Each hand-off rewinds to
 * just past the header, so the next batch overwrites old records while the header bytes remain.
 */
using System;
using System.IO;
using zalleLixMath;

internal sealed class PoseWriter
{
  public static readonly int HeaderLength = 40;
  public readonly int JointCount;
  public readonly int FrameCount;
  private readonly int recordSize;
  private readonly byte[] buffer;
  private readonly MemoryStream stream;
  private readonly BinaryWriter writer;

  public PoseWriter(int width, int height)
  {
    this.JointCount = width;
    this.FrameCount = height;
    // A record is 8 bytes of ticks, 4 bytes of length and width payload bytes; the buffer holds
    // five times height records, so width 20 and height 10 give 40 + 32 × 50 = 1640 bytes.
    this.recordSize = PoseWriter.GetRecordSize(width);
    this.buffer = new byte[PoseWriter.GetBufferSize(width, height)];
    this.stream = new MemoryStream(this.buffer);
    this.writer = new BinaryWriter(stream);
    this.ResetPosition();
  }

  public static int GetBufferSize(int width, int height)
  {
    return PoseWriter.HeaderLength + PoseWriter.GetRecordSize(width) * height * 5;
  }

  private static int GetRecordSize(int width) => 12 + width;

  public int GetBufferLength() => this.buffer.Length;

  public bool TryWrite(TimeSpan time, byte[] src, int offset, int dataLength)
  {
    // The check reserves one recordSize; the stream wraps a fixed array and cannot grow.
    if (this.stream.Position + recordSize > buffer.Length)
      return false;
    this.writer.Write(time.Ticks);
    this.writer.Write(dataLength);
    this.writer.Write(src, offset, dataLength);
    return true;
  }

  public void WriteHeaderPose(Quaternion q, TimeSpan time)
  {
    long position = this.stream.Position;
    // The header is written in place and the append position restored, so it can be updated
    // between records.
    this.stream.Position = 0L;
    this.writer.Write(q.W);
    this.writer.Write(q.X);
    this.writer.Write(q.Y);
    this.writer.Write(q.Z);
    this.writer.Write(time.Ticks);
    this.stream.Position = position;
  }

  public int CopyTo(byte[] dest, int offset)
  {
    // The copied length includes the header, since records start at offset 40.
    int length = (int) this.stream.Position;
    Buffer.BlockCopy(buffer, 0, dest, offset, length);
    this.ResetPosition();
    return length;
  }

  public int CopyTo(GyroQuaternionCodec codec, byte[] dest)
  {
    int length = (int) this.stream.Position;
    int num = codec.Decode(this.buffer, length, dest);
    this.ResetPosition();
    return num;
  }

  private void ResetPosition() => this.stream.Position = HeaderLength;
}
