using cytaRia;

/// <summary>
/// Registers the project file type as a name and pattern pair.
/// </summary>
internal sealed class ProjectFileTypes : FileTypesGroup
{

    public static readonly FileType DefaultFileType = new(ResourceStrings4.GetString(-194704619), ResourceStrings4.GetString(-194618307));

    private ProjectFileTypes(string name, params FileType[] fileTypes) : base(name, fileTypes)
    {
    }
}
