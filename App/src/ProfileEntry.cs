/// <summary>
/// Stores five text fields and reads or writes them as child elements of one XML element. The
/// reading constructor checks the element name, then maps each child element name to a callback on
/// ElementReader. Each callback reads that element's trimmed text into the matching field. Fields
/// whose elements are absent stay null. WriteXml writes all five children in a fixed order, writing
/// nulls as empty text. Equality and hashing are value-based over all five fields.
/// </summary>
internal sealed class ProfileEntry : XmlSerializable
{
    private string identifier;

    private string label;

    private string category;

    private string tag;

    private string notes;

    public ProfileEntry(System.Xml.XmlReader reader)
    {
        // The helper carries the reader and owner into the parameterless callbacks registered
        // below.
        ElementReader c = new ElementReader();
        c.reader = reader;
        c.owner = this;
        if (c.reader == null)
        {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194550641));
        }

        ExpectElement(c.reader, ResourceStrings4.GetString(-194550454));
        System.Collections.Generic.Dictionary<string, System.Action> v;
        v = new System.Collections.Generic.Dictionary<string, System.Action>();
        v.Add(ResourceStrings4.GetString(-194550630), c.ReadIdentifier);
        v.Add(ResourceStrings4.GetString(-194550633), c.ReadLabel);
        v.Add(ResourceStrings4.GetString(-194550596), c.ReadCategory);
        v.Add(ResourceStrings4.GetString(-194550581), c.ReadTag);
        v.Add(ResourceStrings4.GetString(-194550565), c.ReadNotes);
        // Children can appear in any order; a field whose element repeats keeps the last value
        // read.
        ReadElements(c.reader, v);
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        if (writer == null)
        {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194550547));
        }

        writer.WriteStartElement(ResourceStrings4.GetString(-194550454));
        // Writing null as empty text means a null field reads back as an empty string after a
        // round trip, and Equals treats that as different from null.
        writer.WriteElementString(ResourceStrings4.GetString(-194550630), GetIdentifier() ?? string.Empty);
        writer.WriteElementString(ResourceStrings4.GetString(-194550633), GetLabel() ?? string.Empty);
        writer.WriteElementString(ResourceStrings4.GetString(-194550596), GetCategory() ?? string.Empty);
        writer.WriteElementString(ResourceStrings4.GetString(-194550581), GetTag() ?? string.Empty);
        writer.WriteElementString(ResourceStrings4.GetString(-194550565), GetNotes() ?? string.Empty);
        writer.WriteEndElement();
    }

    public string GetIdentifier()
    {
        return identifier;
    }

    public void SetIdentifier(string value)
    {
        identifier = value;
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public string GetCategory()
    {
        return category;
    }

    public void SetCategory(string value)
    {
        category = value;
    }

    public string GetTag()
    {
        return tag;
    }

    public void SetTag(string value)
    {
        tag = value;
    }

    public string GetNotes()
    {
        return notes;
    }

    public void SetNotes(string value)
    {
        notes = value;
    }

    /// <summary>
    /// Element text is read with entities resolved and trimmed, so surrounding whitespace is
    /// dropped.
    /// </summary>
    private static string ReadTrimmedContent(System.Xml.XmlReader r)
    {
        string v0;
        v0 = r.ReadElementContentAsString();
        // A null result is turned into an empty string, so a field read from XML is never null.
        return v0 == null ? string.Empty : v0.Trim();
    }

    public override bool Equals(object obj)
    {
        ProfileEntry c = obj as ProfileEntry;
        if ((object)c == null)
        {
            return false;
        }

        // Uses ordinal string equality per field, so a null and an empty string differ here.
        return c.GetIdentifier() == GetIdentifier()
            && c.GetCategory() == GetCategory()
            && c.GetTag() == GetTag()
            && c.GetNotes() == GetNotes()
            && c.GetLabel() == GetLabel();
    }

    public override int GetHashCode()
    {
        // XOR lets equal values cancel; for example, a tag and notes that are both "x" contribute
        // 0 together.
        return (GetIdentifier() ?? string.Empty).GetHashCode()
            ^ (GetCategory() ?? string.Empty).GetHashCode()
            ^ (GetTag() ?? string.Empty).GetHashCode()
            ^ (GetNotes() ?? string.Empty).GetHashCode()
            ^ (GetLabel() ?? string.Empty).GetHashCode();
    }

    public static bool operator ==(ProfileEntry markerData1, ProfileEntry markerData2)
    {
        // Two nulls are equal; otherwise Equals decides, and it rejects a null argument.
        if ((object)markerData1 == null)
        {
            return (object)markerData2 == null;
        }

        return markerData1.Equals(markerData2);
    }

    public static bool operator !=(ProfileEntry markerData1, ProfileEntry markerData2)
    {
        return !(markerData1 == markerData2);
    }

    /// <summary>
    /// Each method reads the element the reader is on into one field of owner, so the owner must be
    /// set before ReadElements runs.
    /// </summary>
    private sealed class ElementReader
    {
        public ProfileEntry owner;

        public System.Xml.XmlReader reader;

        internal void ReadIdentifier()
        {
            owner.SetIdentifier(ProfileEntry.ReadTrimmedContent(reader));
        }

        internal void ReadLabel()
        {
            owner.SetLabel(ProfileEntry.ReadTrimmedContent(reader));
        }

        internal void ReadCategory()
        {
            owner.SetCategory(ProfileEntry.ReadTrimmedContent(reader));
        }

        internal void ReadTag()
        {
            owner.SetTag(ProfileEntry.ReadTrimmedContent(reader));
        }

        internal void ReadNotes()
        {
            owner.SetNotes(ProfileEntry.ReadTrimmedContent(reader));
        }
    }

    /// <summary>
    /// Leaves every field null until it is set or read.
    /// </summary>
    public ProfileEntry()
    {
    }
}
