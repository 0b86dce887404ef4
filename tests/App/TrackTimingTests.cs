using System.Collections.Generic;
using System.IO;
using Xunit;
using ellaZa.Format;

namespace Tests.App
{
    /// <summary>
    /// Which keyframe of a recording's track carries its frame times (TimingExtensions), and the
    /// checkpoint writer's refusal to open a block before its header.
    /// </summary>
    public class TrackTimingTests
    {
        private static RecordSet Set(TrackKind kind, int streams)
        {
            var set = new RecordSet();
            set.SetKind(kind);
            for (int i = 0; i < streams; i++)
                set.entries.Add(new VersionedRecord());
            return set;
        }

        /// <summary>A track holding only keyframes (ProfileRecord reads the Windows user, which Mono lacks).</summary>
        private sealed class Track : ITimelineTrack
        {
            public readonly List<ISkeletonPackage> Keyframes = new List<ISkeletonPackage>();
            public FrameKind GetSettings() => default(FrameKind);
            public double GetOffset() => 30;
            public string GetLabel() => null;
            public IReadOnlyList<double?> GetSamples() => new double?[0];
            public IReadOnlyList<ISkeletonPackage> GetKeyframes() => Keyframes;
            public byte[] GetPayload() => null;
        }

        [Fact]
        public void DepthTrackIsPreferredAndColourIsTheFallback()
        {
            var track = new Track();
            track.Keyframes.Add(Set(TrackKind.Sound, 1));
            track.Keyframes.Add(Set(TrackKind.Color, 3));
            Assert.Equal(1, track.FindFirstTrackIndex());
            Assert.Equal(3, track.GetFirstTrackCount());

            track.Keyframes.Add(Set(TrackKind.Depth, 2));
            Assert.Equal(2, track.FindFirstTrackIndex());
            Assert.Equal(2, track.GetFirstTrackCount());

            var soundOnly = new Track();
            soundOnly.Keyframes.Add(Set(TrackKind.Sound, 1));
            Assert.Equal(-1, soundOnly.FindFirstTrackIndex());
            Assert.Equal(0, soundOnly.GetFirstTrackCount());
        }

        [Fact]
        public void CheckpointWriterRefusesABlockBeforeTheHeader()
        {
            var writer = new CheckpointWriter(new MemoryStream());
            Assert.Throws<System.InvalidOperationException>(() => writer.BeginBlock());
        }
    }
}
