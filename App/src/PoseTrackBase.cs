using System;
using System.Linq;
using evveTix.CharacterAnimation;

/// <summary>
/// Snapshot of a timeline track's clips (begin time, duration and description, in track order);
/// a null track yields a snapshot that never applies.
/// </summary>
internal class PoseTrackBase : IEquatable<PoseTrackBase>
{
    private readonly TimelineClipState[] clips;

    public PoseTrackBase(TimelineTrack track)
    {
        if (track != null)
        {
            clips = track.Select(clip => new TimelineClipState(clip)).ToArray();
        }
    }

    /// <summary>
    /// Gives the track the captured clips, adding or removing clips at its end to match their
    /// count; true if the track changed.
    /// </summary>
    public bool ApplyTo(TimelineTrack track)
    {
        if (track == null || clips == null)
        {
            return false;
        }
        bool changed = false;
        while (track.Count > clips.Length)
        {
            track.RemoveAt(track.Count - 1);
            changed = true;
        }
        while (track.Count < clips.Length)
        {
            track.Add(new TimelineClip());
            changed = true;
        }
        for (int i = 0; i < clips.Length; i++)
        {
            if (clips[i].ApplyTo(track[i]))
            {
                changed = true;
            }
        }
        return changed;
    }

    public bool Equals(PoseTrackBase other)
    {
        if ((object)other == null)
        {
            return false;
        }
        if (clips == null || other.clips == null)
        {
            return clips == null && other.clips == null;
        }
        return clips.SequenceEqual(other.clips);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as PoseTrackBase);
    }

    public override int GetHashCode()
    {
        int hash = 0;
        if (clips != null)
        {
            foreach (TimelineClipState clip in clips)
            {
                hash ^= clip.GetHashCode();
            }
        }
        return hash;
    }

    public static bool operator ==(PoseTrackBase left, PoseTrackBase right)
    {
        if ((object)left != null)
        {
            return left.Equals(right);
        }
        return (object)right == null;
    }

    public static bool operator !=(PoseTrackBase left, PoseTrackBase right)
    {
        return !(left == right);
    }
}
