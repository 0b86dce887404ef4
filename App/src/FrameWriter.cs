/*
 * Writes a session header and then skeleton frames to a stream as length-prefixed records, sending
 * each record asynchronously while the caller prepares the next. WriteEntry serializes into a
 * reusable buffer, gzips it when it is large enough, and hands the result to WritePieceAsync. It
 * waits for the previous write before refilling, because that write may still be reading from the
 * same buffers. The constructor writes the session info as the first record, and each WriteFrame
 * call appends one more record and counts it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

internal sealed class FrameWriter : IDisposable
{
    private readonly Stream output;
    private readonly MemoryStream buffer;
    private readonly MemoryStream compressedBuffer;
    private Task pendingWrite;
    private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
    public readonly SessionInfo Info;
    /// <summary>
    /// Sums payload lengths only, without the 4-byte prefix of each record. A 100-byte record adds
    /// 100 here while 104 bytes reach the output.
    /// </summary>
    private int bytesWritten;
    private int framesCount;

    public FrameWriter(Stream stream, SessionInfo info)
    {
        output = stream;
        Info = info;
        buffer = new MemoryStream(BufferCapacity);
        compressedBuffer = new MemoryStream(CompressedBufferCapacity);
        SetBytesWritten(GetBytesWritten() + WriteEntry(WriteSessionInfo));
    }

    static readonly int BufferCapacity = 4 * 1024 * 1024; // 4m
    static readonly int CompressedBufferCapacity = 512 * 1024; // 0.5m
    static readonly int ChunkSize = 4 * 1024;

    private int WriteEntry(Action<BinaryWriter> entryWriter)
    {
        // Waiting here is what makes it possible to reuse buffer and compressedBuffer, since the
        // previous WritePieceAsync may still be copying from one of them. A failure of that
        // earlier write comes out here, through Task.Wait.
        WaitForPendingWrite();

        buffer.SetLength(0);
        using (var writer = new BinaryWriter(buffer, Encoding.UTF8, leaveOpen: true)) // Careful: closing writer closes stream as well
        {
            entryWriter(writer);
            writer.Flush();
        }

        // Records under 4096 bytes go out raw. Anything larger is always sent gzipped, even if
        // compression does not make it smaller.
        if (buffer.Length < ChunkSize)
        {
            pendingWrite = WritePieceAsync(buffer, false);
            return (int)buffer.Length;
        }

        // Try compression
        buffer.Position = 0;
        compressedBuffer.SetLength(0);
        // The compressed length is read only after this block, because disposing the GZipStream
        // writes its final compressed data.
        using (var gz = new GZipStream(compressedBuffer, CompressionLevel.Optimal, leaveOpen: true)) // Careful: closing writer closes stream as well
        {
            buffer.CopyTo(gz);
            gz.Flush();
        }

        pendingWrite = WritePieceAsync(compressedBuffer, true);
        return (int)compressedBuffer.Length;
    }

    private async Task WritePieceAsync(MemoryStream piece, bool isCompressed)
    {
        var entrySizeFollows = (int)piece.Length;
        if (isCompressed)
        {
            // A negative length marks a compressed record, so a reader can tell the two kinds
            // apart from the prefix alone. For example, a 900-byte gzip payload gets the prefix
            // -900.
            entrySizeFollows = -entrySizeFollows;
        }

        // BitConverter writes the prefix in the machine's byte order.
        byte[] entrySizeBytes = BitConverter.GetBytes(entrySizeFollows);
        await output.WriteAsync(entrySizeBytes, 0, entrySizeBytes.Length, cancellation.Token).ConfigureAwait(false);

        // Rewound because the piece was just written to and its position sits at the end.
        piece.Position = 0;
        await piece.CopyToAsync(output, ChunkSize, cancellation.Token).ConfigureAwait(false);
        await output.FlushAsync().ConfigureAwait(false);
    }

    private void WaitForPendingWrite()
    {
        if (pendingWrite != null)
        {
            pendingWrite.Wait();
            pendingWrite = null;
        }
    }

    public void Dispose()
    {
        // Lets a pending write finish so the last record reaches the output whole; its I/O
        // failure is swallowed so the buffers and output still get disposed.
        // ReSharper disable once EmptyGeneralCatchClause
        try
        {
            WaitForPendingWrite();
        }
        catch (Exception)
        {
        }
        cancellation.Cancel();
        buffer.Dispose();
        compressedBuffer.Dispose();
        output.Dispose();
    }

    public int GetBytesWritten()
    {
        return bytesWritten;
    }

    private void SetBytesWritten(int value)
    {
        bytesWritten = value;
    }

    public int GetFramesCount()
    {
        return framesCount;
    }

    private void SetFramesCount(int value)
    {
        framesCount = value;
    }

    public int WriteFrame(SkeletonFrameBuffer frame)
    {
        SetBytesWritten(GetBytesWritten() + WriteEntry(w => CalibrationSerialization.Write(w, frame)));
        SetFramesCount(GetFramesCount() + 1);
        // Returns the count including this frame, so the first frame returns 1.
        return GetFramesCount();
    }

    private void WriteSessionInfo(BinaryWriter writer)
    {
        CalibrationSerialization.Write(writer, Info);
    }
}
