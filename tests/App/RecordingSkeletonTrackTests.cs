using cytaRia.Imaging;
using ellaZa.Codecs;
using zalleLixSkeletonModels;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// A recorded skeleton track as SkeletonCodec writes it (stream info and footer) and as
    /// ArchiveEntry opens it again; and a depth layer shown through HeatmapPalette.
    /// </summary>
    public class RecordingSkeletonTrackTests
    {
        [Fact]
        public void SkeletonTrack_OpensWithItsModelCodecAndActorHeights()
        {
            var frame = new CodecFrame();
            frame.SetActorHeights(new[] { new ActorHeightData(1.8, 150) });
            var codec = new SkeletonCodec(new SkeletonModelRecord(SkeletonModel.FullBody), null);
            codec.SetFrame(frame);

            var entry = new ArchiveEntry(codec.GetStreamInfo(), codec.GetFooter());

            Assert.Equal((short)CodecTypeId.Skeleton, entry.Flags);
            Assert.Equal(SkeletonModel.FullBody, entry.GetBuffer().GetSkeletonModel());
            Assert.Equal(new[] { new ActorHeightData(1.8, 150) }, entry.GetStore().GetActorHeights());
            Assert.Empty(entry.GetStore().GetTakes());
        }

        private sealed class DepthConfig : IVideoConfig
        {
            public global::velveMex.VideoRotation GetRotation() => global::velveMex.VideoRotation.None;
            public int GetWidth() => 3;
            public int GetHeight() => 1;
            public double? GetFocalLength() => null;
            public double? GetDistortion() => null;
            public BytePairKey Background => default;
            public int GetFrameCount() => 6;
            public IVideoConfig Clone() => this;
        }

        [Fact]
        public void DepthFrame_BecomesBgr32Heatmap()
        {
            var palette = new HeatmapPalette(new DepthConfig());
            IFrameBuffer depth = palette.GetFrame();
            // 0 mm is the overflow colour, 4000 mm lies in the gradient, 8000 mm and beyond is fill.
            depth.Subscribe(d => { d[2] = 4000 & 0xFF; d[3] = 4000 >> 8; d[4] = 8000 & 0xFF; d[5] = 8000 >> 8; });

            palette.SetBuffer(depth);

            uint[] colours = HeatmapPalette.CopyPalette(out _, out _);
            byte[] pixels = null;
            palette.GetInfo().Subscribe(p => pixels = (byte[])p.Clone());
            Assert.Equal(BitmapFormat.Bgr32, palette.GetFormat());
            Assert.Equal(0x00FFFF00u, System.BitConverter.ToUInt32(pixels, 0));
            Assert.Equal(colours[500], System.BitConverter.ToUInt32(pixels, 4));
            Assert.Equal(0x0001FE02u, System.BitConverter.ToUInt32(pixels, 8));
        }
    }
}
