using System;
using System.IO;
using System.Linq;
using cytaRia.Imaging;
using ellaZa;
using ellaZa.Codecs.Gyro;
using ellaZa.Codecs.ImageLike;
using ellaZa.Codecs.ImageLike.Color.Bitmap;
using ellaZa.Codecs.Sound;
using ellaZa.Format;
using Xunit;
using zalleLixMath;

namespace Tests.ellaZa
{
    /// <summary>
    /// Writes small recordings with VideoWriter: a 4x2 Bgr24 bitmap track (frame i filled with
    /// 10 * i + byte index), a sound track and a gyro track, at 30 frames per second.
    /// </summary>
    internal static class Recording
    {
        public const int Width = 4, Height = 2;

        public static byte[] BitmapFrame(int index)
        {
            return Enumerable.Range(0, Width * Height * 3).Select(i => (byte)(10 * index + i)).ToArray();
        }

        public static byte[] SoundFrame(int index)
        {
            return Enumerable.Range(0, 8).Select(i => (byte)(100 + index + i)).ToArray();
        }

        public static Quaternion Rotation(int index)
        {
            return new Quaternion(1, 0.1 * index, 0.2, 0.3);
        }

        public static MemoryStream Write(int frameCount, BackgroundData background = default(BackgroundData))
        {
            var bitmapEncoder = new BitmapItemEncoder(false,
                new BitmapItemHeader { Width = Width, Height = Height, BitmapFormat = BitmapFormat.Bgr24, Background = background });
            var soundEncoder = new SoundItemEncoder(new SoundItemHeader { Channels = 1, FrequencyHz = 100, BytesPerChannel = 2 });
            var gyroEncoder = new GyroItemEncoder(new GyroItemHeader { IsCalibrated = true, MaxItemDataSizeInBytes = 100 });

            var header = new Header { Kind = VideoKind.General, FramesPerSecond = 30, AuthorSid = "S-1-5-21-1000" };
            header.CamerasHeightsInMeters.Add(1.25);
            header.CamerasHeightsInMeters.Add(null);
            var encoders = new EncodedItem[]
            {
                new EncodedItem(bitmapEncoder.EncodedHeader, bitmapEncoder.EncodedTail, TrackKind.Color),
                new EncodedItem(soundEncoder.EncodedHeader, soundEncoder.EncodedTail, TrackKind.Sound),
                new EncodedItem(gyroEncoder.EncodedHeader, gyroEncoder.EncodedTail, TrackKind.Gyro),
            };
            var tail = new Tail();
            foreach (var e in encoders)
            {
                var track = new TrackHeader { Kind = e.Kind };
                track.ItemHeaders.Add(e.Header);
                header.TrackHeaders.Add(track);
                var trackTail = new TrackTail();
                trackTail.ItemTails.Add(e.Tail);
                tail.TrackTails.Add(trackTail);
            }

            var stream = new MemoryStream();
            var writer = new VideoWriter(stream);
            writer.BeginVideo(header);
            var gyroWriter = new GyroBinaryWriter(4, 10);
            var buffer = new byte[1000];
            for (int i = 0; i < frameCount; i++)
            {
                Assert.Equal(i, writer.BeginFrame());
                var frame = BitmapFrame(i);
                WriteTrack(writer, 0, i, buffer, bitmapEncoder.EncodeItem(frame, frame.Length, buffer));
                var sound = SoundFrame(i);
                WriteTrack(writer, 1, i, buffer, soundEncoder.EncodeItem(sound, sound.Length, buffer));
                gyroWriter.SetRotationAndItsTimeStamp(Rotation(i), TimeSpan.FromMilliseconds(i));
                WriteTrack(writer, 2, i, buffer, gyroWriter.Flush(gyroEncoder, buffer));
                writer.EndFrame();
            }
            writer.EndVideo(tail);
            stream.Position = 0;
            return stream;
        }

        public static TimeSpan Timing(int frameIndex, int trackIndex)
        {
            return TimeSpan.FromMilliseconds(33 * frameIndex + trackIndex);
        }

        static void WriteTrack(VideoWriter writer, int trackIndex, int frameIndex, byte[] data, int length)
        {
            writer.BeginFrameTrack(trackIndex);
            writer.SetTiming(0, Timing(frameIndex, trackIndex));
            writer.WriteItem(0, data, 0, length);
            writer.EndFrameTrack();
        }

        sealed class EncodedItem
        {
            public readonly ItemHeader Header;
            public readonly ItemTail Tail;
            public readonly TrackKind Kind;

            public EncodedItem(ItemHeader header, ItemTail tail, TrackKind kind)
            {
                Header = header;
                Tail = tail;
                Kind = kind;
            }
        }
    }

