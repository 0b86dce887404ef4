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

    public class AppVersionManagerFirstRunTests
    {
        private static AppVersionManager CreateManager()
        {
            return new AppVersionManager("App", (AppVersionManager.UriTemplate)"version", (AppVersionManager.UriTemplate)"installer");
        }

        /// <summary>
        /// What the main window asks at start (HandleFirstRun): the version that ran last is read from
        /// the registry and this version is recorded, so only the first start counts as a first run.
        /// </summary>
        [Fact]
        public void FirstRun_IsReportedOnceThenRecorded()
        {
            RegistryHelper.StoreValueForCurrentUser("LastRunVersion", string.Empty);

            var firstStart = CreateManager();
            Assert.True(firstStart.IsFirstRun);
            Assert.False(firstStart.IsFirstRunOfNewerVersion);

            var nextStart = CreateManager();
            Assert.False(nextStart.IsFirstRun);
            Assert.False(nextStart.IsFirstRunOfNewerVersion);
        }
    }
}
