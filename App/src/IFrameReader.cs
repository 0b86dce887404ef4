/// <summary>
/// Disposable skeleton frame reader, stepped synchronously or asynchronously, exposing session
/// data, the current frame and an IO error.
/// </summary>
internal interface IFrameReader : System.IDisposable
{
    SessionInfo GetData();
    SkeletonFrameBuffer CurrentFrame { get; }
    bool MoveNext();
    System.IO.IOException GetError();
    System.Threading.Tasks.Task<bool> ReadNextAsync(System.Threading.CancellationToken cancellationToken);
}
