using evveTix.CharacterAnimation;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// A file dropped on or opened in the main window is routed by its extension; these
    /// are the tests GetOpenActionForPathAndFlag asks in turn.
    /// </summary>
    public class OpenFileByExtensionTests
    {
        [Fact]
        public void EachFileTypeIsRecognisedByItsOwnTest()
        {
            string action = "/takes/walk" + ProjectFileTypes2.ActionProject.Extension.ToUpperInvariant();
            string video = "/takes/walk" + FileFormats.Format.Extension;
            string batch = "/takes/night" + FileTypeDefaults.DefaultFileType.Extension;
            string actor = "/takes/actor" + ModelFileTypes.AnimationFileType.Extension;

            Assert.True(MotionProject.IsProjectFileExtension(action, false));
            Assert.False(MotionProject.IsProjectFileExtension(video, true));
            Assert.True(VideoPlayer.IsSupportedFile(video));
            Assert.False(VideoPlayer.IsSupportedFile(action));
            Assert.True(BatchViewModel.IsSupportedFile(batch));
            Assert.False(BatchViewModel.IsSupportedFile(actor));
            Assert.True(ActorAppearance.IsFileNameOfActorAppearance(actor));
            Assert.False(ActorAppearance.IsFileNameOfActorAppearance(batch));
        }

        [Fact]
        public void DefaultProjectTypeOpensOnlyWhenAllowed()
        {
            string pose = "/takes/walk" + ProjectFileTypes2.PoseProject.Extension;

            Assert.False(MotionProject.IsProjectFileExtension(pose, false));
            Assert.True(MotionProject.IsProjectFileExtension(pose, true));
        }
    }
}
