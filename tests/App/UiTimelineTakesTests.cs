using System;
using evveTix.CharacterAnimation;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Takes and the region of interest as clips on a timeline track: the I/O shortcuts set a
    /// clip's begin and end frame, the track supplies the frame length and the bound.
    /// </summary>
    public class UiTimelineTakesTests
    {
        private static readonly TimeSpan Frame = TimeSpan.FromTicks(1000);

        private static TimelineTrack TrackOf(int frames, params TimelineClip[] clips)
        {
            var track = new TimelineTrack { TimePerFrame = Frame, Duration = TimeSpan.FromTicks(Frame.Ticks * frames) };
            foreach (var clip in clips) track.Add(clip);
            return track;
        }

        [Fact]
        public void RegionOfInterest_TakesBeginAndEndFramesAndIsFoundOnItsTrack()
        {
            var roi = new TimelineClip();
            var track = TrackOf(100, roi);

            roi.SetEndFrame(20);
            roi.SetBeginFrame(10);

            Assert.Equal(10, roi.BeginFrame);
            Assert.Equal(20, roi.EndFrame);
            Assert.Equal(11, roi.FramesCount);
            Assert.Same(roi, track.GetAt(15));
            Assert.Null(track.GetAt(21));
        }

        [Fact]
        public void BeginPastTheEnd_MovesTheTakeAndCutsItAtTheTrackEnd()
        {
            var take = new TimelineClip();
            TrackOf(100, take);
            take.SetEndFrame(30);
            take.SetBeginFrame(10);

            take.SetBeginFrame(90);

            Assert.Equal(90, take.BeginFrame);
            Assert.Equal(100, take.EndFrame);
        }

        [Fact]
        public void EndBeforeTheBegin_MovesTheTakeLeftWithoutGoingBelowZero()
        {
            var take = new TimelineClip();
            TrackOf(100, take);
            take.SetEndFrame(60);
            take.SetBeginFrame(50);

            take.SetEndFrame(30);
            Assert.Equal(20, take.BeginFrame);
            Assert.Equal(30, take.EndFrame);

            take.SetEndFrame(4);
            Assert.Equal(0, take.BeginFrame);
            Assert.Equal(4, take.EndFrame);
        }

        [Fact]
        public void TrackFrameLength_IsPushedToItsTakes()
        {
            var take = new TimelineClip();
            var track = TrackOf(100, take);
            take.SetEndFrame(20);
            take.SetBeginFrame(10);

            track.TimePerFrame = TimeSpan.FromTicks(Frame.Ticks * 2);

            Assert.Equal(5, take.BeginFrame);
            Assert.Equal(10, take.EndFrame);
            Assert.Equal(50, track.FramesCount);
        }

        [Fact]
        public void RemovedTake_LeavesItsTrackAndItsCallbacks()
        {
            var take = new TimelineClip();
            var track = TrackOf(100, take);
            Assert.Same(track, take.Parent);
            Assert.NotNull(take.CallbackForSnap);

            track.Remove(take);

            Assert.Null(take.Parent);
            Assert.Null(take.CallbackForSnap);
            Assert.Null(take.CallbackForCurrentFrame);
        }
    }
}
