/// <summary>
/// What a recording's track is: a plain video, the leader or a follower of a synchronised group, or
/// the synchronised result. Written to the track header as a 16-bit value.
/// </summary>
public enum FrameKind : short
{
    Video,
    Leader,
    Follower,
    Synchronized
}
