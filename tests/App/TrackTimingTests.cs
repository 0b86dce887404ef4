using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using ellaZa.Format;

namespace Tests.App
{
    /// <summary>
    /// Which keyframe of a recording's track carries its frame times (TimingExtensions), and the
    /// checkpoint writer's refusal to open a block before its header; the player stepping through a
    /// recording with a read-ahead offset.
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

        /// <summary>A recording of ten valid frames and no streams.</summary>
        private sealed class Frames : IFrameSequence, IResultInfo
        {
            public ITimelineTrack GetTrack() => new Track();
            public ISceneGroup GetGroup() => null;
            public int GetFrameCount() => 10;
            public System.DateTime GetTimestamp() => default(System.DateTime);
            public IResultInfo CurrentFrame => this;
            public bool TrySeek(int frameIndex) => true;
            public bool MoveNext() => false;
            public bool IsAtEnd() => false;
            public void Dispose() { }
            public bool IsValid => true;
            public int GetCount() => 0;
            public byte[] GetData() => null;
            public IOException GetError() => null;
            public void GetIndexRange(int begin, int end, out int first, out int last) { first = last = 0; }
            public System.TimeSpan? GetDelay(int first, int second) => null;
        }

        [Fact]
        public void PlayerWithAReadAheadOffsetStepsOnWithoutASeekRequest()
        {
            using (var player = new SoundPlayer(new Frames(), null))
            {
                player.SetSeekOffset(1);
                player.SetFrame(1);
                // Frame 2 was queued for the seeker but never signalled: the step gives up waiting after about 1 s.
                Assert.True(Task.Run(() => player.SetFrame(2)).Wait(System.TimeSpan.FromSeconds(10)));
                Assert.Equal(2, player.GetCurrentFrame());
            }
        }

        [Fact]
        public void CheckpointWriterRefusesABlockBeforeTheHeader()
        {
            var writer = new CheckpointWriter(new MemoryStream());
            Assert.Throws<System.InvalidOperationException>(() => writer.BeginBlock());
        }
    }
}
