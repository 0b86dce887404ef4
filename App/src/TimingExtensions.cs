/*
 * Finds which keyframe of a timeline track to read, preferring a Depth header and falling back to
 * Color. InterpolateTimeGrid builds a frame-by-stream grid of delays from that keyframe by seeking
 * through every frame. It then fills leading gaps by stepping back from the first known delay at
 * the track's rate, and restores the original frame afterwards. A separate check tests whether
 * every byte of a BytePairKey lies within 2 of one reference byte.
 */
using System;
using System.Linq;

internal static class TimingExtensions
{
    public static int FindFirstTrackIndex(this ITimelineTrack track)
    {
        int index = FindTrackIndex(track, ellaZa.Format.TrackKind.Depth);
        if (index >= 0)
        {
            return index;
        }
        int fallbackIndex = FindTrackIndex(track, ellaZa.Format.TrackKind.Color);
        if (fallbackIndex >= 0)
        {
            return fallbackIndex;
        }
        return -1;
    }

    public static int FindTrackIndex(this ITimelineTrack track, ellaZa.Format.TrackKind layer)
    {
        // Linear scan that returns the first keyframe whose header matches, or -1 if none does.
        for (int i = 0; i < track.GetKeyframes().Count; i++)
        {
            if (track.GetKeyframes()[i].GetHeader() == layer)
            {
                return i;
            }
        }
        return -1;
    }

    public static int GetFirstTrackCount(this ITimelineTrack track)
    {
        int index = FindFirstTrackIndex(track);
        if (index < 0)
        {
            return 0;
        }
        return track.GetKeyframes()[index].GetStreams().Count;
    }

    public static bool MatchesWithinTolerance(this BytePairKey key)
    {
        if (key.IsEmpty())
        {
            return true;
        }
        byte reference = key.secondaryKey.First();
        // Every byte in both keys must be within 2 of the first secondary byte, e.g. secondary
        // {10, 12} with primary {9} passes, while a primary 13 fails.
        return key.secondaryKey.All(value => Math.Abs(value - reference) <= 2) && key.primaryKey.All(value => Math.Abs(value - reference) <= 2);
    }

    public static TimeSpan?[,] InterpolateTimeGrid(this IFrameSequence sequence, Func<int, bool> frameProcessed)
    {
        if (sequence == null)
        {
            return null;
        }
        int trackIndex = FindFirstTrackIndex(sequence.GetTrack());
        int count = GetFirstTrackCount(sequence.GetTrack());
        if (trackIndex < 0 || count == 0)
        {
            // An empty grid here differs from null, which means either no sequence or a stop
            // requested by frameProcessed.
            return new TimeSpan?[0, 0];
        }
        int savedFrame = sequence.CurrentFrame.GetCount();
        TimeSpan?[,] result;
        try
        {
            TimeSpan?[,] array = new TimeSpan?[sequence.GetFrameCount(), count];
            for (int frame = 0; frame < sequence.GetFrameCount(); frame++)
            {
                // Frames that cannot be sought leave their row null.
                if (sequence.TrySeek(frame))
                {
                    for (int j = 0; j < count; j++)
                    {
                        array[frame, j] = sequence.CurrentFrame.GetDelay(trackIndex, j);
                    }
                }
                if (frameProcessed != null && !frameProcessed(frame))
                {
                    // Returning from inside try still runs the finally block, so the saved frame
                    // is restored.
                    return null;
                }
            }
            if (sequence.GetFrameCount() > 1)
            {
                for (int j = 0; j < count; j++)
                {
                    // Back-fills only columns that start empty but end with a value, which also
                    // guarantees that the search below stops.
                    if (!array[0, j].HasValue && array[sequence.GetFrameCount() - 1, j].HasValue)
                    {
                        int firstValid = 0;
                        while (!array[firstValid, j].HasValue)
                        {
                            firstValid++;
                        }
                        TimeSpan value = array[firstValid, j].Value;
                        double rate = sequence.GetTrack().GetOffset();
                        if (rate > double.Epsilon)
                        {
                            for (int frame = 0; frame < firstValid; frame++)
                            {
                                // With firstValid 3, rate 30 and value 1.0 s, frame 0 gets 1.0 −
                                // 3/30 = 0.9 s and frame 2 gets about 0.967 s; a rate not above
                                // double.Epsilon leaves the gap null.
                                array[frame, j] = new TimeSpan?(value - cytaRia.TimeSpanHelper.FromSecondsPrecise((firstValid - frame) / rate));
                            }
                        }
                    }
                }
            }
            result = array;
        }
        finally
        {
            sequence.TrySeek(savedFrame);
        }
        return result;
    }
}
