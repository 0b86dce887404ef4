namespace cytaRia {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Security.Principal;

    /// <summary>
    /// Helper class for running ngen on the executing assembly.
    /// </summary>
    public static class NgenRunner {
        /// <summary>
        /// Gets a value indicating whether the current user has administrative rights.
        /// </summary>
        public static bool IsAdmin {
            get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        }

        /// <summary>
        /// Runs the Native Image Generator Utility on the assembly of the currently running application.
        /// </summary>
        /// <returns>True if run of the Ngen utility was invoked, false if preconditions for running Ngen are not met and the process was not invoked.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2002:DoNotLockOnObjectsWithWeakIdentity", Justification = "The 'lock' clause is external in another assembly.")]
        public static bool RunForExecutingApp() {
            // This check covers a missing ngen.exe, a missing assembly, and a record showing ngen
            // already ran for this exact file.
            if (!CanBeRunnedForExecutingApp())
                return false;

            var ngenFile = GetFilePathOfNgen();
            var assemblyFileInfo = GetFileInfoForExecutingAssembly();

            var ngenProcessStartInfo = new ProcessStartInfo {CreateNoWindow = false, WindowStyle = ProcessWindowStyle.Normal, WorkingDirectory = assemblyFileInfo.DirectoryName, FileName = ngenFile, Arguments = "install \"" + assemblyFileInfo.Name + "\""};
            // Without administrator rights, the "runas" verb requests elevation, which may show a
            // prompt to the user.
            if (!IsAdmin)
                ngenProcessStartInfo.Verb = "runas";

            var ngenProcess = new Process {EnableRaisingEvents = false, StartInfo = ngenProcessStartInfo};
            ngenProcess.Start();
            // The call blocks until ngen finishes, and ngen can take a long time on large
            // assemblies.
            ngenProcess.WaitForExit();
            if (ngenProcess.ExitCode != 0)
                throw new ApplicationException("Process terminated with code " + ngenProcess.ExitCode);

            // The marker is written only after a zero exit code, so a failed run is tried again on
            // the next start.
            var ngenRegKeyValue = GetRegistryKeyValuePairForNgenOf(assemblyFileInfo);
            RegistryHelper.StoreValueForCurrentUser(ngenRegKeyValue.Key, ngenRegKeyValue.Value);

            return true;
        }

        /// <summary>
        /// Determines whether the running the Ngen for the currently executing application is possible and should be executed.
        /// Any exception is logged as a warning and false is returned.
        /// </summary>
        /// <returns>True if the application can be executed with Ngen runned on it before.</returns>
        public static bool CanBeRunnedForExecutingApp() {
            try {
                if (!string.IsNullOrEmpty(GetFilePathOfNgen())) {
                    var assemblyFileInfo = GetFileInfoForExecutingAssembly();
                    if (assemblyFileInfo != null && assemblyFileInfo.Exists) {
                        var ngenRegKeyValue = GetRegistryKeyValuePairForNgenOf(assemblyFileInfo);
                        // Ngen runs only if the stored marker differs from the file's current
                        // length and modification time, so rebuilding the executable makes it run
                        // again.
                        return RegistryHelper.RestoreStringValue(ngenRegKeyValue.Key, null) != ngenRegKeyValue.Value;
                    }
                }
            }
            catch (Exception exception) {
                // Any exception makes this method return false, so probing never stops the
                // application.
                Trace.TraceWarning("Exception in NgenRunner.CanNgenBeRunnedForExecutingApp: " + exception);
            }

            return false;
        }

        /// <summary>
        /// Gets the <see cref="FileInfo"/> of the executing assembly, where there has to be main executable of the app,
        /// i.e. the application must not be a dll-hosted application.
        /// </summary>
        /// <returns>The <see cref="FileInfo"/> of the executing assembly.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "We obtain the assembly from Assembly.GetEntryAssembly() - guaranteed to be non-null.")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Callers of this function handle the exceptions themselves.")]
        private static FileInfo GetFileInfoForExecutingAssembly() {
            var executingAssembly = Assembly.GetEntryAssembly();
            if (executingAssembly != null) {
                var executingAssemblyLocation = executingAssembly.Location;
                if (!string.IsNullOrEmpty(executingAssemblyLocation)) {
                    var assemblyFileInfo = new FileInfo(executingAssemblyLocation);
                    if (assemblyFileInfo.Exists) {
                        return assemblyFileInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the file path of the ngen utility of the current .Net framework on the current machine.
        /// </summary>
        /// <returns>The file path of ngen utility or null, if it cannot be determined.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Callers of this function handle the exceptions themselves.")]
        private static string GetFilePathOfNgen() {
            var windowsDirectory = Environment.GetEnvironmentVariable("WINDIR");
            if (!string.IsNullOrEmpty(windowsDirectory)) {
                // The path is built from the running CLR's version and bitness, for example
                // "%WINDIR%\Microsoft.NET\Framework64\v4.0.30319\ngen.exe" in a 64-bit process on
                // CLR 4.0.30319.
                var ngenFileInfo = new FileInfo(Path.Combine(Path.Combine(Path.Combine(Path.Combine(windowsDirectory, "Microsoft.NET"), IntPtr.Size == 8 ? "Framework64" : "Framework"),
                                                                          string.Format(CultureInfo.InvariantCulture, "v{0}.{1}.{2}", Environment.Version.Major, Environment.Version.Minor, Environment.Version.Build)), "ngen.exe"));
                if (ngenFileInfo.Exists) {
                    return ngenFileInfo.FullName;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the pair of registry key and value, which are used to store the information
        /// that ngen utility has been run after the assembly indicated by the assemblyFileInfo parameter was changed.
        /// </summary>
        /// <param name="assemblyFileInfo">The assembly file information.</param>
        /// <returns>The key-value pair to store in the registry.</returns>
        private static KeyValuePair<string, string> GetRegistryKeyValuePairForNgenOf(FileInfo assemblyFileInfo) {
            // The key is lowercased so that paths differing only in letter case map to the same
            // registry value.
            return new KeyValuePair<string, string>(
                "NGEN for " + assemblyFileInfo.FullName.ToLowerInvariant(),
                string.Format(
                    "length = {0}  modified = {1}",
                    assemblyFileInfo.Length.ToString(CultureInfo.InvariantCulture),
                    assemblyFileInfo.LastWriteTimeUtc.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture)));
        }
    }
}
