/// <summary>
/// Record with a key, a name and child entries, stored as XML.
/// </summary>
internal sealed class NamedRecord : XmlSerializable
{
	/// <summary>
	/// Child entries.
	/// </summary>
	public readonly System.Collections.Generic.List<Catalog> Children = new System.Collections.Generic.List<Catalog>();

	private string key;
	private string name;

	/// <summary>
	/// Constructor.
	/// </summary>
	public NamedRecord()
	{
	}

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="xmlReader">Xml document</param>
	public NamedRecord(System.Xml.XmlReader xmlReader)
	{
		// Reassigns the list the field initializer already created, so each instance read from XML
		// starts with an empty child list.
		Children = new System.Collections.Generic.List<Catalog>();

		if (xmlReader == null)
			throw new System.ArgumentNullException("xmlReader");

		// The element must be the one Project2 reads records under; the key and name come from its
		// id and name attributes.
		ExpectElement(xmlReader, ResourceStrings4.GetString(-194551473));

		SetKey(ReadOptionalAttribute(xmlReader, ResourceStrings4.GetString(-194549043), false));

		Name = ReadOptionalAttribute(xmlReader, ResourceStrings4.GetString(-194549184), false);

		// Only "ignore" elements become children, one Catalog per element, kept in document order.
		ReadElements(xmlReader, new System.Collections.Generic.Dictionary<string, System.Action>
		{
			{ "ignore", () => Children.Add(new Catalog(xmlReader)) }
		});

		// Moves the reader past the record element so the caller continues at the next sibling.
		xmlReader.Skip();
	}

	/// <summary>
	/// Get the key.
	/// </summary>
	/// <returns></returns>
	public string GetKey()
	{
		return key;
	}

	/// <summary>
	/// Set the key.
	/// </summary>
	public void SetKey(string id)
	{
		key = id;
	}

	/// <summary>
	/// Get or set the name.
	/// </summary>
	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	/// <summary>
	/// Find the first record whose prefixed key matches.
	/// </summary>
	/// <param name="avatars">Records to search</param>
	/// <param name="id">Key to find</param>
	/// <returns></returns>
	public static NamedRecord FindByKey(System.Collections.Generic.IList<NamedRecord> avatars, string id)
	{
		foreach (NamedRecord TPose in avatars)
		{
			// Stored keys carry no prefix, so the id must be the key with the "#" prefix. A null key
			// concatenates as empty and matches the prefix alone.
			if (ResourceStrings4.GetString(-194566019) + TPose.GetKey() != id)
				continue;

			return TPose;
		}

		// Returns null when nothing matches or the list is empty.
		return null;
	}

	/// <summary>
	/// Write the record as XML.
	/// </summary>
	/// <param name="xmlWriter">Xml document</param>
	public override void WriteXml(System.Xml.XmlWriter xmlWriter)
	{
		if (xmlWriter == null)
			throw new System.ArgumentNullException("xmlWriter");

		xmlWriter.WriteStartElement(ResourceStrings4.GetString(-194551473));

		WriteAttribute(xmlWriter, ResourceStrings4.GetString(-194549043), GetKey());
		WriteAttribute(xmlWriter, ResourceStrings4.GetString(-194549184), Name);

		// Children are written in list order, which is the order Equals compares.
		WriteXmlList(xmlWriter, Children, null);

		xmlWriter.WriteEndElement();
	}

	/// <summary>
	/// Equals.
	/// </summary>
	/// <param name="obj"></param>
	public override bool Equals(object obj)
	{
		NamedRecord settings = (obj as NamedRecord);
		if (null == (object)settings)
			return false;

		// Children must match in sequence, so the same entries in a different order make the
		// records unequal.
		return (settings.Name == Name) && (settings.GetKey() == GetKey()) && SequenceEqual(settings.Children, Children);
	}

	/// <summary>
	/// Hash code.
	/// </summary>
	public override int GetHashCode()
	{
		// Null key and null name hash like empty strings, keeping the hash in step with Equals.
		return (GetKey() ?? string.Empty).GetHashCode() ^ (Name ?? string.Empty).GetHashCode() ^ SequenceHashCode(Children);
	}

	/// <summary>
	/// Equality.
	/// </summary>
	/// <param name="left">Left record</param>
	/// <param name="right">Right record</param>
	/// <returns></returns>
	public static bool operator ==(NamedRecord left, NamedRecord right)
	{
		// Casts to object so the check does not call this operator recursively.
		if (null == (object)left)
			return (null == (object)right);

		return left.Equals(right);
	}
	/// <summary>
	/// Inequality.
	/// </summary>
	/// <param name="left">Left record</param>
	/// <param name="right">Right record</param>
	/// <returns></returns>
	public static bool operator !=(NamedRecord left, NamedRecord right)
	{
		return !(left == right);
	}
}
