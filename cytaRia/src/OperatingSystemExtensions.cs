namespace cytaRia {
    using System;

    /// <summary>
    /// Class extending <see cref="OperatingSystem"/> by methods and properties useful for determination
    /// of the operating system on which the program is running.
    /// </summary>
    public static class OperatingSystemExtensions {
        /// <summary>
        /// Each constant holds the NT kernel major.minor version of that release, as the
        /// OperatingSystem class reports it.
        /// </summary>
        private static readonly Version WINDOWS_10_VERSION = new Version(10, 0);

        private static readonly Version WINDOWS_8_1_VERSION = new Version(6, 3);

        private static readonly Version WINDOWS_8_VERSION = new Version(6, 2);

        private static readonly Version WINDOWS_7_VERSION = new Version(6, 1);

        private static readonly Version WINDOWS_VISTA_VERSION = new Version(6, 0);

        private static readonly Version WINDOWS_XP_VERSION = new Version(5, 1);

        private static readonly Version WINDOWS_2000_VERSION = new Version(5, 0);
        
        /// <summary>
        /// Determines whether the current Windows NT platform is of minimum version of Windows 10.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows 10 or higher.</returns>
        public static bool IsWindows10OrHigher(this OperatingSystem os) {
            // A minimum check uses a full Version comparison, so build and revision count too, and
            // 10.0 includes any later 10.x.
            return IsWin32NTOfMinimumVersion(os, WINDOWS_10_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is exactly Windows 10.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows 10.</returns>
        public static bool IsWindows10(this OperatingSystem os) {
            // An exact check ignores the build number, so any 10.0 build counts as Windows 10.
            return IsWin32NTOfExactMajorMinorVersion(os, WINDOWS_10_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is of minimum version of Windows 8.1.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows 8.1 or higher.</returns>
        public static bool IsWindows8_1OrHigher(this OperatingSystem os) {
            // Windows reports 6.3 to this API only when the application manifest declares support;
            // otherwise it may report 6.2.
            return IsWin32NTOfMinimumVersion(os, WINDOWS_8_1_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is exactly Windows 8.1.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows 8.1.</returns>
        public static bool IsWindows8_1(this OperatingSystem os) {
            return IsWin32NTOfExactMajorMinorVersion(os, WINDOWS_8_1_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is of minimum version of Windows 8.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows 8 or higher.</returns>
        public static bool IsWindows8OrHigher(this OperatingSystem os) {
            // Windows 8 is 6.2, which is also the value reported when an application is not
            // manifested for later releases.
            return IsWin32NTOfMinimumVersion(os, WINDOWS_8_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is exactly Windows 8.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows 8.</returns>
        public static bool IsWindows8(this OperatingSystem os) {
            return IsWin32NTOfExactMajorMinorVersion(os, WINDOWS_8_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is of minimum version of Windows 7.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows 7 or higher.</returns>
        public static bool IsWindows7OrHigher(this OperatingSystem os) {
            // Windows 7 is version 6.1, the same numbers that Windows Server 2008 R2 uses.
            return IsWin32NTOfMinimumVersion(os, WINDOWS_7_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is exactly Windows 7.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows 7.</returns>
        public static bool IsWindows7(this OperatingSystem os) {
            return IsWin32NTOfExactMajorMinorVersion(os, WINDOWS_7_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is of minimum version of Windows Vista.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows Vista or higher.</returns>
        public static bool IsWindowsVistaOrHigher(this OperatingSystem os) {
            // Vista is 6.0, the first of the 6.x versions.
            return IsWin32NTOfMinimumVersion(os, WINDOWS_VISTA_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is exactly  Windows Vista.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is  Windows Vista.</returns>
        public static bool IsWindowsVista(this OperatingSystem os) {
            return IsWin32NTOfExactMajorMinorVersion(os, WINDOWS_VISTA_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is of minimum version of Windows XP.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows XP or higher.</returns>
        public static bool IsWindowsXPOrHigher(this OperatingSystem os) {
            // XP is 5.1; the 64-bit XP and Server 2003 use 5.2, which this minimum check also
            // accepts.
            return IsWin32NTOfMinimumVersion(os, WINDOWS_XP_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is exactly  Windows XP.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows XP.</returns>
        public static bool IsWindowsXP(this OperatingSystem os) {
            return IsWin32NTOfExactMajorMinorVersion(os, WINDOWS_XP_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is of minimum version of Windows 2000.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows 2000 or higher.</returns>
        public static bool IsWindows2000OrHigher(this OperatingSystem os) {
            // 2000 is 5.0, the lowest version named in this class.
            return IsWin32NTOfMinimumVersion(os, WINDOWS_2000_VERSION);
        }

        /// <summary>
        /// Determines whether the current Windows NT platform is exactly Windows 2000.
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <returns>True if the detected Windows version is Windows 2000.</returns>
        public static bool IsWindows2000(this OperatingSystem os) {
            return IsWin32NTOfExactMajorMinorVersion(os, WINDOWS_2000_VERSION);
        }

        /// <summary>
        /// Determines whether the OS version is lower then specified one.
        /// Can be used for identifying operating systems older then e.g. Windows XP.
        /// e.g. <code>
        ///     if (os.IsWindowsLowerThan(new Version(5, 1))) ...
        /// </code> 
        /// </summary>
        /// <param name="os">The operating system object on which the extension method is called.</param>
        /// <param name="version">The operating system version to check.</param>
        /// <returns>True if the operating system version is evaluated as lower then specified one.</returns>
        public static bool IsWindowsLowerThan(this OperatingSystem os, Version version) {
            // This returns false on any platform other than Win32NT, so a non-NT system is never
            // reported as older than the given version.
            return os.Platform == PlatformID.Win32NT && os.Version < version;
        }

        /// <summary>
        /// Determines whether the given operating system is of Win32 NT emulation layer of at least the specified version.
        /// </summary>
        /// <param name="os">The operating system version.</param>
        /// <param name="version">The version to check against.</param>
        /// <returns>True if the given platform is of Win32 NT platform of at least indicated major and minor version.</returns>
        private static bool IsWin32NTOfMinimumVersion(OperatingSystem os, Version version) {
            // The platform is tested first, so a non-NT platform fails even when its version
            // number is high enough.
            return os.Platform == PlatformID.Win32NT && os.Version >= version;
        }

        /// <summary>
        /// Determines whether the given operating system is of Win32 NT emulation layer of precisely of the specified (major, minor) version.
        /// </summary>
        /// <param name="os">The operating system version.</param>
        /// <param name="version">The version to check against.</param>
        /// <returns>True if the given platform is of Win32 NT platform of indicated major and minor version.</returns>
        private static bool IsWin32NTOfExactMajorMinorVersion(OperatingSystem os, Version version) {
            // Build and revision are ignored so that every service pack or build of a release
            // matches.
            return os.Platform == PlatformID.Win32NT &&
                   os.Version.Major == version.Major && os.Version.Minor == version.Minor;
        }
    }
}
