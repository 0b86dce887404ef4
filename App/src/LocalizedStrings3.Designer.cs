/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class LocalizedStrings3 {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (resourceMan == null) {
            resourceMan = new global::System.Resources.ResourceManager(ResourceStrings4.GetString(-194606092), typeof(LocalizedStrings3).Assembly);
        }
        return resourceMan;
    }
    
    /// <summary>
    ///   Returns the culture used for resource lookups.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    /// <summary>
    ///   Overrides the culture used for resource lookups.
    /// </summary>
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }
    
    internal static string GetResourceText1() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194606577), resourceCulture);
    }
    
    internal static string GetResourceText2() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194606570), resourceCulture);
    }
    
    internal static string GetResourceText3() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194606502), resourceCulture);
    }
    
    internal static string GetResourceText4() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194606472), resourceCulture);
    }
    
    internal static string GetResourceText5() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194606439), resourceCulture);
    }
    
    internal static string GetResourceText6() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194606402), resourceCulture);
    }
    
    internal static string GetResourceText7() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194606371), resourceCulture);
    }
    
    internal static string GetResourceText8() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194606340), resourceCulture);
    }
    
    internal static string GetResourceText9() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194607842), resourceCulture);
    }
    
    internal static string GetResourceText10() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194607833), resourceCulture);
    }
    
    internal static string GetResourceText11() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194607792), resourceCulture);
    }
    
    internal static string GetResourceText12() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194607749), resourceCulture);
    }
    
    internal static string GetResourceText13() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194607714), resourceCulture);
    }
    
    internal static string GetResourceText14() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194607706), resourceCulture);
    }
    
    internal static string GetResourceText15() {
        return GetResourceManager().GetString(ResourceStrings4.GetString(-194607666), resourceCulture);
    }
}
