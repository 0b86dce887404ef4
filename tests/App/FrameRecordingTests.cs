using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using zalleLixSkeletonModels;

namespace Tests.App
{
    /// <summary>
    /// Depth recordings written by FrameWriter and read back through the program's frame readers.
    /// Colour frames through their block codec (FrameCodec: as they are, or LZ4) and the codec registry.
    /// </summary>
    public class FrameRecordingTests
    {
        private static SessionInfo MakeInfo(string label)
        {
            var camera = new CalibrationState();
            camera.SetWidth(20);
            camera.SetHeight(20);
            camera.SetLabel(label);
            camera.SetSkeletonModel(SkeletonModel.FullBody);
            var info = new SessionInfo();
            info.SetFirstIndex(1);
            info.SetSegments(new[] { camera });
            return info;
        }

        private static FloatQuad[] MakePoints(int count, float z)
        {
            var points = new FloatQuad[count];
            for (int i = 0; i < count; i++)
                points[i] = new FloatQuad { X = i, Y = -i, Z = z, W = 1 };
            return points;
        }

        /// <summary>
        /// Writes one recording whose frames carry the given times; each frame holds count points
        /// (300 points make a record past 4 KB, which the writer gzips) and an empty skeleton record.
        /// </summary>
        private static byte[] Record(SessionInfo info, double[] seconds, int count)
        {
            var output = new MemoryStream();
            using (var writer = new FrameWriter(output, info))
            {
                var frame = new SkeletonFrameBuffer(info);
                for (int i = 0; i < seconds.Length; i++)
                {
                    frame.timestamps[0] = TimeSpan.FromSeconds(seconds[i]);
                    frame.kinectFrames.SetSegment(0, MakePoints(count, (float)seconds[i]));
                    frame.binaryFrames.SetSegment(0, BitConverter.GetBytes(0));
                    frame.IsValid = true;
                    writer.WriteFrame(frame);
                }
            }
            return output.ToArray();
        }

        [Fact]
        public async Task RecordingReadsBackFrameByFrame()
        {
            byte[] data = Record(MakeInfo("front"), new[] { 0.0, 0.5 }, 300);

            using (var reader = new FrameStreamReader(new MemoryStream(data)))
            {
                Assert.Equal("front", reader.GetData().GetSegments()[0].GetLabel());

                Assert.True(await reader.ReadNextAsync(CancellationToken.None));
                var points = reader.CurrentFrame.kinectFrames[0];
                Assert.Equal(300, points.Length());
                Assert.Equal(299f, points[299].X);
                Assert.Equal(TimeSpan.Zero, reader.CurrentFrame.timestamps[0]);
                Assert.NotNull(reader.CurrentFrame.ReadFrame(0, SkeletonModel.FullBody));

                Assert.True(await reader.ReadNextAsync(CancellationToken.None));
                Assert.Equal(TimeSpan.FromSeconds(0.5), reader.CurrentFrame.timestamps[0]);
                Assert.Equal(0.5f, reader.CurrentFrame.kinectFrames[0][0].Z);

                Assert.False(await reader.ReadNextAsync(CancellationToken.None));
                Assert.Null(reader.GetError());
            }
        }

