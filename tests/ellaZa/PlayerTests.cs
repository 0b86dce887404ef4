using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using cytaRia.Imaging;
using ellaZa;
using ellaZa.Background;
using ellaZa.Codecs.ImageLike;
using ellaZa.Player;
using Xunit;
using zalleLixMath;

namespace Tests.ellaZa
{
    public class PlayerTests
    {
        sealed class DecodedRenderer : IDecodedRenderer
        {
            readonly List<byte[]> frames = new List<byte[]>();

            public void Render(IDecodedFrameData frameData)
            {
                frameData.AccessBits(bits => { lock (frames) frames.Add((byte[])bits.Clone()); });
            }

            public byte[] Last { get { lock (frames) return frames.Last(); } }
        }

        sealed class ImageRenderer : IImageRenderer
        {
            public BitmapInfo Info;
            public byte[] Bits;

            public void Render(IProducedImage image)
            {
                Info = image.Info;
                image.AccessBits(bits => Bits = (byte[])bits.Clone());
            }
        }

        sealed class GyroRenderer : IGyroRenderer
        {
            public Quaternion Last;

            public void Render(Quaternion orientation)
            {
                Last = orientation;
            }
        }

        /// <summary> Takes every portion at once, so the sound never lags behind the frames. </summary>
        sealed class SoundEngine : ISoundPlaybackEngine
        {
            public readonly List<byte> Played = new List<byte>();
            public bool IsRunning;
            public double Volume { get; set; }
            public void AddDataPortion(byte[] data, int offset, int count) { lock (Played) Played.AddRange(data.Skip(offset).Take(count)); }
            public void Run() { IsRunning = true; }
            public void Dispose() { }
            public int MaxBufferSizeInBytes { get { return 0; } }
            public double MaxBufferSizeInSeconds { get { return 0; } }
            public int UsedBufferSizeInBytes { get { return 0; } }
            public double UsedBufferSizeInSeconds { get { return 0; } }
            public double LatencyInSeconds { get { return 0; } }
            public int RateInBytesPerSecond { get { return 200; } }
            public long CurrentPositionInBytes { get { return 0; } }
            public double CurrentPositionInSeconds { get { return 0; } }
            public long TotalReadInBytes { get { lock (Played) return Played.Count; } }
            public double TotalReadInSeconds { get { return TotalReadInBytes / (double)RateInBytesPerSecond; } }
        }

        sealed class SoundProvider : ISoundPlaybackProvider
        {
            public SoundEngine Forward;

            public ISoundPlaybackEngine CreateEngineForward(int frequencyHz, int bytesPerChannel, int channels)
            {
                Assert.Equal(new[] { 100, 2, 1 }, new[] { frequencyHz, bytesPerChannel, channels });
                return Forward = new SoundEngine();
            }

            public ISoundPlaybackEngine CreateEngineBackward(int frequencyHz, int bytesPerChannel, int channels)
            {
                return new SoundEngine();
            }
        }

        [Fact]
        public void Player_RendersTheCurrentFrameOnEachChannelAndSeeks()
        {
            using (var player = new Player(new VideoReader(Recording.Write(5))))
            {
                // The sound track is played, not rendered, so only the bitmap and gyro items get channels.
                Assert.Equal(2, player.Channels.Count);
                Assert.Equal(TimeSpan.FromSeconds(4 / 30.0), player.Duration);
                var video = (VideoChannel)player.Channels[0];
                var decoded = new DecodedRenderer();
                var gyro = new GyroRenderer();
                video.Renderer = decoded;
                player.Channels[1].Renderer = gyro;
                Assert.Equal(Recording.BitmapFrame(0), decoded.Last);
                Assert.Equal(Recording.Rotation(0), gyro.Last);

                player.FrameIndex = 3;
                Assert.Equal(Recording.BitmapFrame(3), decoded.Last);
                Assert.Equal(Recording.Rotation(3), gyro.Last);

                player.Position = TimeSpan.FromSeconds(1.5 / 30);
                Assert.Equal(1, player.FrameIndex);
                Assert.Equal(Recording.BitmapFrame(1), decoded.Last);

                var image = new ImageRenderer();
                video.Renderer = image;
                Assert.Equal(BitmapFormat.Bgr32, image.Info.Format);
                var bgr24 = Recording.BitmapFrame(1);
                var bgr32 = Enumerable.Range(0, bgr24.Length / 3).SelectMany(i => new[] { bgr24[3 * i], bgr24[3 * i + 1], bgr24[3 * i + 2], (byte)255 });
                Assert.Equal(bgr32, image.Bits);

                Assert.Throws<ArgumentOutOfRangeException>(() => video.Renderer = gyro);
            }
        }

        [Fact]
        public void Player_PlaysForwardWithSoundThenBackward()
        {
            var sound = new SoundProvider();
            using (var player = new Player(new VideoReader(Recording.Write(6)), null, sound))
            {
                var decoded = new DecodedRenderer();
                player.Channels[0].Renderer = decoded;
                player.CanDropFrames = false;
                var shown = new List<int>();
                player.FrameIndexChanged += (s, e) => { lock (shown) shown.Add(player.FrameIndex); };
                var paused = new ManualResetEventSlim();
                player.StateChanged += (s, e) => { if (player.State == PlayerState.Paused) paused.Set(); };

                Assert.True(player.IsSoundAvailable);
                player.PlayForward();
                Assert.True(paused.Wait(10000));
                Assert.Equal(5, player.FrameIndex);
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, shown);
                Assert.Equal(Recording.BitmapFrame(5), decoded.Last);
                Assert.True(sound.Forward.IsRunning);
                Assert.Equal(Enumerable.Range(1, 5).SelectMany(Recording.SoundFrame), sound.Forward.Played);

                paused.Reset();
                shown.Clear();
                player.PlayBackward();
                Assert.True(paused.Wait(10000));
                Assert.Equal(new[] { 4, 3, 2, 1, 0 }, shown);
                Assert.Equal(Recording.BitmapFrame(0), decoded.Last);
            }
        }

        [Fact]
        public void Player_HidesTheBackgroundOfWholeFrames()
        {
            // The first frame is the background itself.
            var background = Recording.BitmapFrame(0);
            using (var player = new Player(new VideoReader(Recording.Write(2, new BackgroundData(background, background)))))
            {
                var decoded = new DecodedRenderer();
                player.Channels[0].Renderer = decoded;
                Assert.Equal(background, decoded.Last);

                player.HideBackground = true;
                var marker = new[] { BitmapBackgroundSubtractor.BACKGROUND_B, BitmapBackgroundSubtractor.BACKGROUND_G, BitmapBackgroundSubtractor.BACKGROUND_R };
                Assert.Equal(Enumerable.Repeat(marker, 8).SelectMany(p => p), decoded.Last);

                player.HideBackground = false;
                Assert.Equal(background, decoded.Last);
            }
        }
    }
}
