using System;
using System.IO;
using ellaZa.Format;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// A recording's track record (kind, codec stream infos) as the codecs describe it, written and
    /// read back through RecordSet.
    /// </summary>
    public class RecordingTrackTests
    {
        private static RecordSet TrackOf(TrackKind kind, VersionedRecord streamInfo)
        {
            var set = new RecordSet();
            set.SetKind(kind);
            set.entries.Add(streamInfo);
            return set;
        }

        [Fact]
        public void GyroTrack_RoundTripsWithItsCodecStreamInfo()
        {
            var codec = new GyroQuaternionCodec(new PersistentState());
            RecordSet written = TrackOf(codec.GetHeader(), codec.GetStreamInfo());

            var stream = new MemoryStream();
            ((ISerializable2)written).Write(new BinaryWriter(stream));
            stream.Position = 0;
            var read = new RecordSet();
            ((ISerializable2)read).Read(new BinaryReader(stream));

            Assert.Equal(TrackKind.Gyro, read.GetHeader());
            Assert.Equal(written, read);
        }

        [Fact]
        public void Track_RefusesAStreamInfoOfAnotherKindsCodec()
        {
            var sound = new UncompressedAudioCodec(new GridDimensions());
            RecordSet written = TrackOf(TrackKind.Gyro, sound.GetStreamInfo());

            Assert.Throws<ArgumentException>(() => ((ISerializable2)written).Write(new BinaryWriter(new MemoryStream())));
        }
    }
}
