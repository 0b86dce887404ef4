using cytaRia;
using Xunit;

namespace Tests.cytaRia
{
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
