public static class FileFormats
{
	/// <summary>
	/// Both strings come from the resource table once, when the type is first used.
	/// </summary>
	public static readonly cytaRia.FileType Format = new cytaRia.FileType(ResourceStrings4.GetString(-194524074), ResourceStrings4.GetString(-194524036));
}
