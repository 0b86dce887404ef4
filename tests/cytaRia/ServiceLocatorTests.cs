using cytaRia;
using cytaRia.Diagnostics;
using Xunit;

namespace Tests.cytaRia
{
    public class VersionInfoHelperTests
    {
        [Fact]
        public void GetVersionId_ReadsTheRegisteredVersionManager()
        {
            var manager = new AppVersionManager("App", (AppVersionManager.UriTemplate)"http://127.0.0.1/{0}", (AppVersionManager.UriTemplate)"http://127.0.0.1/{0}");
            ServiceLocator.SetService(manager);
            Assert.Equal("release - " + manager.ExecutingVersion, VersionInfoHelper.GetVersionId());
        }
    }
}
