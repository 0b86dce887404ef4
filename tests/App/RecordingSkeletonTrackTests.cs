using ellaZa.Codecs;
using zalleLixSkeletonModels;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// A recorded skeleton track as SkeletonCodec writes it (stream info and footer) and as
    /// ArchiveEntry opens it again.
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
    }
}
