/*
 * Reads length-prefixed binary payloads from a stream, some of them gzip-compressed. The
 * constructor blocks until the first payload fills the session info. Each ReadNextAsync call then
 * parses the next payload into the one reused frame buffer. Every read goes through one shared,
 * growable byte buffer, so calls must not overlap. I/O failures during frame reads are kept for
 * GetError instead of being thrown.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Sockets;

sealed class FrameStreamReader : IFrameReader, IDisposable
{
    static readonly int InitialBufferSize = 4194304;
    readonly Stream stream;
    byte[] buffer;
    readonly SkeletonFrameBuffer currentFrame;
    IOException error;
    readonly SessionInfo sessionInfo = new SessionInfo();

    public FrameStreamReader( Stream stream, double timeoutSeconds = 10 )
    {
        this.stream = stream;
        buffer = new byte[InitialBufferSize];

        // Waits synchronously for the session header. A read failure or the timeout's cancellation
        // comes out of Wait as an AggregateException, so the constructor fails.
        CancellationTokenSource timeout = new CancellationTokenSource( TimeSpan.FromSeconds( timeoutSeconds ) );
        ReadPayloadAsync<SessionInfo>( CalibrationSerialization.Read, GetData(), timeout.Token ).Wait();

        // The frame buffer is built from the parsed session info, so this must follow the header
        // read.
        currentFrame = new SkeletonFrameBuffer( GetData() );
    }

    public void Dispose()
    {
        stream.Dispose();
    }

    async Task ReadPayloadAsync<T>( Action<BinaryReader, T> parse, T target, CancellationToken token )
    {
        await ReadBytesAsync( 4, token ).ConfigureAwait( false );

        // A negative prefix marks a gzip payload, so -1000 means 1000 compressed bytes follow.
        // int.MinValue is rejected because Math.Abs would overflow on it.
        int size = BitConverter.ToInt32( buffer, 0 );
        if (size == int.MinValue)
            throw new InvalidDataException();
        bool compressed = size < 0;
        size = Math.Abs( size );
        // Growing to twice the needed size avoids regrowing for slightly larger payloads:
        // 5,000,000 bytes allocates 10,000,000. Above int.MaxValue/2, doubling would overflow, so
        // the exact size is used.
        if (size > buffer.Length)
            buffer = new byte[size <= int.MaxValue / 2 ? size * 2 : size];

        await ReadBytesAsync( size, token ).ConfigureAwait( false );

        Stream payload = new MemoryStream( buffer, 0, size, false );
        if (compressed)
            payload = new GZipStream( payload, CompressionMode.Decompress );

        using (BinaryReader reader = new BinaryReader( payload, Encoding.UTF8, false ))
        {
            parse( reader, target );
        }
    }

    async Task ReadBytesAsync( int count, CancellationToken token )
    {
        int read = 0;
        while (read < count)
        {
            // ReadAsync may return fewer bytes than asked for, so this loops. A zero-byte read
            // means the stream ended in the middle of a payload.
            int received = await stream.ReadAsync( buffer, read, count - read, token ).ConfigureAwait( false );
            if (received == 0)
                throw new EndOfStreamException();
            read += received;
        }
    }

    public SessionInfo GetData()
    {
        return sessionInfo;
    }

    public SkeletonFrameBuffer CurrentFrame
    {
        get
        {
            return currentFrame;
        }
    }

    public bool MoveNext()
    {
        // Only network streams report whether data is waiting. Other streams always say yes and
        // leave end detection to ReadNextAsync.
        if (stream is NetworkStream)
            return ((NetworkStream)stream).DataAvailable;

        return true;
    }

    public IOException GetError()
    {
        return error;
    }

    void SetError( IOException value )
    {
        error = value;
    }

    public async Task<bool> ReadNextAsync( CancellationToken token )
    {
        SetError( null );

        // A seekable stream at its end returns false with no error set, which callers can tell
        // apart from a failed read.
        if (stream.CanSeek && stream.Length == stream.Position)
            return false;

        try
        {
            await ReadPayloadAsync<SkeletonFrameBuffer>( CalibrationSerialization.Read, CurrentFrame, token ).ConfigureAwait( false );

            return CurrentFrame.IsValid;
        }
        catch (IOException ex)
        {
            // Clears the partly filled frame so the caller never sees half a payload.
            CurrentFrame.Reset();
            SetError( ex );

            return false;
        }
    }
}
