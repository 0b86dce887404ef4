/*
 * Declares five file types, each built from two resource strings, and two groups over them. The
 * primary group holds the first four types, and the extended group holds those four plus the
 * fifth. All seven are static readonly and are set once, when the class's static fields are first
 * initialized.
 */
using cytaRia;

public sealed class FileTypes3
{
    public static readonly FileType PrimaryFileType = new FileType(ResourceStrings4.GetString(-194531057), ResourceStrings4.GetString(-194547167));
    public static readonly FileType SecondaryFileType = new FileType(ResourceStrings4.GetString(-194531021), ResourceStrings4.GetString(-194547140));
    public static readonly FileType TertiaryFileType = new FileType(ResourceStrings4.GetString(-194549866), ResourceStrings4.GetString(-194547145));
    public static readonly FileType QuaternaryFileType = new FileType(ResourceStrings4.GetString(-194531002), ResourceStrings4.GetString(-194547134));
    public static readonly FileType QuinaryFileType = new FileType(ResourceStrings4.GetString(-194530972), ResourceStrings4.GetString(-194547107));
    /// <summary>
    /// Static field initializers run in textual order, so these groups must stay below the five
    /// FileType fields or they would pick up unset values.
    /// </summary>
    public static readonly FileTypesGroup PrimaryFileTypes = new FileTypesGroup(ResourceStrings4.GetString(-194530942), new[] { PrimaryFileType, SecondaryFileType, TertiaryFileType, QuaternaryFileType });
    public static readonly FileTypesGroup ExtendedFileTypes = new FileTypesGroup(ResourceStrings4.GetString(-194530900), new[] { PrimaryFileType, SecondaryFileType, TertiaryFileType, QuaternaryFileType, QuinaryFileType });
}
