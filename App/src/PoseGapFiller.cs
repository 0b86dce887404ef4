/*
 * Repairs short dropouts in tracked motion and splits tracks at longer ones. BuildSegments walks
 * each character of a session, runs FillGaps on a frame window, and wraps every non-empty
 * resulting range in its own single-character session view, restarting after each break frame.
 * FillGaps breaks once consecutive valid frames lie more than round(0.33 × frame rate) apart,
 * while GapInterpolator tolerates one missing frame plus one more per flagged frame, up to that
 * same limit. Shorter gaps are filled in place by blending the last valid value toward the next
 * one. The SmoothPoses overloads apply the interpolator to plain vector and quaternion arrays,
 * where NaN marks a missing value.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using evveTix.MotionCapture;
using evveTix.CharacterAnimation;

internal sealed class PoseGapFiller
{
    /// <summary>
    /// Frame range of one usable stretch, with both ends inclusive; an end below the begin marks an
    /// empty range.
    /// </summary>
    public struct FrameSegment
    {
        public int BeginFrame2;
        public int EndFrame2;
    }

    /// <summary>
    /// Returns one view per gap-free stretch of each character. For example, a session with two
    /// characters and one long dropout in the middle of the first yields three views when both
    /// sides of that dropout are non-empty.
    /// </summary>
    public static IEnumerable<ITrackingSession> BuildSegments(ITrackingSession session, double frameRate)
    {
        FrameWindowCharacter window;
        int characterIndex;
        IMotionSource source;
        FrameSegment segment;
        List<ITrackingSession> result = new List<ITrackingSession>();
        for (characterIndex = 0; characterIndex < session.CharacterCount; characterIndex++)
        {
            source = session.ICharacterMocaps[characterIndex];
            // A fresh window starts out covering the full BeginFrame..EndFrame range of the
            // source.
            window = new FrameWindowCharacter(source);
            while (true)
            {
                bool reachedEnd;
                int? breakFrame;
                reachedEnd = FillGaps(window, frameRate, out segment, out breakFrame);
                // An empty range comes from a failed leading search and is skipped; otherwise the
                // window is narrowed so the view sees only the filled stretch.
                if (segment.BeginFrame2 <= segment.EndFrame2)
                {
                    window.BeginFrame = segment.BeginFrame2;
                    window.EndFrame = segment.EndFrame2;
                    result.Add(new SegmentMocapView(session, new IMotionSource[]
                    {
                        window
                    }));
                }
                // Every false return from FillGaps sets breakFrame, so Value is read only when it
                // exists; the loop ends once the break reaches the source's EndFrame.
                if (reachedEnd || (breakFrame.Value >= source.EndFrame))
                {
                    break;
                }
                // A new window is created rather than reusing the old one, because the previous
                // window is now held by the view just added and must keep its narrowed range.
                window = new FrameWindowCharacter(source){BeginFrame = breakFrame.Value + 1, EndFrame = source.EndFrame};
            }
        }
        return result;
    }

    /// <summary>
    /// Returns true when filling reached lastFrame, and false when a long gap or a missing pose
    /// stopped it, with breakFrame set to the last frame before the restart point. At 30 frames per
    /// second, maxGap is round(9.9) = 10.
    /// </summary>
    static bool FillGaps(IMotionSource source, double frameRate, out FrameSegment segment, out int? breakFrame)
    {
        int frame;
        bool useDnnPose;
        int previousFrame, firstFrame;
        IReadOnlyList<PoseStore> frames;
        int searchFrame, fillFrame, lastFrame;
        PoseStore lastValid;
        int backFrame;
        Pose3D endPose;
        PoseStore current;
        int maxGap = (int)Math.Round(0.33 * frameRate);
        useDnnPose = source.GetJitterOptions().UseDnnPose;
        breakFrame = default(int? );
        JitterRemover.FindExtendedRange(source, out firstFrame, out lastFrame);
        segment.BeginFrame2 = firstFrame;
        // Frames are indexed by absolute frame number, and the poses written below change these
        // shared frame objects.
        frames = source.GetFrames();
        lastValid = frames[firstFrame];
        Pose3D startPose, fallbackPose, firstPose;
        float fraction;
        Pose3D interpolated;
        // A missing first pose is tolerated only if a valid one appears before firstFrame +
        // maxGap; that pose is then copied back over every earlier frame of the range.
        if (JitterRemover.SelectPose(useDnnPose, lastValid) == null)
        {
            int? firstValid;
            firstValid = default(int? );
            for (searchFrame = firstFrame + 1; searchFrame < firstFrame + maxGap && searchFrame <= lastFrame; searchFrame++)
            {
                if (JitterRemover.SelectPose(useDnnPose, frames[searchFrame]) != null)
                {
                    firstValid = new int?(searchFrame);
                    break;
                }
            }

            if (firstValid.HasValue)
            {
                firstPose = JitterRemover.SelectPose(useDnnPose, frames[firstValid.Value]);
                for (backFrame = firstValid.Value; backFrame >= firstFrame; backFrame--)
                {
                    AssignPose(useDnnPose, frames[backFrame], firstPose);
                }
            }
            else
            {
                // With no valid pose near the start, the segment is empty (its end is firstFrame −
                // 1) and BuildSegments resumes at firstFrame + 1.
                breakFrame = new int? (firstFrame);
                segment.EndFrame2 = firstFrame - 1;
                return false;
            }
        }

        // Each pass starts with previousFrame on the last valid frame and advances frame to the
        // next valid one, or to lastFrame + 1 if none remains.
        for (frame = firstFrame + 1; frame <= lastFrame; frame++)
        {
            previousFrame = frame - 1;
            current = null;
            for (; frame <= lastFrame; frame++)
            {
                current = frames[frame];
                if (JitterRemover.SelectPose(useDnnPose, current) != null)
                {
                    break;
                }
            }

            // With maxGap 10, previousFrame 5 and the next valid frame at 9, frames 6–8 are filled
            // at fractions 1/4, 2/4 and 3/4; a next valid frame of 16 or later ends the segment at
            // 5 instead.
            if (frame - previousFrame > 1)
            {
                if (frame - previousFrame > maxGap)
                {
                    breakFrame = new int? (frame - 1);
                    segment.EndFrame2 = previousFrame;
                    return false;
                }

                // lastValid is the store at previousFrame; a missing pose there ends the segment
                // instead of blending from nothing.
                startPose = JitterRemover.SelectPose(useDnnPose, lastValid);
                if (startPose == null)
                {
                    breakFrame = new int? (frame - 1);
                    segment.EndFrame2 = previousFrame;
                    return false;
                }
                endPose = null;
                if (frame <= lastFrame)
                {
                    endPose = JitterRemover.SelectPose(useDnnPose, current);
                }
                // When the gap runs past lastFrame there is no end pose, so a copy of the start
                // pose is used and the trailing frames hold that pose.
                if (endPose == null)
                {
                    fallbackPose = JitterRemover.SelectPose(useDnnPose, lastValid);
                    if (fallbackPose != null)
                    {
                        endPose = fallbackPose.Clone();
                    }
                    else
                    {
                        breakFrame = new int? (frame - 1);
                        segment.EndFrame2 = previousFrame;
                        return false;
                    }
                }

                for (fillFrame = previousFrame + 1; fillFrame < frame; fillFrame++)
                {
                    fraction = (fillFrame - previousFrame) / ((float)(frame - previousFrame));
                    interpolated = Pose3D.Slerp(startPose, endPose, fraction);
                    AssignPose(useDnnPose, frames[fillFrame], interpolated);
                }
            }
            if (frame <= lastFrame)
            {
                // After a trailing gap, frame is lastFrame + 1 and there is no store to take, so
                // lastValid is left unchanged.
                lastValid = frames[frame];
            }
        }

        segment.EndFrame2 = lastFrame;
        return true;
    }

    /// <summary>
    /// Writes either to the filtered DNN pose entry or to KeyPose2, chosen by the same useDnnPose
    /// flag that is passed to SelectPose elsewhere, so later reads see the filled pose.
    /// </summary>
    static void AssignPose(bool useDnnPose, PoseStore frame, Pose3D pose)
    {
        if (useDnnPose)
        {
            frame.GetPoseEntries()[PoseStore.DnnPoseKind.Filtered].SetPose3D(pose);
        }
        else
        {
            frame.KeyPose2 = pose;
        }
    }

    /// <summary>
    /// Fills NaN runs in values in place and returns the usable segments that span more than two
    /// frames.
    /// </summary>
    public static IEnumerable<FrameSegment> SmoothPoses(Vector3[] values, double frameRate, bool[] gapFlags)
    {
        var interpolator = new GapInterpolator<Vector3>(IsInvalid, Lerp);
        return interpolator.Interpolate(values, frameRate, gapFlags);
    }

    public static IEnumerable<FrameSegment> SmoothPoses(Vector2[] values, double frameRate, bool[] gapFlags)
    {
        var interpolator = new GapInterpolator<Vector2>(IsInvalid, Lerp);
        return interpolator.Interpolate(values, frameRate, gapFlags);
    }

    public static IEnumerable<FrameSegment> SmoothPoses(Vector4[] values, double frameRate, bool[] gapFlags)
    {
        var interpolator = new GapInterpolator<Vector4>(IsInvalid, Lerp);
        return interpolator.Interpolate(values, frameRate, gapFlags);
    }

    /// <summary>
    /// Quaternions use spherical interpolation, so blended rotations stay unit length instead of
    /// shrinking the way a straight linear mix would.
    /// </summary>
    public static IEnumerable<FrameSegment> SmoothPoses(Quaternion[] values, double frameRate, bool[] gapFlags)
    {
        var interpolator = new GapInterpolator<Quaternion>(IsInvalid, Slerp);
        return interpolator.Interpolate(values, frameRate, gapFlags);
    }

    static bool IsInvalid(ref Vector3 value)
    {
        return NumericsExtensions.IsNaN(value);
    }

    static bool IsInvalid(ref Vector2 value)
    {
        return NumericsExtensions.IsNaN(value);
    }

    static bool IsInvalid(ref Vector4 value)
    {
        return NumericsExtensions.IsNaN(value);
    }

    static bool IsInvalid(ref Quaternion value)
    {
        return NumericsExtensions.IsNaN(value);
    }

    /// <summary>
    /// With amount 0.25, from 0 and to 4 give 0.75·0 + 0.25·4 = 1.
    /// </summary>
    static Vector3 Lerp(Vector3 from, Vector3 to, float amount)
    {
        return (1f - amount) * from + amount * to;
    }

    static Vector2 Lerp(Vector2 from, Vector2 to, float amount)
    {
        return (1f - amount) * from + amount * to;
    }

    static Vector4 Lerp(Vector4 from, Vector4 to, float amount)
    {
        return (1f - amount) * from + amount * to;
    }

    static Quaternion Slerp(Quaternion from, Quaternion to, float amount)
    {
        return Quaternion.Slerp(from, to, amount);
    }

    /// <summary>
    /// Session view that exposes only the given motion sources, with CharacterCount following their
    /// number; every other member is forwarded to the parent session.
    /// </summary>
    sealed class SegmentMocapView : ITrackingSession
    {
        ITrackingSession parent;
        IMotionSource[] sources;

        public SegmentMocapView(ITrackingSession parentSession, IMotionSource[] characterSources)
        {
            parent = parentSession;
            sources = characterSources;
        }

        IMotionSource[] ITrackingSession.ICharacterMocaps
        {
            get
            {
                return sources;
            }
        }

        TrackingOptions ITrackingSession.TrackingOptions
        {
            get
            {
                return parent.TrackingOptions;
            }
        }

        int ITrackingSession.CharacterCount
        {
            get
            {
                return sources.Length;
            }
        }

        App.Views.JointLimits.JointLimitsType ITrackingSession.JointLimitsTypeAsEnum
        {
            get
            {
                return parent.JointLimitsTypeAsEnum;
            }
        }

        int ITrackingSession.GetCurrentFrameIndex()
        {
            return parent.GetCurrentFrameIndex();
        }

        PoseStore ITrackingSession.CurrentMocapFrame
        {
            get
            {
                return parent.CurrentMocapFrame;
            }
        }

        int ITrackingSession.TrajectoryFilterPasses
        {
            get
            {
                return parent.TrajectoryFilterPasses;
            }
        }

        bool ITrackingSession.HasDepth
        {
            get
            {
                return parent.HasDepth;
            }
        }
    }

    /// <summary>
    /// Only BeginFrame and EndFrame belong to the window. GetFrames and every edit return or act on
    /// the wrapped source, so frame indices stay absolute and changes reach the source.
    /// </summary>
    sealed class FrameWindowCharacter : IMotionSource
    {
        IMotionSource source;
        int beginFrame;
        int endFrame;

        public FrameWindowCharacter(IMotionSource source)
        {
            this.source = source;
            BeginFrame = source.BeginFrame;
            EndFrame = source.EndFrame;
        }

        public Character3D GetCharacter()
        {
            return source.GetCharacter();
        }

        public IReadOnlyList<PoseStore> GetFrames()
        {
            return source.GetFrames();
        }

        public int BeginFrame
        {
            get
            {
                return beginFrame;
            }

            set
            {
                beginFrame = value;
            }
        }

        public int EndFrame
        {
            get
            {
                return endFrame;
            }

            set
            {
                endFrame = value;
            }
        }

        public double GetFrameRate()
        {
            return source.GetFrameRate();
        }

        public JitterRemovalOptions GetJitterOptions()
        {
            return source.GetJitterOptions();
        }

        public void Splice(int frame, SplineBase spline, int begin, int end)
        {
            source.Splice(frame, spline, begin, end);
        }

        public void Trim(SplineBase spline, int begin, int end)
        {
            source.Trim(spline, begin, end);
        }

        public bool IsRangeValid(int begin, int end)
        {
            return source.IsRangeValid(begin, end);
        }
    }

    sealed class GapInterpolator<T> where T : struct
    {
        /// <summary>
        /// The delegates passed in return true for a missing value.
        /// </summary>
        public delegate bool ValidityTest(ref T value);

        ValidityTest isInvalid;
        Func<T, T, float, T> interpolate;

        public GapInterpolator(ValidityTest isInvalid, Func<T, T, float, T> interpolate)
        {
            this.isInvalid = isInvalid;
            this.interpolate = interpolate;
        }

        /// <summary>
        /// Calls FindSegment repeatedly and keeps a segment only when End − Begin exceeds 1, so
        /// 5..7 is kept and 5..6 is dropped; each new search begins just after breakFrame.
        /// </summary>
        public IEnumerable<FrameSegment> Interpolate(T[] values, double frameRate, bool[] gapFlags)
        {
            List<FrameSegment> segments = new List<FrameSegment>();
            int start = 0;
            while (true)
            {
                FrameSegment segment;
                int? breakFrame;
                bool reachedEnd = FindSegment(values, gapFlags, frameRate, start, out segment, out breakFrame);
                if (segment.EndFrame2 - segment.BeginFrame2 > 1)
                {
                    segments.Add(segment);
                }
                if (!reachedEnd && (breakFrame.Value < (values.Length - 1)))
                {
                    start = breakFrame.Value + 1;
                }
                else
                {
                    break;
                }
            }
            return segments;
        }

        /// <summary>
        /// Unlike FillGaps, the tolerated gap here depends on gapFlags: each flagged missing frame
        /// raises it by one, up to maxGap.
        /// </summary>
        bool FindSegment(T[] values, bool[] gapFlags, double frameRate, int start, out FrameSegment segment, out int? breakFrame)
        {
            int frame, previousFrame, first, searchEnd, searchFrame, last, lastValid, scanFrame, fillFrame, copyFrame, allowedGap, checkFrame;
            int maxGap = (int)Math.Round(0.33 * frameRate);
            breakFrame = default(int? );
            segment.BeginFrame2 = start;
            first = start;
            last = values.Length - 1;
            lastValid = start;
            T startValue;
            float fraction;
            T interpolated;
            if (isInvalid(ref values[start]))
            {
                int? firstValid;
                firstValid = default(int? );
                // The search covers the frame one past first and searchEnd grows only over flagged
                // frames, so the search for a leading valid value follows a run of flagged frames.
                searchEnd = Math.Min(first + 2, values.Length);
                for (searchFrame = first + 1; searchFrame < searchEnd; searchFrame++)
                {
                    if (!isInvalid(ref values[searchFrame]))
                    {
                        firstValid = new int?(searchFrame);
                        break;
                    }
                    else if ((searchEnd < values.Length) && gapFlags[searchFrame])
                    {
                        searchEnd++;
                        if ((searchEnd - first) > maxGap)
                        {
                            break;
                        }
                    }
                }
                if (firstValid.HasValue)
                {
                    for (copyFrame = firstValid.Value; copyFrame >= first; copyFrame--)
                    {
                        values[copyFrame] = values[firstValid.Value];
                    }
                }
                else
                {
                    // With nothing valid close enough to start, the segment is empty and
                    // breakFrame lands just before the next valid value beyond the search, so
                    // Interpolate resumes on it; if there is no such value, the whole array is
                    // done.
                    segment.EndFrame2 = first - 1;
                    for (scanFrame = searchEnd; scanFrame < values.Length; scanFrame++)
                    {
                        if (!isInvalid(ref values[scanFrame]))
                        {
                            breakFrame = new int?(scanFrame - 1);
                            return false;
                        }
                    }
                    return true;
                }
            }
            for (frame = first + 1; frame <= last; frame++)
            {
                previousFrame = frame - 1;
                // One missing frame is always allowed. For example, with previousFrame 10 and
                // frames 11 and 12 missing, one flag among them raises allowedGap to 2 and both
                // are filled; with no flag the segment breaks.
                allowedGap = 1;
                int? nextValid;
                nextValid = default(int? );
                for (; frame <= last; frame++)
                {
                    if (!isInvalid(ref values[frame]))
                    {
                        nextValid = new int?(frame);
                        break;
                    }
                    else if (gapFlags[frame] && (allowedGap < maxGap))
                    {
                        allowedGap++;
                    }
                }
                if ((frame - previousFrame) > 1)
                {
                    // Compares the number of missing frames with the allowance, and on a break
                    // ends the segment at previousFrame. If the run stopped on a valid frame, the
                    // check below finds it at once and the next search starts there; if it ran off
                    // the array, the loop is skipped and true ends the scan.
                    if ((frame - previousFrame - 1) > allowedGap)
                    {
                        breakFrame = new int?(frame - 1);
                        segment.EndFrame2 = previousFrame;
                        checkFrame = frame;
                        while (checkFrame < values.Length)
                        {
                            if (!isInvalid(ref values[checkFrame]))
                            {
                                breakFrame = new int?(checkFrame - 1);
                                return false;
                            }
                            frame++;
                        }
                        return true;
                    }
                    else if (isInvalid(ref values[lastValid]))
                    {
                        breakFrame = new int?(frame - 1);
                        segment.EndFrame2 = previousFrame;
                        return false;
                    }
                    startValue = values[lastValid];
                    T? endValue;
                    endValue = default(T? );
                    if ((frame <= last) && !isInvalid(ref values[nextValid.Value]))
                    {
                        endValue = new T?(values[nextValid.Value]);
                    }
                    // A trailing run with no later value is filled from the last valid value, so
                    // those frames repeat it.
                    if (!endValue.HasValue)
                    {
                        if (!isInvalid(ref values[lastValid]))
                        {
                            endValue = new T?(values[lastValid]);
                        }
                        else
                        {
                            breakFrame = new int?(frame - 1);
                            segment.EndFrame2 = previousFrame;
                            return true;
                        }
                    }
                    // Between valid values at 10 and 13, frames 11 and 12 get fractions 1/3 and
                    // 2/3.
                    for (fillFrame = previousFrame + 1; fillFrame < frame; fillFrame++)
                    {
                        fraction = (fillFrame - previousFrame) / ((float)(frame - previousFrame));
                        interpolated = interpolate(startValue, endValue.Value, fraction);
                        values[fillFrame] = interpolated;
                    }
                }
                if (frame <= last)
                {
                    lastValid = frame;
                }
            }

            segment.EndFrame2 = last;
            return true;
        }
    }
}
