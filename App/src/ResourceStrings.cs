/// <summary>
/// Generated accessor class for the assembly's resource table; each getter looks up one entry by a
/// key taken from ResourceStrings4.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ResourceStrings {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        // The manager is created lazily on first use and cached, so later calls reuse the same
        // instance; two threads racing here may each build one, and the last assignment wins.
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(ResourceStrings4.GetString(-194570679), typeof(ResourceStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static global::System.Globalization.CultureInfo GetCulture() {
        // Null until SetCulture is called, in which case ResourceManager falls back to the current
        // UI culture.
        return resourceCulture;
    }
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static void SetCulture(System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }

    internal static string GetFirstString() {
        // Uses whatever culture was last set through SetCulture, so changing it affects every
        // getter below.
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194570684), resourceCulture);
    }
    
    internal static string GetSecondString() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194570650), resourceCulture);
    }
    
    internal static string GetThirdString() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194570600), resourceCulture);
    }
    
    internal static string GetFourthString() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194570562), resourceCulture);
    }
}
