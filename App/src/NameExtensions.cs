/// <summary>
/// Extension helpers on ISource that build a display name from the name and index, test equivalence
/// by runtime type, name and index, and give a count label for camera sources.
/// </summary>
internal static class NameExtensions
{
	public static string GetDisplayName(this ISource source)
	{
		if (source == null)
		{
			return null;
		}
		// An index of 0 or less, or int.MaxValue, shows the bare name. Any other index is added
		// between resource-string pieces, with one extra piece unless the index is 1.
		if (source.GetIndex() <= 0 || source.GetIndex() == int.MaxValue)
		{
			return source.Name;
		}
		string text = source.Name + ResourceStrings4.GetString(-194522168) + source.GetIndex().ToString() + ResourceStrings4.GetString(-194522175);
		if (source.GetIndex() != 1)
		{
			text += ResourceStrings4.GetString(-194522148);
		}
		return text + ResourceStrings4.GetString(-194522156);
	}

	public static bool IsEquivalentTo(this ISource source, ISource other)
	{
		if (source == null)
		{
			return other == null;
		}
		if (other == null)
		{
			return false;
		}
		return source.GetType() == other.GetType() &&
			source.Name == other.Name &&
			source.GetIndex() == other.GetIndex();
	}

	public static string GetCountLabel(this ISource source)
	{
		// Only camera sources with an index from 1 to 14 get a label. Null and every other source
		// get the empty string.
		if (source != null &&
			source.GetInfo() == AssetCategory.Camera &&
			source.GetIndex() > 0 &&
			source.GetIndex() <= 14)
		{
			return LocalizedText.FormatCountNoun(source.GetIndex());
		}
		return string.Empty;
	}
}
