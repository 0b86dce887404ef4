using System;
using System.Globalization;

/// <summary>
/// The first line of a DMX file, "&lt;!-- dmx encoding NAME VERSION format NAME VERSION --&gt;":
/// Format is the encoding that picks the reader, Kind the kind of content.
/// </summary>
public sealed class ResourceHeader
{
	public string Format;
	public int FormatVersion;
	public string Kind;
	public int KindVersion;

	/// <summary>
	/// The header of a file written here: text (keyvalues) or binary encoding, model content.
	/// </summary>
	public ResourceHeader(bool text)
	{
		Format = text ? ResourceStrings4.GetString(-194541290) : ResourceStrings4.GetString(-194541273);
		FormatVersion = 1;
		Kind = "model";
		KindVersion = 1;
	}

	private ResourceHeader()
	{
	}

	/// <summary>
	/// Reads a header line; a line that is no DMX header throws FormatException.
	/// </summary>
	public static ResourceHeader Parse(string line)
	{
		string[] parts = (line ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length != 9 || parts[0] != "<!--" || parts[1] != "dmx" || parts[2] != "encoding" || parts[5] != "format" || parts[8] != "-->")
			throw new FormatException("Not a DMX header: " + line);
		return new ResourceHeader
		{
			Format = parts[3],
			FormatVersion = int.Parse(parts[4], CultureInfo.InvariantCulture),
			Kind = parts[6],
			KindVersion = int.Parse(parts[7], CultureInfo.InvariantCulture)
		};
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "<!-- dmx encoding {0} {1} format {2} {3} -->", Format, FormatVersion, Kind, KindVersion);
	}
}
