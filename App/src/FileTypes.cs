/// <summary>
/// Builds the application's file types and file type groups once, when the class is first used,
/// each from strings in the resource table. Static initializers run in declaration order, so the
/// two groups must stay below PrimaryFileType and SecondaryFileType or their arrays would hold
/// nulls. AllFileGroup adds the calibration and action project types, the legacy one included, to
/// the two primary types; TertiaryFileType belongs to neither group.
/// </summary>
public static class FileTypes
{
    public static readonly cytaRia.FileType PrimaryFileType = new cytaRia.FileType(ResourceStrings4.GetString(-194523775), ResourceStrings4.GetString(-194523736));
    public static readonly cytaRia.FileType SecondaryFileType = new cytaRia.FileType(ResourceStrings4.GetString(-194523720), ResourceStrings4.GetString(-194523710));
    public static readonly cytaRia.FileTypesGroup PrimaryFileGroup = new cytaRia.FileTypesGroup(ResourceStrings4.GetString(-194523693), new cytaRia.FileType[] { PrimaryFileType, SecondaryFileType });
    public static readonly cytaRia.FileTypesGroup AllFileGroup = new cytaRia.FileTypesGroup(ResourceStrings4.GetString(-194523660), new cytaRia.FileType[] { PrimaryFileType, SecondaryFileType, ProjectFileTypes2.CalibrationProject, ProjectFileTypes2.ActionProject, ProjectFileTypes2.ActionProjectLegacy });
    public static readonly cytaRia.FileType TertiaryFileType = new cytaRia.FileType(ResourceStrings4.GetString(-194524127), ResourceStrings4.GetString(-194524093));
}
