/*
 * Defines two file types from resource strings and a group that holds both, with the primary type
 * first.
 */
using cytaRia;

public static class FileTypeRegistry
{
    public static readonly FileType PrimaryFileType = new FileType(ResourceStrings4.GetString(-194530464), ResourceStrings4.GetString(-194530418));

    public static readonly FileType SecondaryFileType = new FileType(ResourceStrings4.GetString(-194530415), ResourceStrings4.GetString(-194530382));

    /// <summary>
    /// Static fields initialize in textual order, so this field must stay below the two types, or
    /// the array would get nulls.
    /// </summary>
    public static readonly FileTypesGroup FileTypeGroup = new FileTypesGroup(ResourceStrings4.GetString(-194530363), new FileType[] { PrimaryFileType, SecondaryFileType });
}
