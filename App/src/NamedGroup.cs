using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// XML-serializable group of scene items with an optional kind and name; equality compares name,
/// kind and the item sequence.
/// </summary>
sealed class NamedGroup : XmlSerializable
{
    string kind;

    string name;

    readonly IList<SceneNode2> items = new List<SceneNode2>();

    public NamedGroup()
    {
    }

    public NamedGroup(XmlReader reader)
    {
        // Reassigned although the field initializer already set it, so the reading constructor
        // starts from an empty list.
        items = new List<SceneNode2>();
        if (reader == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545005));
        }

        // Reading fails unless the reader is on the group element; kind and name are optional
        // attributes and may stay null.
        ExpectElement(reader, ResourceStrings4.GetString(-194551430));
        SetKind(ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549043), false));
        Name = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549184), false);
        // Each matching child element becomes one SceneNode2, added in document order, so a round
        // trip keeps item order.
        ReadElements(reader, new Dictionary<string, Action>
            {
                {
                    ResourceStrings4.GetString(-194543706), delegate
                    {
                        GetItems().Add(new SceneNode2(reader));
                    }
                }
            });
        // Moves the reader past this group so the caller continues with the next sibling.
        reader.Skip();
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544978));
        }

        writer.WriteStartElement(ResourceStrings4.GetString(-194551430));
        WriteAttribute(writer, ResourceStrings4.GetString(-194549043), GetKind());
        WriteAttribute(writer, ResourceStrings4.GetString(-194549184), Name);
        WriteXmlList(writer, GetItems(), null);
        writer.WriteEndElement();
    }

    public string GetKind()
    {
        return kind;
    }

    public void SetKind(string value)
    {
        kind = value;
    }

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

    public IList<SceneNode2> GetItems()
    {
        return items;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is NamedGroup other))
        {
            return false;
        }

        // Item order matters: the same items in another order do not compare equal.
        return other.Name == Name && other.GetKind() == GetKind() &&
               SequenceEqual(other.GetItems(), GetItems());
    }

    public override int GetHashCode()
    {
        // Null name or kind hashes as an empty string, matching Equals, where two nulls compare
        // equal.
        return (Name != null ? Name : string.Empty).GetHashCode() ^
               (GetKind() != null ? GetKind() : string.Empty).GetHashCode() ^
               SequenceHashCode(GetItems());
    }

    public static bool operator ==(NamedGroup lhs, NamedGroup rhs)
    {
        // Two null groups are equal; a null and a non-null group are not.
        if (lhs is null)
        {
            return rhs is null;
        }

        return lhs.Equals(rhs);
    }

    public static bool operator !=(NamedGroup lhs, NamedGroup rhs)
    {
        return !(lhs == rhs);
    }
}
