/*
 * Holds an immutable name and location that can be read from and written to an XML element,
 * compared by value and mapped to a component size. The direct constructor requires a location.
 * Equality and the hash both combine name and location, and a null name hashes as empty.
 */
using System;
using System.Xml;

internal sealed class NamedReference : XmlSerializable
{
	private readonly string name;

	private readonly string location;

	public NamedReference(string location, string name)
	{
		if (string.IsNullOrEmpty(location))
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194549190));
		}
		this.name = name;
		this.location = location;
	}

	public NamedReference(XmlReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194549195));
		}
		ExpectElement(reader, ResourceStrings4.GetString(-194549229));
		this.name = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549184), false);
		this.location = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549157), true);
		// Skip moves the reader past the whole element and any content, so the caller resumes
		// after it.
		reader.Skip();
	}

	public override void WriteXml(XmlWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194549162));
		}
		writer.WriteStartElement(ResourceStrings4.GetString(-194549229));
		WriteAttribute(writer, ResourceStrings4.GetString(-194549184), this.Name);
		WriteAttribute(writer, ResourceStrings4.GetString(-194549157), this.GetLocation());
		writer.WriteEndElement();
	}

	public string Name
	{
		get
		{
			return this.name;
		}
	}

	public string GetLocation()
	{
		return this.location;
	}

	public override bool Equals(object obj)
	{
		NamedReference other = obj as NamedReference;
		// The cast to object keeps the null test from calling the overloaded == operator.
		if ((object)other == null)
		{
			return false;
		}
		return other.Name == this.Name && other.GetLocation() == this.GetLocation();
	}

	public override int GetHashCode()
	{
		int num = this.GetLocation().GetHashCode();
		string name = this.Name ?? string.Empty;
		return num ^ name.GetHashCode();
	}

	public static bool operator ==(NamedReference a, NamedReference c)
	{
		if ((object)a == null)
		{
			// Two nulls are equal. A null and a non-null are not, because Equals rejects a null
			// argument.
			return (object)c == null;
		}
		return a.Equals(c);
	}

	public static bool operator !=(NamedReference a, NamedReference c)
	{
		return !(a == c);
	}

	public int GetComponentSize()
	{
		return NamedReference.GetComponentSize(this.location);
	}

	public static int GetComponentSize(string location)
	{
		// Only two location values are recognized, sized 1 and 16; any other value throws
		// NotSupportedException.
		if (location == ResourceStrings4.GetString(-194549151))
		{
			return 1;
		}
		if (location == ResourceStrings4.GetString(-194549123))
		{
			return 16;
		}
		throw new NotSupportedException(ResourceStrings4.GetString(-194549108));
	}
}
