using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal sealed class LocalizedStrings
{
    private static ResourceManager s_ResourceManager;
    private static CultureInfo s_Culture;

    internal static ResourceManager GetResourceManager()
    {
        if (s_ResourceManager == null)
            s_ResourceManager = new ResourceManager(ResourceStrings4.GetString(-194703545), typeof(LocalizedStrings).Assembly);
        return s_ResourceManager;
    }

    internal static CultureInfo GetCulture()
    {
        return s_Culture;
    }

    internal static void SetCulture(CultureInfo culture)
    {
        s_Culture = culture;
    }

    internal static string GetText01()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703534), s_Culture);
    }

    internal static string GetText02()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703495), s_Culture);
    }

    internal static string GetText03()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703484), s_Culture);
    }

    internal static string GetText04()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703444), s_Culture);
    }

    internal static string GetText05()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703437), s_Culture);
    }

    internal static string GetText06()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703399), s_Culture);
    }

    internal static string GetText07()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703386), s_Culture);
    }

    internal static string GetText08()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703871), s_Culture);
    }

    internal static string GetText09()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703849), s_Culture);
    }

    internal static string GetText10()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703823), s_Culture);
    }

    internal static string GetText11()
    {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194703787), s_Culture);
    }
}
