using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

/// <summary>
/// Immutable named list of strings that is read from and written to XML, with value equality on
/// name and items.
/// </summary>
internal sealed class NamedStringList : XmlSerializable, IReadOnlyList<string>
{
	private readonly IList<string> items;
	private readonly string name;

	public NamedStringList(string name, IEnumerable<string> values)
	{
		if (string.IsNullOrEmpty(name))
			throw new ArgumentNullException(ResourceStrings4.GetString(-194543829));
		if (values == null)
			throw new ArgumentNullException(ResourceStrings4.GetString(-194543834));
		this.name = name;
		// Copies the values, so changes made later to the source collection do not show through.
		items = new List<string>(values).AsReadOnly();
	}

	public NamedStringList(XmlReader reader)
	{
		if (reader == null)
			throw new ArgumentNullException(ResourceStrings4.GetString(-194543823));
		XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194543796));
		// The name attribute is optional when reading, so a list read from XML may have a null
		// name, unlike one built by the first constructor.
		name = XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549043), false);
		int count = XmlSerializable.ReadIntAttribute(reader, ResourceStrings4.GetString(-194548768), default(int?));
		string[] values = XmlSerializable.ReadStringArray(reader, count);
		List<string> list = new List<string>(count);
		foreach (string value in values)
			list.Add(value.Trim());
		items = list.AsReadOnly();
	}

	public override void WriteXml(XmlWriter writer)
	{
		if (writer == null)
			throw new ArgumentNullException(ResourceStrings4.GetString(-194543779));
		writer.WriteStartElement(ResourceStrings4.GetString(-194543796));
		XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549043), GetName());
		XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194548768), items.Count);
		for (int i = 0; i < items.Count; i++)
		{
			// Starts a new line every sixteen items to keep the text readable; for example 40
			// items give three lines.
			if (i % 16 == 0)
				writer.WriteString(Environment.NewLine);
			writer.WriteString(items[i]);
			writer.WriteString(ResourceStrings4.GetString(-194553258));
		}
		writer.WriteEndElement();
	}

	public int Count
	{
		get { return items.Count; }
	}

	public string GetName()
	{
		return name;
	}

	public string[] ToStringArray()
	{
		return items.ToArray();
	}

	public override bool Equals(object obj)
	{
		NamedStringList other = obj as NamedStringList;
		if (ReferenceEquals(other, null))
			return false;
		return other.GetName() == GetName() && XmlSerializable.SequenceEqual(other.items, items);
	}

	public override int GetHashCode()
	{
		// A null name hashes as empty so lists read without a name can still be hashed.
		return (GetName() ?? string.Empty).GetHashCode() ^ XmlSerializable.SequenceHashCode(items);
	}

	public static bool operator ==(NamedStringList left, NamedStringList right)
	{
		if (ReferenceEquals(left, null))
			return ReferenceEquals(right, null);
		return left.Equals(right);
	}

	public static bool operator !=(NamedStringList left, NamedStringList right)
	{
		return !(left == right);
	}

	public string this[int index]
	{
		get { return items[index]; }
	}

	public IEnumerator<string> GetEnumerator()
	{
		return items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
