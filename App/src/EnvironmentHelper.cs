using Microsoft.Win32;

namespace cytaRia.Platform
{
    internal static class EnvironmentHelper
    {
        private static readonly int[] Releases = { 533320, 528040, 461808, 461308, 460798, 394802, 394254, 393295, 379893, 378675, 378389 };
        private static readonly string[] Versions = { "4.8.1", "4.8", "4.7.2", "4.7.1", "4.7", "4.6.2", "4.6.1", "4.6", "4.5.2", "4.5.1", "4.5" };

        /// <summary>
        /// The release number of the installed .NET Framework 4.5 or later, or null when none is
        /// recorded.
        /// </summary>
        public static int? GetNetFrameworkRelease()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                return key?.GetValue("Release") as int?;
            }
        }

        /// <summary>
        /// The version whose minimum release number the given release reaches, or null below 4.5.
        /// </summary>
        public static string GetNetFrameworkVersionFromRelease(int release)
        {
            for (int i = 0; i < Releases.Length; i++)
            {
                if (release >= Releases[i])
                {
                    return Versions[i];
                }
            }
            return null;
        }
    }
}
