/*
 * Holds one XML element with three optional string attributes. The XmlReader constructor and
 * WriteXml use the same element and attribute names, so an item written out reads back the same.
 * Equality and the hash code compare all three strings; the hash treats null as empty.
 */
using System;
using System.Xml;

internal sealed class XmlItem : XmlSerializable
{
    private string _value;
    private string _name;
    private string _description;

    public XmlItem(XmlReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194551052));
        }

        XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194544369));
        SetValue(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194550696), false));
        Name = XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549184), false);
        SetDescription(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194544363), true));
        // Moves past the whole element, including any child content, so the reader is left at the
        // next node.
        reader.Skip();
    }

    public string GetValue()
    {
        return _value;
    }

    public void SetValue(string value)
    {
        _value = value;
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public string GetDescription()
    {
        return _description;
    }

    public void SetDescription(string value)
    {
        _description = value;
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544337));
        }

        writer.WriteStartElement(ResourceStrings4.GetString(-194544369));

        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194550696), GetValue());
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549184), Name);
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194544363), GetDescription());
        writer.WriteEndElement();
    }

    public override int GetHashCode()
    {
        // A null and an empty string hash the same but do not compare equal. Because XOR is
        // order-free, swapping two of the values gives the same hash.
        string strA = GetValue() ?? string.Empty;
        string strC = Name ?? string.Empty;
        string strE = GetDescription() ?? string.Empty;
        return strA.GetHashCode() ^ strC.GetHashCode() ^ strE.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        XmlItem xmlItem = obj as XmlItem;

        if (xmlItem is null)
        {
            return false;
        }

        // String == compares ordinally, so values that differ only in case are not equal.
        return xmlItem.GetValue() == GetValue()
            && xmlItem.Name == Name
            && xmlItem.GetDescription() == GetDescription();
    }

    public static bool operator ==(XmlItem left, XmlItem right)
    {
        // Two nulls are equal; a null and a non-null item are not.
        return left is null ? right is null : left.Equals(right);
    }

    public static bool operator !=(XmlItem left, XmlItem right)
    {
        return !(left == right);
    }

    /// <summary>
    /// All three values start as null.
    /// </summary>
    public XmlItem()
    {
    }
}
