using System;
using System.Xml;

/// <summary>
/// An input without offset: a semantic name and the source it reads, as the element that
/// MarkerEntry also reads, without index and offset.
/// </summary>
internal sealed class ColladaParameter : XmlSerializable
{
	private readonly string name;
	private readonly string value;

	public ColladaParameter(string name, string value)
	{
		this.name = name;
		this.value = value;
	}

	public ColladaParameter(XmlReader reader)
	{
		ExpectElement(reader, ResourceStrings4.GetString(-194551128));
		name = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194551132), true);
		value = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194548740), true);
		reader.Skip();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement(ResourceStrings4.GetString(-194551128));
		WriteAttribute(writer, ResourceStrings4.GetString(-194551132), GetName());
		WriteAttribute(writer, ResourceStrings4.GetString(-194548740), GetValue());
		writer.WriteEndElement();
	}

	public string GetName()
	{
		return name;
	}

	public string GetValue()
	{
		return value;
	}

	public override bool Equals(object obj)
	{
		ColladaParameter other = obj as ColladaParameter;
		return other != null && other.GetName() == GetName() && other.GetValue() == GetValue();
	}

	public override int GetHashCode()
	{
		return (GetName() ?? string.Empty).GetHashCode() ^ (GetValue() ?? string.Empty).GetHashCode();
	}
}
