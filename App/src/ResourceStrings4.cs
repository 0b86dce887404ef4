// Stand-in for the original's hidden string table, which this source does not hold. It decodes
// nothing and holds no strings: each id comes back as its own decimal text.
using System.Globalization;

internal static class ResourceStrings4
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
