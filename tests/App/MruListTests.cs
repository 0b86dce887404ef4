using cytaRia;
using ixmeDex.MruList;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The MRU lists (RecentFileList, MruListHelper) hold a WPF menu-item Style in a static field,
    /// so under Mono their type doesn't load and add, move-to-top and limit can't run here. These
    /// follow what the lists rest on: the registry store of their entries and the menu title.
    /// </summary>
    public class MruListTests
    {
        [Fact]
        public void EntriesKeepOrderAndProfileThroughTheRegistryStore()
        {
            var entries = new[]
            {
                new TargetCharacterMruListEntry { FilePath = "/targets/b.fbx", MotionProfileData = "<p/>" },
                new TargetCharacterMruListEntry { FilePath = "/targets/a.bvh" },
            };
            RegistryHelper.StoreXmlSerializableValueForCurrentUser("MruListTests\\Targets", entries);

            var restored = RegistryHelper.RestoreXmlSerializableValue("MruListTests\\Targets", new TargetCharacterMruListEntry[0]);

            Assert.Equal(new[] { "/targets/b.fbx", "/targets/a.bvh" }, System.Array.ConvertAll(restored, e => e.FilePath));
            Assert.Equal("<p/>", restored[0].MotionProfileData);
            Assert.True(restored[1].IsMatch("/TARGETS/A.BVH"));
        }

        [Fact]
        public void HandPoseTitleDropsThePoseFileExtension()
        {
            Assert.Equal("Wave", new HandPoseMruListEntry { FilePath = "/poses/Wave.FBX" }.Title);
            Assert.Equal("Fist.pose", new HandPoseMruListEntry { FilePath = "/poses/Fist.pose" }.Title);
        }
    }
}