        [Fact]
        public void RecordingOfAnInactiveSessionKeepsItsEndpoint()
        {
            var info = MakeInfo("front");
            info.SetRemoteEndPoint(new IPEndPoint(IPAddress.Loopback, 5000));
            byte[] data = Record(info, new[] { 0.0 }, 3);

            using (var reader = new FrameStreamReader(new MemoryStream(data)))
            {
                Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5000), reader.GetData().GetRemoteEndPoint());
            }
        }

        [Fact]
        public async Task FramesOfSeveralSourcesMergeInSourceOrder()
        {
            // Source b starts with a frame 1.5 s older than a's, past the 1 s tolerance, so it is
            // skipped and the merged frames pair 2.0 with 2.0 and 2.5 with 2.5.
            byte[] a = Record(MakeInfo("a"), new[] { 2.0, 2.5 }, 3);
            byte[] b = Record(MakeInfo("b"), new[] { 0.5, 2.0, 2.5 }, 5);

            var readers = new[] { new FrameStreamReader(new MemoryStream(a)), new FrameStreamReader(new MemoryStream(b)) };
            using (var reader = new CompositeFrameReader(readers, 1.0))
            {
                Assert.Equal(2, reader.GetData().GetFirstIndex());
                Assert.Equal("b", reader.GetData().GetSegments()[1].GetLabel());

                Assert.True(await reader.ReadNextAsync(CancellationToken.None));
                SkeletonFrameBuffer frame = reader.CurrentFrame;
                Assert.Equal(TimeSpan.FromSeconds(2.0), frame.timestamps[0]);
                Assert.Equal(TimeSpan.FromSeconds(2.0), frame.timestamps[1]);
                Assert.Equal(3, frame.kinectFrames[0].Length());
                Assert.Equal(5, frame.kinectFrames[1].Length());
                Assert.Equal(4f, frame.kinectFrames[1][4].X);
                Assert.Equal(2f, frame.kinectFrames[1][4].Z);
                Assert.NotNull(frame.ReadFrame(1, SkeletonModel.FullBody));

                Assert.True(await reader.ReadNextAsync(CancellationToken.None));
                Assert.Equal(2.5f, reader.CurrentFrame.kinectFrames[0][0].Z);
                Assert.Equal(2.5f, reader.CurrentFrame.kinectFrames[1][0].Z);

                Assert.False(await reader.ReadNextAsync(CancellationToken.None));
            }
        }

        [Fact]
        public async Task FrameOfAnotherCameraCountIsReportedAsReadError()
        {
            // The session says one camera, the frame holds two: the reader rejects it and reports
            // the failure instead of throwing.
            var output = new MemoryStream();
            using (var writer = new FrameWriter(output, MakeInfo("front")))
            {
                var frame = new SkeletonFrameBuffer(2, 10, 10);
                frame.IsValid = true;
                writer.WriteFrame(frame);
            }

            using (var reader = new FrameStreamReader(new MemoryStream(output.ToArray())))
            {
                Assert.False(await reader.ReadNextAsync(CancellationToken.None));
                Assert.IsType<CalibrationFormatException>(reader.GetError());
                Assert.False(reader.CurrentFrame.IsValid);
            }
        }
    

        [Fact]
        public async Task LastFrameIsWrittenWhenTheWriterIsDisposedAtOnce()
        {
            var output = new SlowStream();
            using (var writer = new FrameWriter(output, MakeInfo("front")))
            {
                var frame = new SkeletonFrameBuffer(MakeInfo("front"));
                frame.kinectFrames.SetSegment(0, MakePoints(3, 1f));
                frame.binaryFrames.SetSegment(0, BitConverter.GetBytes(0));
                frame.IsValid = true;
                writer.WriteFrame(frame);
            }

            using (var reader = new FrameStreamReader(new MemoryStream(output.ToArray())))
            {
                Assert.True(await reader.ReadNextAsync(CancellationToken.None));
                Assert.Equal(3, reader.CurrentFrame.kinectFrames[0].Length());
            }
        }

        // A destination whose writes take a moment, as a file or network stream's do.
        private sealed class SlowStream : MemoryStream
        {
            public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
            {
                await Task.Delay(50, token);
                Write(buffer, offset, count);
            }
        }

        // A source that is connected but sends nothing: a read ends only when it is cancelled.
        private sealed class SilentStream : MemoryStream
        {
            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
            {
                await Task.Delay(Timeout.Infinite, token);
                return 0;
            }
        }

        [Fact]
        public void SourceThatSendsNothingFailsAfterTheTimeout()
        {
            var open = Task.Run(() => new FrameStreamReader(new SilentStream(), 0.1));

            Assert.Same(open, Task.WhenAny(open, Task.Delay(TimeSpan.FromSeconds(10))).Result);
            var e = Assert.Throws<AggregateException>(() => open.GetAwaiter().GetResult());
            Assert.IsAssignableFrom<OperationCanceledException>(e.InnerException);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ColourFramesAreReadBackThroughTheCodecRegistry(bool compress)
        {
            // A 4x2 Bgr24 colour stream as FrameCodec writes it (stream info, footer, one frame),
            // opened as the player opens it: CodecRegistry picks FrameDecoderPipeline by codec id.
            var descriptor = new ImageDescriptor();
            descriptor.SetOffsetX(4);
            descriptor.SetOffsetY(2);
            descriptor.SetFormat(global::cytaRia.Imaging.BitmapFormat.Bgr24);
            var writer = new FrameCodec(compress, descriptor);
            var pixels = new byte[24];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (byte)(i % 5);
            var stored = new byte[100];
            int length = writer.Decode(pixels, pixels.Length, stored);

            var codec = (FrameDecoderPipeline)new CodecRegistry().Create(writer.GetStreamInfo(), writer.GetFooter());
            var decoded = new byte[codec.GetFrameCount()];

            Assert.Equal(4, codec.GetWidth());
            Assert.Equal(2, codec.GetHeight());
            Assert.Equal(pixels.Length, codec.Decode(stored, 0, length, decoded));
            Assert.Equal(pixels, decoded);
        }

        [Fact]
        public void DepthFramesAreReadBackThroughTheCodecRegistry()
        {
            // A 4x2 background-subtracted depth stream as DepthFrameCompressor writes it (LZ4 frame
            // and LZ4 backgrounds in the stream info), opened through CodecRegistry's FrameDecoder.
            var calibration = new DepthCalibrationData();
            calibration.SetOffsetX(4);
            calibration.SetOffsetY(2);
            var background = new byte[16];
            for (int i = 0; i < background.Length; i++)
                background[i] = (byte)(i * 3);
            calibration.Background = new BytePairKey(background, null);
            var writer = new DepthFrameCompressor(true, calibration);
            var depth = new byte[16];
            for (int i = 0; i < depth.Length; i++)
                depth[i] = (byte)(i % 3);
            var stored = new byte[64];
            int length = writer.Decode(depth, depth.Length, stored);

            var codec = (FrameDecoder)new CodecRegistry().Create(writer.GetStreamInfo(), writer.GetFooter());
            var decoded = new byte[codec.GetFrameCount()];

            Assert.True(codec.IsReady());
            Assert.Equal(background, codec.Background.primaryKey);
            Assert.Null(codec.Background.secondaryKey);
            Assert.Equal(depth.Length, codec.Decode(stored, 0, length, decoded));
            Assert.Equal(depth, decoded);
        }
    }
}
