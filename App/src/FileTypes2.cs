/*
 * Holds eight fixed FileType values, each built from two strings fetched from the resource table
 * when the class is first used.
 */
using cytaRia;

/// <summary>
/// Defines constants related to files.
/// </summary>
public static class FileTypes2
{
    /// <summary>
    /// Each FileType takes two resource strings. All eight are resolved together during static
    /// initialization, so a failing lookup there makes the whole class unusable.
    /// </summary>
    public static readonly FileType KnownFileTypeOne = new FileType(ResourceStrings4.GetString(-194530844), ResourceStrings4.GetString(-194530828));

    public static readonly FileType KnownFileTypeTwo = new FileType(ResourceStrings4.GetString(-194531313), ResourceStrings4.GetString(-194531305));

    public static readonly FileType KnownFileTypeThree = new FileType(ResourceStrings4.GetString(-194531294), ResourceStrings4.GetString(-194531252));

    public static readonly FileType KnownFileTypeFour = new FileType(ResourceStrings4.GetString(-194531257), ResourceStrings4.GetString(-194531241));

    public static readonly FileType KnownFileTypeFive = new FileType(ResourceStrings4.GetString(-194531230), ResourceStrings4.GetString(-194531214));

    public static readonly FileType KnownFileTypeSix = new FileType(ResourceStrings4.GetString(-194531187), ResourceStrings4.GetString(-194531178));

    public static readonly FileType KnownFileTypeSeven = new FileType(ResourceStrings4.GetString(-194531167), ResourceStrings4.GetString(-194531151));

    public static readonly FileType KnownFileTypeEight = new FileType(ResourceStrings4.GetString(-194531124), ResourceStrings4.GetString(-194531108));
}
