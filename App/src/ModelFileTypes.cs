public static class ModelFileTypes
{
	public static readonly cytaRia.FileType MeshFileType = new cytaRia.FileType(ResourceStrings4.GetString(-194529648), ResourceStrings4.GetString(-194529625));

	public static readonly cytaRia.FileType AnimationFileType = new cytaRia.FileType(ResourceStrings4.GetString(-194529609), ResourceStrings4.GetString(-194529583));

	public static readonly cytaRia.FileTypesGroup SupportedFileTypes = new cytaRia.FileTypesGroup(ResourceStrings4.GetString(-194529554), new cytaRia.FileType[2] { MeshFileType, AnimationFileType });
}
