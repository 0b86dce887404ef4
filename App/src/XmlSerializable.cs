using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

internal abstract class XmlSerializable
{
	public static char[] WhitespaceSeparators;

	public abstract void WriteXml(XmlWriter xmlWriter);

	public abstract override bool Equals(object obj);

	public abstract override int GetHashCode();

	/// <summary>
	/// Indented XML produced by WriteXml, mainly for debugging. The writer is flushed before the
	/// text is read so that buffered output is included.
	/// </summary>
	public override string ToString()
	{
		string result = default;
		using (StringWriter stringWriter = new StringWriter())
		{
			using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
			{
				xmlWriter.Formatting = Formatting.Indented;
				WriteXml(xmlWriter);
				xmlWriter.Flush();
				result = stringWriter.ToString();
			}
		}
		return result;
	}

	protected static void ExpectElement(XmlReader reader, string elementName)
	{
		if (reader.NodeType != XmlNodeType.Element || reader.Name != elementName)
		{
			ThrowXmlError(string.Format(ResourceStrings4.GetString(-194551356), elementName), reader, null);
		}
	}

	/// <summary>
	/// Returns null when the attribute is absent and not required. On success the reader is left
	/// positioned on the attribute.
	/// </summary>
	protected static string ReadOptionalAttribute(XmlReader reader, string attributeName, bool required)
	{
		if (!reader.MoveToAttribute(attributeName))
		{
			if (required)
			{
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.MoveToElement();
				}
				ThrowMissingAttribute(reader, attributeName);
			}
			return null;
		}
		return reader.Value;
	}

	/// <summary>
	/// A missing attribute with no default throws via ThrowMissingAttribute; otherwise the default
	/// is returned. Values are parsed culture-invariantly by XmlConvert.
	/// </summary>
	protected static int ReadIntAttribute(XmlReader reader, string attributeName, int? defaultValue)
	{
		if (!reader.MoveToAttribute(attributeName))
		{
			if (!defaultValue.HasValue)
			{
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.MoveToElement();
				}
				ThrowMissingAttribute(reader, attributeName);
			}
			return defaultValue.Value;
		}
		return XmlConvert.ToInt32(reader.Value);
	}

	protected static float ReadFloatAttribute(XmlReader reader, string attributeName, float? defaultValue)
	{
		if (!reader.MoveToAttribute(attributeName))
		{
			if (!defaultValue.HasValue)
			{
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.MoveToElement();
				}
				ThrowMissingAttribute(reader, attributeName);
			}
			return defaultValue.Value;
		}
		return XmlConvert.ToSingle(reader.Value);
	}

	/// <summary>
	/// Dispatches each child element by name to its handler and skips unknown elements. Each
	/// handler must consume its whole element, or the loop sees the same node again. Returns after
	/// the parent's end tag has been consumed.
	/// </summary>
	protected static void ReadElements(XmlReader reader, IDictionary<string, Action> handlers)
	{
		reader.MoveToElement();
		// An empty element has no end tag, so it is skipped whole rather than read through
		// ReadEndElement.
		if (reader.IsEmptyElement)
		{
			reader.Skip();
			return;
		}
		reader.Read();
		while (!reader.EOF)
		{
			switch (reader.NodeType)
			{
			case XmlNodeType.Element:
				if (handlers.TryGetValue(reader.Name, out var value))
				{
					value();
				}
				else
				{
					reader.Skip();
				}
				break;
			case XmlNodeType.EndElement:
				reader.ReadEndElement();
				return;
			default:
				reader.Read();
				break;
			}
		}
	}

	protected static float ReadFloatElement(XmlReader reader)
	{
		float result = default;
		if (reader.NodeType != XmlNodeType.Element)
		{
			reader.MoveToElement();
		}
		string name = reader.Name;
		reader.MoveToContent();
		string text = reader.ReadElementContentAsString();
		try
		{
			float num = ParseFloat(text);
			result = num;
		}
		catch (Exception inner)
		{
			ThrowXmlError(string.Format(ResourceStrings4.GetString(-194551317), name), reader, inner);
			// Not reached, because ThrowXmlError always throws; this line satisfies the compiler.
			throw;
		}
		return result;
	}

	protected static string[] ReadStringArray(XmlReader reader, int count)
	{
		reader.MoveToContent();
		string text = reader.ReadElementContentAsString();
		// WhitespaceSeparators is never assigned here, and a null array makes Split separate on
		// whitespace. Fewer or more tokens than count throw.
		string[] array = (text ?? string.Empty).Split(WhitespaceSeparators, StringSplitOptions.RemoveEmptyEntries);
		if (array.Length != count)
		{
			ThrowXmlError(string.Format(ResourceStrings4.GetString(-194551784), count, array.Length), reader, null);
		}
		return array;
	}

	protected static int[] ReadIntArray(XmlReader reader, int count)
	{
		string[] array = ReadStringArray(reader, count);
		int[] values = new int[array.Length];
		for (int i = 0; i < values.Length; i++)
		{
			values[i] = ParseInt(array[i].Trim());
		}
		return values;
	}

	protected static void WriteAttribute(XmlWriter writer, string name, string value)
	{
		if (value != null)
		{
			writer.WriteAttributeString(name, value);
		}
	}

	protected static void WriteAttribute(XmlWriter writer, string name, int value)
	{
		writer.WriteAttributeString(name, XmlConvert.ToString(value));
	}

	protected static void WriteAttribute(XmlWriter writer, string name, float value)
	{
		writer.WriteAttributeString(name, XmlConvert.ToString(value));
	}

	protected static void WriteXmlObject(XmlWriter writer, XmlSerializable item)
	{
		if (item != null)
		{
			item.WriteXml(writer);
		}
	}

	/// <summary>
	/// A null value writes nothing at all, not even an empty element.
	/// </summary>
	protected static void WriteFloatElement(XmlWriter writer, string name, float? value, string format)
	{
		if (value.HasValue)
		{
			if (format == null)
			{
				format = ResourceStrings4.GetString(-194561813);
			}
			WriteStringElement(writer, name, value.Value.ToString(format, CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// Null or empty strings produce no element, so a later read cannot tell empty apart from
	/// absent.
	/// </summary>
	protected static void WriteStringElement(XmlWriter writer, string name, string value)
	{
		if (!string.IsNullOrEmpty(value))
		{
			writer.WriteStartElement(name);
			writer.WriteString(value);
			writer.WriteEndElement();
		}
	}

	protected static void WriteXmlList<T>(XmlWriter writer, IEnumerable<T> items, string elementName) where T : XmlSerializable
	{
		if (!string.IsNullOrEmpty(elementName))
		{
			writer.WriteStartElement(elementName);
		}
		foreach (T item in items)
		{
			item.WriteXml(writer);
		}
		if (!string.IsNullOrEmpty(elementName))
		{
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Null-aware element comparison; two nulls are equal, but a non-null first against a null
	/// second throws. Sequences of different lengths are unequal.
	/// </summary>
	protected static bool SequenceEqual<T>(IEnumerable<T> first, IEnumerable<T> second)
	{
		if (first == null)
		{
			return second == null;
		}
		IEnumerator<T> enumerator = first.GetEnumerator();
		IEnumerator<T> enumerator2 = second.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (!enumerator2.MoveNext())
			{
				return false;
			}
			T current = enumerator.Current;
			T current2 = enumerator2.Current;
			if (current == null)
			{
				if (current2 != null)
				{
					return false;
				}
			}
			else if (!current.Equals(current2))
			{
				return false;
			}
		}
		return !enumerator2.MoveNext();
	}

	/// <summary>
	/// XOR combining ignores order and nulls, and equal items cancel out, e.g. {a, a} hashes to 0,
	/// the same as an empty list.
	/// </summary>
	protected static int SequenceHashCode<T>(IEnumerable<T> items)
	{
		if (items == null)
		{
			return 0;
		}
		int hash = 0;
		foreach (T item in items)
		{
			if (item != null)
			{
				hash ^= item.GetHashCode();
			}
		}
		return hash;
	}

	protected static float ParseFloat(string text)
	{
		string value = text;
		return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat);
	}

	protected static int ParseInt(string text)
	{
		string value = text;
		return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat);
	}

	protected static void ThrowMissingAttribute(XmlReader reader, string attributeName)
	{
		ThrowXmlError(string.Format(ResourceStrings4.GetString(-194551736), attributeName, reader.Name), reader, null);
	}

	protected static void ThrowUnexpectedElement(XmlReader reader)
	{
		ThrowXmlError(string.Format(ResourceStrings4.GetString(-194551709), reader.Name), reader, null);
	}

	protected static void ThrowInvalidAttribute(XmlReader reader, string attributeName, string elementName)
	{
		ThrowXmlError(string.Format(ResourceStrings4.GetString(-194551666), attributeName, elementName ?? reader.Name), reader, null);
	}

	/// <summary>
	/// Always throws, adding the line and position when the reader can report them.
	/// </summary>
	protected static void ThrowXmlError(string message, XmlReader reader, Exception inner)
	{
		IXmlLineInfo xmlLineInfo = reader as IXmlLineInfo;
		if (xmlLineInfo == null || !xmlLineInfo.HasLineInfo())
		{
			throw new XmlException(message);
		}
		throw new XmlException(message, null, xmlLineInfo.LineNumber, xmlLineInfo.LinePosition);
	}
}
