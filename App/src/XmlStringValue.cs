/*
 * Wraps one string that is read from and written to a single named XML element, and compares
 * instances by that string.
 */
using System;
using System.Xml;

internal sealed class XmlStringValue : XmlSerializable
{
	private string _localizacaoArquivo;

	public XmlStringValue(XmlReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194545491));
		}
		XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194544289));
		reader.MoveToContent();
		// An empty element yields an empty string rather than null.
		SetText(reader.ReadElementContentAsString());
	}

	public string GetText()
	{
		return _localizacaoArquivo;
	}

	public void SetText(string v)
	{
		_localizacaoArquivo = v;
	}

	public override void WriteXml(XmlWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194545480));
		}
		writer.WriteStartElement(ResourceStrings4.GetString(-194544289));
		// Null text writes an empty element, so reading it back gives "" rather than null.
		if (GetText() != null)
		{
			writer.WriteString(GetText());
		}
		writer.WriteEndElement();
	}

	public override bool Equals(object obj)
	{
		XmlStringValue xmlStringValue = obj as XmlStringValue;
		if ((object)xmlStringValue == null)
		{
			return false;
		}
		return xmlStringValue.GetText() == GetText();
	}

	public override int GetHashCode()
	{
		// Null maps to the empty-string hash; null and "" are unequal but share a hash, which is
		// allowed.
		return (GetText() ?? string.Empty).GetHashCode();
	}

	public static bool operator ==(XmlStringValue left, XmlStringValue right)
	{
		// Two nulls are equal; exactly one null is unequal.
		if ((object)left != null)
		{
			return left.Equals(right);
		}
		return (object)right == null;
	}

	public static bool operator !=(XmlStringValue left, XmlStringValue right)
	{
		return !(left == right);
	}
}
