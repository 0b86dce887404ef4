/*
 * Holds a character's appearance, two hand timeline tracks and a list of per-frame poses. Next to
 * the poses is an optional parallel list of per-camera time spans for each frame. Removing,
 * clearing and inserting frames keep that list aligned by index when it exists. SetFrames discards
 * it, so SetFramesTimeSpans has to be called afterwards. The frame list must be set before any
 * per-frame method is used.
 */
namespace evveTix.MotionCapture.Persistence
{
    #region Using Directives
    using evveTix.CharacterAnimation;
    using System;
    using System.Collections.Generic;
    #endregion

    public class CharacterHeader
    {
        public ActorAppearance Appearance;
        public TimelineTrack RHandTrack, LHandTrack;

        List<PoseStore> frames;
        /// <summary>
        /// Returns the stored list itself, read-only, so later edits show through it.
        /// </summary>
        public IReadOnlyList<PoseStore> Frames { get { return frames; } }
        public void SetFrames(List<PoseStore> frames) { this.frames = frames; framesTimeSpans = null; }
        public void SetFrame(int frameIndex, PoseStore frame)
        {
            frames[frameIndex] = frame;
        }
        /// <summary>
        /// No time spans are added here. A caller keeping both lists must also call
        /// AddFrameTimeSpans, or the indexes go out of step.
        /// </summary>
        public void AddFrame(PoseStore frame) { frames.Add(frame); }
        public void RemoveFrame(int frameIndex) { frames.RemoveAt(frameIndex); if (framesTimeSpans != null) framesTimeSpans.RemoveAt(frameIndex); }
        public void ClearFrames() { frames.Clear(); if (framesTimeSpans != null) framesTimeSpans.Clear(); }
        public void InsertFrameAt(int frameIndex, PoseStore frame, TimeSpan[] timeSpans)
        {
            frames.Insert(frameIndex, frame);
            if (framesTimeSpans != null)
                framesTimeSpans.Insert(frameIndex, timeSpans);
        }

        List<TimeSpan[]> framesTimeSpans;
        /// <summary>
        /// Null until SetFramesTimeSpans is called. After SetFrames it is null again.
        /// </summary>
        public IReadOnlyList<TimeSpan[]> FramesTimeSpans { get { return framesTimeSpans; } }
        public void SetFramesTimeSpans(List<TimeSpan[]> timeSpans) { framesTimeSpans = timeSpans; }
        public void SetFrameTimeSpans(int frameIndex, TimeSpan[] timeSpansPerCamera) { framesTimeSpans[frameIndex] = timeSpansPerCamera; }
        /// <summary>
        /// Copies the array, so the caller may reuse it. SetFrameTimeSpans and InsertFrameAt store
        /// the array they receive without copying it.
        /// </summary>
        public void AddFrameTimeSpans(TimeSpan[] timeSpansPerCamera) { var copy = new TimeSpan[timeSpansPerCamera.Length]; Array.Copy(timeSpansPerCamera, copy, copy.Length); framesTimeSpans.Add(copy); }
    }
}
