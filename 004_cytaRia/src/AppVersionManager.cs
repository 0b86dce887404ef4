using System;
using System.Reflection;

namespace cytaRia
{
    /// <summary>
    /// Knows the running version of the application and where its newer versions are published.
    /// </summary>
    public sealed partial class AppVersionManager
    {
        /// <summary>
        /// An address with placeholders that the manager fills in before it asks the server.
        /// </summary>
        public sealed class UriTemplate
        {
            public string Template { get; private set; }

            public UriTemplate(string template)
            {
                Template = template;
            }

            public static explicit operator UriTemplate(string template)
            {
                return new UriTemplate(template);
            }

            public override string ToString()
            {
                return Template;
            }
        }

        public string ApplicationName { get; private set; }
        public UriTemplate VersionInfoUri { get; private set; }
        public UriTemplate InstallerUri { get; private set; }

        public Version ExecutingVersion { get; private set; }

        public AppVersionManager(string applicationName, UriTemplate versionInfoUri, UriTemplate installerUri)
        {
            ApplicationName = applicationName;
            VersionInfoUri = versionInfoUri;
            InstallerUri = installerUri;
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            ExecutingVersion = assembly.GetName().Version;
        }
    }
}
