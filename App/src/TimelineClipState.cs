/*
 * Captures a timeline clip's begin time, duration and description so they can later be written
 * back with ApplyTo and compared by value. A state built from a null clip holds no values, and
 * ApplyTo on it does nothing.
 */
using System;

internal sealed class TimelineClipState : System.IEquatable<TimelineClipState>
{
    private readonly bool hasValue;
    private readonly TimeSpan beginTime;
    private readonly TimeSpan duration;
    private readonly string description;
    public TimelineClipState(evveTix.CharacterAnimation.TimelineClip clip)
    {
        if (clip != null)
        {
            beginTime = clip.BeginTime;
            duration = clip.Duration;
            description = clip.Description;
            hasValue = true;
        }
    }
    /// <summary>
    /// Writes only the fields that differ and returns true if any did; returns false for a null
    /// clip or an empty state.
    /// </summary>
    public bool ApplyTo(evveTix.CharacterAnimation.TimelineClip clip)
    {
        if (clip == null || !hasValue)
        {
            return false;
        }
        bool changed = false;
        if (clip.BeginTime != beginTime)
        {
            clip.BeginTime = beginTime;
            changed = true;
        }
        if (clip.Duration != duration)
        {
            clip.Duration = duration;
            changed = true;
        }
        if (clip.Description != description)
        {
            clip.Description = description;
            changed = true;
        }
        return changed;
    }
    public bool Equals(TimelineClipState other)
    {
        if ((object)other == null)
        {
            return false;
        }
        return other.beginTime == beginTime && other.duration == duration && other.description == description;
    }
    public override bool Equals(object obj)
    {
        return Equals(obj as TimelineClipState);
    }
    public override int GetHashCode()
    {
        return hasValue.GetHashCode() ^ beginTime.GetHashCode() ^ duration.GetHashCode() ^ (description ?? string.Empty).GetHashCode();
    }
    /// <summary>
    /// Two null references are equal; a null and a non-null reference are not.
    /// </summary>
    public static bool operator ==(TimelineClipState left, TimelineClipState right)
    {
        if ((object)left != null)
        {
            return left.Equals(right);
        }
        return (object)right == null;
    }
    public static bool operator !=(TimelineClipState left, TimelineClipState right)
    {
        return !(left == right);
    }
}
