using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// One item of an XmlPart: the item element with its attributes, kept by name in document order
/// and written back as read.
/// </summary>
internal sealed class ListItem : XmlSerializable
{
	private readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();

	public ListItem(XmlReader reader)
	{
		ExpectElement(reader, ResourceStrings4.GetString(-194550371));
		while (reader.MoveToNextAttribute())
			attributes.Add(new KeyValuePair<string, string>(reader.Name, reader.Value));
		reader.MoveToElement();
		reader.Skip();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement(ResourceStrings4.GetString(-194550371));
		foreach (KeyValuePair<string, string> attribute in attributes)
			WriteAttribute(writer, attribute.Key, attribute.Value);
		writer.WriteEndElement();
	}

	public override bool Equals(object obj)
	{
		ListItem other = obj as ListItem;
		return other != null && SequenceEqual(other.attributes, attributes);
	}

	public override int GetHashCode()
	{
		return SequenceHashCode(attributes);
	}

	/// <summary>
	/// The material symbol that meshes name: the item's attribute other than the target (its name is
	/// a hidden string that no file holds).
	/// </summary>
	public string GetLabel()
	{
		foreach (KeyValuePair<string, string> attribute in attributes)
		{
			if (attribute.Key != ResourceStrings4.GetString(-194550743))
				return attribute.Value;
		}
		return null;
	}

	/// <summary>
	/// The target: the "#id" of the material bound to the symbol.
	/// </summary>
	public string GetSourceName()
	{
		foreach (KeyValuePair<string, string> attribute in attributes)
		{
			if (attribute.Key == ResourceStrings4.GetString(-194550743))
				return attribute.Value;
		}
		return null;
	}
}
