using System.Xml;

/// <summary>
/// Writes the transform to XML
/// </summary>
internal sealed class XmlDataWriter : MatrixTransform
{
	public XmlDataWriter()
	{
	}

	/// <summary>
	/// Reads the transform from the element WriteXml writes.
	/// </summary>
	public XmlDataWriter(XmlReader reader) : base(reader, ResourceStrings4.GetString(-194556574))
	{
	}

	/// <summary>
	/// Serializes the data
	/// </summary>
	/// <param name="writer"></param>
	public override void WriteXml(XmlWriter writer)
	{
		// Writes under a fixed element name so readers can find this transform type.
		WriteXml(writer, ResourceStrings4.GetString(-194556574));
	}
}
