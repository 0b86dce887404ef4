/// <summary>
///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
/// </summary>
// Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
// -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
// Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
// mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class LocalizedStrings2
{
    private static global::System.Resources.ResourceManager resourceManager;

    private static global::System.Globalization.CultureInfo resourceCulture;

    /// <summary>
    ///   Die zwischengespeicherte ResourceManager-Instanz, die von dieser Klasse verwendet wird.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceManager, null))
        {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("dorvoVio.Full.StatisticResources.rr", typeof(LocalizedStrings2).Assembly);
            resourceManager = temp;
        }
        return resourceManager;
    }

    /// <summary>
    ///   Liefert die Kultur, mit der die Ressourcen dieser Klasse gesucht werden.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    /// <summary>
    ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
    ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
    /// </summary>
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value)
    {
        resourceCulture = value;
    }

    internal static string LocalizedText1()
    {
        return GetResourceManager().GetString("AverageAxes", resourceCulture);
    }

    internal static string LocalizedText2()
    {
        return GetResourceManager().GetString("AverageDescFormat", resourceCulture);
    }

    internal static string LocalizedText3()
    {
        return GetResourceManager().GetString("Jitter", resourceCulture);
    }

    internal static string LocalizedText4()
    {
        return GetResourceManager().GetString("Mean", resourceCulture);
    }

    internal static string LocalizedText5()
    {
        return GetResourceManager().GetString("Sigma", resourceCulture);
    }
}
