/// <summary>
/// Disposable, seekable sequence of result frames with its track, group, frame count and timestamp.
/// </summary>
public interface IFrameSequence : System.IDisposable
{
    ITimelineTrack GetTrack();
    ISceneGroup GetGroup();
    int GetFrameCount();
    System.DateTime GetTimestamp();
    IResultInfo CurrentFrame { get; }
    bool TrySeek(int frameIndex);
    bool MoveNext();
    bool IsAtEnd();
}
