using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;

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

        /// <summary>
        /// Name of the application setting (appSettings) that holds the update server address.
        /// </summary>
        private const string UpdateServerUriSettingName = "UpdateServerUri";

        /// <summary>
        /// Used when the setting is absent: the update server on this machine.
        /// </summary>
        private const string DefaultUpdateServerUri = "http://localhost/";

        private const string LastRunVersionValueName = "LastRunVersion";
        private const string LastAvailableVersionValueName = "LastAvailableVersion";

        private static readonly TraceWriter Tracer = new TraceWriter(typeof(AppVersionManager));

        /// <summary>
        /// The version that ran before this one, read once (null on the very first run); reading
        /// it records the executing version for the next run.
        /// </summary>
        private readonly Lazy<Version> previousRunVersion;

        public string ApplicationName { get; private set; }
        public UriTemplate VersionInfoUri { get; private set; }
        public UriTemplate InstallerUri { get; private set; }

        public Version ExecutingVersion { get; private set; }

        /// <summary>
        /// The server that the templates are resolved against (a template holding a whole address
        /// names its server itself). Read from the <see cref="UpdateServerUriSettingName"/>
        /// application setting; this machine when the setting is absent.
        /// </summary>
        private readonly Uri updateServerUri;

        /// <summary>
        /// Identifies this installation to the update server; filled into the templates as {2}.
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// The newest version that the server reported, or null before the first successful check.
        /// A failed check keeps the version found earlier.
        /// </summary>
        public Version AvailableVersion { get; private set; }

        public bool IsNewerVersionAvailable
        {
            get { return AvailableVersion != null && AvailableVersion > ExecutingVersion; }
        }

        /// <summary>
        /// Whether the last check found a newer version that no earlier check (in this or an
        /// earlier run) had reported.
        /// </summary>
        public bool IsAvailableForTheFirstTime { get; private set; }

        /// <summary>
        /// Whether no version of the application has run before for this user.
        /// </summary>
        public bool IsFirstRun
        {
            get { return previousRunVersion.Value == null; }
        }

        /// <summary>
        /// Whether this version runs for the first time after an older one.
        /// </summary>
        public bool IsFirstRunOfNewerVersion
        {
            get { return previousRunVersion.Value != null && previousRunVersion.Value < ExecutingVersion; }
        }

        public AppVersionManager(string applicationName, UriTemplate versionInfoUri, UriTemplate installerUri)
        {
            ApplicationName = applicationName;
            VersionInfoUri = versionInfoUri;
            InstallerUri = installerUri;
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            ExecutingVersion = assembly.GetName().Version;
            updateServerUri = new Uri(ConfigurationManager.AppSettings[UpdateServerUriSettingName] ?? DefaultUpdateServerUri, UriKind.Absolute);
            previousRunVersion = new Lazy<Version>(ReadAndRecordPreviousRunVersion);
        }

        /// <summary>
        /// The check run at start, without a way to cancel it.
        /// </summary>
        public bool AutoCheckForNewerVersionOnServer()
        {
            return CheckForNewerVersionOnServer(CancellationToken.None);
        }

        /// <summary>
        /// Asks the server named by <see cref="VersionInfoUri"/> for the newest version, which it
        /// answers as plain text (e.g. "2.1.0.0"). Returns false when the server cannot be reached
        /// or answers with an error; an answer that is no version throws.
        /// </summary>
        public bool CheckForNewerVersionOnServer(CancellationToken cancellationToken)
        {
            string answer;
            try
            {
                var request = WebRequest.Create(GetUri(VersionInfoUri, ExecutingVersion));
                using (cancellationToken.Register(request.Abort))
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    answer = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Abort makes the request fail, so a cancellation is told apart here.
                cancellationToken.ThrowIfCancellationRequested();
                if (!(ex is WebException))
                    throw;
                Tracer.Warning(ex, "Could not reach the update server.");
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();
            AvailableVersion = Version.Parse(answer.Trim());
            IsAvailableForTheFirstTime = IsNewerVersionAvailable && RecordAvailableVersion(AvailableVersion);
            return true;
        }

        /// <summary>
        /// Downloads the installer of <see cref="AvailableVersion"/> from <see cref="InstallerUri"/>
        /// into the temporary folder, reporting the part done (0 to 1), and starts it. Returns
        /// false when the download fails; a cancelled download leaves no file behind.
        /// </summary>
        public bool DownloadAndRunInstaller(IProgress<double> progress, CancellationToken cancellationToken)
        {
            var uri = GetUri(InstallerUri, AvailableVersion);
            var fileName = Path.GetFileName(uri.LocalPath);
            var path = Path.Combine(Path.GetTempPath(), string.IsNullOrEmpty(fileName) ? ApplicationName + "Setup.exe" : fileName);
            try
            {
                var request = WebRequest.Create(uri);
                using (cancellationToken.Register(request.Abort))
                using (var response = request.GetResponse())
                using (var input = response.GetResponseStream())
                using (var output = File.Create(path))
                {
                    var length = response.ContentLength;
                    var buffer = new byte[81920];
                    long received = 0;
                    int count;
                    while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        output.Write(buffer, 0, count);
                        received += count;
                        if (length > 0)
                            progress.Report((double)received / length);
                    }
                }
            }
            catch (Exception ex)
            {
                File.Delete(path);
                cancellationToken.ThrowIfCancellationRequested();
                if (!(ex is WebException))
                    throw;
                Tracer.Warning(ex, "Could not download the installer from '{0}'.", uri);
                return false;
            }

            progress.Report(1.0);
            Process.Start(path);
            return true;
        }

        /// <summary>
        /// Fills the template: {0} the application name, {1} the version, {2} the instance id.
        /// </summary>
        private Uri GetUri(UriTemplate template, Version version)
        {
            var address = string.Format(CultureInfo.InvariantCulture, template.Template,
                Uri.EscapeDataString(ApplicationName ?? string.Empty), version, Uri.EscapeDataString(InstanceId ?? string.Empty));
            return new Uri(updateServerUri, address);
        }

        private Version ReadAndRecordPreviousRunVersion()
        {
            Version previous;
            Version.TryParse(RegistryHelper.RestoreStringValue(LastRunVersionValueName, null) ?? string.Empty, out previous);
            RegistryHelper.StoreValueForCurrentUser(LastRunVersionValueName, ExecutingVersion.ToString());
            return previous;
        }

        /// <summary>
        /// Remembers the version; returns whether it differs from the one remembered before. When
        /// the registry cannot be used every newer version counts as new.
        /// </summary>
        private static bool RecordAvailableVersion(Version version)
        {
            try
            {
                if (RegistryHelper.RestoreStringValue(LastAvailableVersionValueName, null) == version.ToString())
                    return false;
                RegistryHelper.StoreValueForCurrentUser(LastAvailableVersionValueName, version.ToString());
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Could not remember the available version in the registry.");
            }

            return true;
        }
    }
}
