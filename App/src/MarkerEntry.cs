/*
 * Defines an immutable entry with a name, a label, an integer index and an optional offset, which
 * round-trips through one XML element carrying them as attributes. The first constructor checks
 * that name and label are present. The second reads all four attributes and then moves the reader
 * past the element. WriteXml writes the offset attribute only when a value is present. Equals and
 * GetHashCode use all four fields, and the operators route through Equals.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;

internal sealed class MarkerEntry : XmlSerializable
{
	private readonly string name;
	private readonly string label;
	private readonly int index;
	private readonly int? offset;

	/// <summary>
	/// An empty name or label is rejected with ArgumentNullException, just as a null one is. The
	/// offset may be null here.
	/// </summary>
	public MarkerEntry(string name, string label, int index, int? offset)
	{
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194551177));
		}
		if (string.IsNullOrEmpty(label))
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194551166));
		}
		this.name = name;
		this.label = label;
		this.index = index;
		this.offset = offset;
	}
	
	public MarkerEntry(XmlReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194551139));
		}
		ExpectElement(reader, ResourceStrings4.GetString(-194551128));
		name = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194551132), true);
		label = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194548740), true);
		index = ReadIntAttribute(reader, ResourceStrings4.GetString(-194549239), default(int?));
		// The result is always wrapped in int?, so an entry read from XML always has an offset,
		// unlike one built by the other constructor.
		offset = new int?(ReadIntAttribute(reader, ResourceStrings4.GetString(-194551117), new int?(0)));
		// Skip advances past the whole element, including any child nodes, so the caller resumes
		// at the next sibling.
		reader.Skip();
	}
	
	public override void WriteXml(XmlWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194551091));
		}
		writer.WriteStartElement(ResourceStrings4.GetString(-194551128));
		WriteAttribute(writer, ResourceStrings4.GetString(-194551132), GetName());
		WriteAttribute(writer, ResourceStrings4.GetString(-194548740), GetLabel());
		WriteAttribute(writer, ResourceStrings4.GetString(-194549239), GetIndex());
		// A null offset produces no attribute at all instead of an empty one.
		if (GetOffset().HasValue)
		{
			WriteAttribute(writer, ResourceStrings4.GetString(-194551117), GetOffset().Value);
		}
		writer.WriteEndElement();
	}

	public string GetName()
	{
		return name;
	}

	public string GetLabel()
	{
		return label;
	}

	public int GetIndex()
	{
		return index;
	}

	public int? GetOffset()
	{
		return offset;
	}

	public override bool Equals(object obj)
	{
		MarkerEntry other = obj as MarkerEntry;
		// Casting to object avoids the overloaded ==, which would recurse into Equals.
		if ((object)other == null)
		{
			return false;
		}
		return other.GetName() == GetName() &&
			other.GetLabel() == GetLabel() &&
			other.GetIndex() == GetIndex() &&
			other.GetOffset() == GetOffset();
	}

	public override int GetHashCode()
	{
		// Under Nullable<int> rules a null offset hashes as 0, so it still takes part in the XOR.
		return GetName().GetHashCode() ^
			GetLabel().GetHashCode() ^
			GetIndex().GetHashCode() ^
			GetOffset().GetHashCode();
	}

	public static bool operator ==(MarkerEntry left, MarkerEntry right)
	{
		if ((object)left != null)
		{
			return left.Equals(right);
		}
		return (object)right == null;
	}

	public static bool operator !=(MarkerEntry left, MarkerEntry right)
	{
		return !(left == right);
	}
}
