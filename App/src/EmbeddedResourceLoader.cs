/*
 * Opens resources packed into this assembly through the WPF application resource API, returning
 * null instead of throwing when the lookup fails with an IOException.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Resources;

internal sealed class EmbeddedResourceLoader
{
    public static Stream OpenStream(string path)
    {
        StreamResourceInfo info = GetResourceInfo(path);
        if (info != null)
        {
            return info.Stream;
        }
        return null;
    }

    public static StreamResourceInfo GetResourceInfo(string path)
    {
        string assemblyName = typeof(EmbeddedResourceLoader).Assembly.FullName;
        // URI paths use '/', so backslashes are converted; for example, a\b.png becomes a/b.png.
        path = path.Replace('\\', '/');
        Uri uri = new Uri(ResourceStrings4.GetString(-194546447) + assemblyName + ResourceStrings4.GetString(-194607660) + path, UriKind.Relative);
        StreamResourceInfo info = null;
        try
        {
            info = Application.GetResourceStream(uri);
        }
        catch (IOException)
        {
        }
        // Null after an IOException; any other exception type still propagates to the caller.
        return info;
    }
}
