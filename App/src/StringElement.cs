/*
 * Models an XML element carrying one optional text attribute, read from an XmlReader positioned on
 * that element and written back as the same element, with value equality on the text.
 */
using System;
using System.Xml;

internal sealed class StringElement : XmlSerializable
{
	private string _text;

	public StringElement(XmlReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194544154));
		}
		XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194551411));
		SetText(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194544363), true));
		// Skip moves past the whole element including any content, leaving the reader on the next
		// node.
		reader.Skip();
	}

	public string GetText()
	{
		return _text;
	}

	public void SetText(string text)
	{
		_text = text;
	}

	public override void WriteXml(XmlWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194544143));
		}
		writer.WriteStartElement(ResourceStrings4.GetString(-194551411));
		XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194544363), GetText());
		writer.WriteEndElement();
	}

	public override bool Equals(object obj)
	{
		StringElement other = obj as StringElement;
		if ((object)other == null)
		{
			return false;
		}
		return other.GetText() == GetText();
	}

	public override int GetHashCode()
	{
		// Null maps to the empty string, so null and empty text hash alike while Equals still
		// tells them apart, which keeps equal objects hashing equally.
		string text = GetText();
		if (text == null)
		{
			text = string.Empty;
		}
		return text.GetHashCode();
	}

	public static bool operator ==(StringElement left, StringElement right)
	{
		// Casts to object avoid recursing into this operator.
		if ((object)left == null)
		{
			return (object)right == null;
		}
		return left.Equals(right);
	}

	public static bool operator !=(StringElement left, StringElement right)
	{
		return !(left == right);
	}

	public StringElement()
	{
	}
}
