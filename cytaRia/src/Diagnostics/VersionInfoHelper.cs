/*
 * Formats the executing version from the registered AppVersionManager as a label prefixed with
 * "release - ".
 */
namespace cytaRia.Diagnostics
{
    public static class VersionInfoHelper
    {
        public static string GetVersionId()
        {
            var version = ServiceLocator.GetRequiredService<AppVersionManager>().ExecutingVersion.ToString();
            return $"release - {version}";
        }
    }
}
