using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Reads several live sources as one: the session info lists the cameras of every source in
/// source order, and each frame holds the cameras of every source in that same order.
/// </summary>
sealed class CompositeFrameReader : IFrameReader, IDisposable
{
    readonly FrameStreamReader[] readers;
    readonly TimeSpan tolerance;
    readonly SessionInfo sessionInfo = new SessionInfo();
    readonly SkeletonFrameBuffer currentFrame;
    IOException error;

    public CompositeFrameReader( FrameStreamReader[] readers, double toleranceSeconds )
    {
        this.readers = readers;
        tolerance = TimeSpan.FromSeconds( toleranceSeconds );

        // Range, timing and endpoint come from the first source; the cameras of all sources are
        // appended in order. Calibration blocks are kept only when every source has them.
        SessionInfo first = readers[0].GetData();
        sessionInfo.SetLastIndex( first.GetLastIndex() );
        sessionInfo.SetTimeStamp( first.GetTimeStamp() );
        sessionInfo.SetRetryCount( first.GetRetryCount() );
        sessionInfo.SetMaxRetries( first.GetMaxRetries() );
        sessionInfo.SetRemoteEndPoint( first.GetRemoteEndPoint() );
        sessionInfo.SetSegments( readers.SelectMany( reader => reader.GetData().GetSegments() ).ToArray() );
        sessionInfo.SetFirstIndex( sessionInfo.GetSegments().Length );
        sessionInfo.SetActive( readers.All( reader => reader.GetData().IsActive() ) );
        if (sessionInfo.IsActive())
            sessionInfo.SetBlocks( readers.SelectMany( reader => reader.GetData().GetBlocks() ).ToArray() );

        currentFrame = new SkeletonFrameBuffer( sessionInfo );
    }

    public void Dispose()
    {
        foreach (FrameStreamReader reader in readers)
            reader.Dispose();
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
        return readers.All( reader => reader.MoveNext() );
    }

    public IOException GetError()
    {
        return error;
    }

    public async Task<bool> ReadNextAsync( CancellationToken token )
    {
        error = null;

        FrameStreamReader[] pending = readers;
        while (pending.Length > 0)
        {
            bool[] read = await Task.WhenAll( pending.Select( reader => reader.ReadNextAsync( token ) ) ).ConfigureAwait( false );
            if (!read.All( passed => passed ))
            {
                error = readers.Select( reader => reader.GetError() ).FirstOrDefault( e => e != null );
                currentFrame.Reset();
                return false;
            }

            // A source whose frame lies further than the tolerance behind the newest one reads
            // again, so the merged frame holds frames taken at about the same time.
            TimeSpan newest = readers.Max( reader => GetFrameTime( reader.CurrentFrame ) );
            pending = readers.Where( reader => newest - GetFrameTime( reader.CurrentFrame ) > tolerance ).ToArray();
        }

        int camera = 0;
        foreach (FrameStreamReader reader in readers)
        {
            SkeletonFrameBuffer frame = reader.CurrentFrame;
            for (int i = 0; i < frame.GetCapacity(); i++, camera++)
            {
                currentFrame.timestamps[camera] = frame.timestamps[i];
                currentFrame.kinectFrames.SetSegment( camera, frame.kinectFrames[i] );
                currentFrame.binaryFrames.SetSegment( camera, frame.binaryFrames[i] );
            }
        }
        currentFrame.IsValid = true;

        return true;
    }

    static TimeSpan GetFrameTime( SkeletonFrameBuffer frame )
    {
        return frame.timestamps.Length == 0 ? TimeSpan.Zero : frame.timestamps.Max();
    }
}
