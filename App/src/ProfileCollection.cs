/// <summary>
/// Holds a named list of string items and an optional settings part, and round-trips them through
/// XML. The reading constructor checks that the reader is on the expected element and takes the
/// name attribute. It then hands each child element, by name, to a small reader object that appends
/// an item or replaces the settings. WriteXml emits the element, the name attribute, the list and
/// the settings. Equality and hashing cover the name, the settings and the item sequence, so two
/// collections with the same items in a different order are unequal.
/// </summary>
internal sealed class ProfileCollection : XmlSerializable
{
    private string name;

    private XmlPart settings;

    public System.Collections.Generic.List<XmlStringValue> items = new System.Collections.Generic.List<XmlStringValue>();

    public ProfileCollection()
    {
    }

    public ProfileCollection(System.Xml.XmlReader reader)
    {
        items = new System.Collections.Generic.List<XmlStringValue>();
        // Parameterless Action callbacks cannot take arguments, so the reader and owner travel in
        // this helper object.
        CollectionReader d = new CollectionReader();
        d.reader = reader;
        d.owner = this;
        if (d.reader == null)
        {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194544326));
        }

        ExpectElement(d.reader, ResourceStrings4.GetString(-194544331));
        SetName(ReadOptionalAttribute(d.reader, ResourceStrings4.GetString(-194544363), true));
        System.Collections.Generic.Dictionary<string, System.Action> v2;
        v2 = new System.Collections.Generic.Dictionary<string, System.Action>();
        v2.Add(ResourceStrings4.GetString(-194544289), d.ReadItems);
        v2.Add(ResourceStrings4.GetString(-194550430), d.ReadSettings);
        // Each child element is routed to the callback registered under its name; repeated item
        // elements each append one entry.
        ReadElements(d.reader, v2);
        // Moves the reader past the current node once the children have been consumed.
        d.reader.Skip();
    }

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public XmlPart GetSettings()
    {
        return settings;
    }

    public void SetSettings(XmlPart value)
    {
        settings = value;
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        if (writer == null)
        {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194544274));
        }

        writer.WriteStartElement(ResourceStrings4.GetString(-194544331));
        WriteAttribute(writer, ResourceStrings4.GetString(-194544363), GetName());
        // Every item is written with no extra wrapper name, followed by the settings object.
        WriteXmlList<XmlStringValue>(writer, items, null);
        WriteXmlObject(writer, GetSettings());
        writer.WriteEndElement();
    }

    public override bool Equals(object obj)
    {
        ProfileCollection c = obj as ProfileCollection;
        if ((object)c == null)
        {
            return false;
        }

        // Items must match in count and order; the settings are compared with the equality
        // operator.
        return c.GetName() == GetName()
            && c.GetSettings() == GetSettings()
            && SequenceEqual<XmlStringValue>(c.items, items);
    }

    public override int GetHashCode()
    {
        // A null name hashes like an empty one; this is consistent with Equals, since equal names
        // always give equal hashes.
        int h = (GetName() ?? string.Empty).GetHashCode();
        int o;
        if (GetSettings() == null)
        {
            o = 0;
        }
        else
        {
            o = GetSettings().GetHashCode();
        }

        // XOR-combines the three parts; a collection with a null name, no settings and no items
        // hashes to the empty string's hash.
        return h ^ o ^ SequenceHashCode<XmlStringValue>(items);
    }

    public static bool operator ==(ProfileCollection markerDataCollection1, ProfileCollection markerDataCollection2)
    {
        // Two nulls are equal, and null never equals a non-null instance.
        if ((object)markerDataCollection1 == null)
        {
            return (object)markerDataCollection2 == null;
        }

        // Equals returns false for a null right side through its as-cast.
        return markerDataCollection1.Equals(markerDataCollection2);
    }

    public static bool operator !=(ProfileCollection markerDataCollection1, ProfileCollection markerDataCollection2)
    {
        return !(markerDataCollection1 == markerDataCollection2);
    }

    private sealed class CollectionReader
    {
        public ProfileCollection owner;

        public System.Xml.XmlReader reader;

        internal void ReadItems()
        {
            // Each call reads one item element from the reader and appends it, so the items keep
            // document order.
            owner.items.Add(new XmlStringValue(reader));
        }

        internal void ReadSettings()
        {
            // A later settings element replaces an earlier one instead of merging with it.
            owner.SetSettings(new XmlPart(reader));
        }
    }
}