    public class RecordingTests
    {
        [Fact]
        public void WrittenRecording_ReadsBackHeadersFramesInOrderAndSeeks()
        {
            var reader = new VideoReader(Recording.Write(5));

            Assert.Equal(5, reader.FrameCount);
            Assert.Equal(VideoKind.General, reader.Header.Kind);
            Assert.Equal(30, reader.Header.FramesPerSecond);
            Assert.Equal("S-1-5-21-1000", reader.Header.AuthorSid);
            Assert.Equal(new double?[] { 1.25, null }, reader.Header.CamerasHeightsInMeters);
            Assert.Equal(new[] { TrackKind.Color, TrackKind.Sound, TrackKind.Gyro }, reader.Header.TrackHeaders.Select(t => t.Kind).ToArray());
            Assert.Equal(3, reader.Tail.TrackTails.Count());

            var decoder = new BitmapItemDecoder(reader.Header.TrackHeaders.First().ItemHeaders.Single(), reader.Tail.TrackTails.First().ItemTails.Single());
            Assert.Equal(BitmapFormat.Bgr24, decoder.BitmapFormat);
            Assert.Equal(Recording.Width, decoder.ItemWidth);

            // In order, then backward, as seeking goes.
            foreach (var index in new[] { 0, 1, 2, 3, 4, 3, 0, 4 })
            {
                Assert.True(reader.Seek(index));
                var frame = reader.CurrentFrame;
                Assert.Equal(index, frame.Index);
                Assert.Equal(Recording.BitmapFrame(index), DecodeItem(decoder, frame, 0));
                int length, offset;
                frame.GetItemLengthAndOffset(1, 0, out length, out offset);
                Assert.Equal(Recording.SoundFrame(index), frame.Data.Skip(offset).Take(length));
                Assert.Equal(Recording.Timing(index, 1), frame.GetItemTimeSpan(1, 0));
            }
        }

        [Fact]
        public void TruncatedRecording_IsRejectedAsFileFormatError()
        {
            var bytes = Recording.Write(2).ToArray();
            var ex = Assert.Throws<global::ellaZa.FileFormatException>(() => new VideoReader(new MemoryStream(bytes, 0, bytes.Length - 1)));
            Assert.Equal("Invalid video file format", ex.Message);
        }

        [Fact]
        public void Writer_RefusesFrameWithMissingTrack()
        {
            var header = new Header { FramesPerSecond = 30, AuthorSid = "S-1-5-21-1000" };
            var track = new TrackHeader { Kind = TrackKind.Sound };
            track.ItemHeaders.Add(new SoundItemEncoder(new SoundItemHeader()).EncodedHeader);
            header.TrackHeaders.Add(track);
            var writer = new VideoWriter(new MemoryStream());
            writer.BeginVideo(header);
            writer.BeginFrame();
            Assert.Throws<InvalidOperationException>(() => writer.EndFrame());
        }

        [Fact]
        public void HeaderWithoutAuthorSid_IsWrittenAndReadsBackEmpty()
        {
            var stream = new MemoryStream();
            var writer = new VideoWriter(stream);
            writer.BeginVideo(new Header { FramesPerSecond = 30, AuthorSid = null });
            writer.EndVideo(new Tail());
            stream.Position = 0;
            Assert.Equal("", new VideoReader(stream).Header.AuthorSid);
        }

        [Fact]
        public void Writer_BeginsANewVideoAfterEndVideo()
        {
            var stream = new MemoryStream();
            var writer = new VideoWriter(stream);
            foreach (var frameCount in new[] { 2, 1 })
            {
                var header = new Header { FramesPerSecond = 30, AuthorSid = "S-1-5-21-1000" };
                var track = new TrackHeader { Kind = TrackKind.Sound };
                track.ItemHeaders.Add(new SoundItemEncoder(new SoundItemHeader()).EncodedHeader);
                header.TrackHeaders.Add(track);
                stream.SetLength(0);
                writer.BeginVideo(header);
                for (int i = 0; i < frameCount; i++)
                {
                    writer.BeginFrame();
                    writer.BeginFrameTrack(0);
                    writer.WriteItem(0, Recording.SoundFrame(i));
                    writer.EndFrameTrack();
                    writer.EndFrame();
                }
                writer.EndVideo(new Tail());
            }
            stream.Position = 0;
            var reader = new VideoReader(stream);
            Assert.Equal(1, reader.FrameCount);
            Assert.True(reader.Seek(0));
        }

        internal static byte[] DecodeItem(BitmapItemDecoder decoder, IVideoFrame frame, int trackIndex)
        {
            int length, offset;
            frame.GetItemLengthAndOffset(trackIndex, 0, out length, out offset);
            var output = new byte[decoder.ItemDataSizeInBytes];
            Assert.Equal(output.Length, decoder.DecodeItem(frame.Data, offset, length, output));
            return output;
        }
    }
}
