using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Loads the program's native libraries once, by name, before anything calls into them: from the
/// folder for the process's bitness (x64 or x86) beside the program when it holds the library,
/// otherwise through the normal search path.
/// </summary>
internal static class NativeLibraryLoader
{
    private static readonly HashSet<string> registered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadLibrary(string fileName);

    public static void RegisterNames(string[] names)
    {
        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Environment.Is64BitProcess ? "x64" : "x86");
        lock (registered)
        {
            foreach (string name in names)
            {
                if (!registered.Add(name))
                {
                    continue;
                }
                string path = Path.Combine(folder, name);
                if (LoadLibrary(File.Exists(path) ? path : name) == IntPtr.Zero)
                {
                    Trace.TraceWarning("Native library {0} could not be loaded (error {1}).", name, Marshal.GetLastWin32Error());
                }
            }
        }
    }
}
