/*
 * Represents a named element holding an ordered list of ColladaParameter children, built from an
 * XmlReader and written back with the same element and attribute names from ResourceStrings4.
 * Equality and hashing cover the name and the items in order, so two separate instances with equal
 * contents compare equal.
 */
#pragma warning disable CS1591

using System.Collections.Generic;
using System.Xml;

internal sealed class NamedItemList : XmlSerializable
{
    private string name;

    private readonly IList<ColladaParameter> items = new List<ColladaParameter>();

    public NamedItemList()
    {
    }

    /// <summary>
    /// Читает XML из XmlReader.
    /// </summary>
    public NamedItemList(XmlReader Reader)
    {
        this.items = new List<ColladaParameter>();

        if (Reader == null)
        {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194545600));
        }

        XmlSerializable.ExpectElement(Reader, ResourceStrings4.GetString(-194549050));
        // The name is read through ReadOptionalAttribute, so it may stay null; each matching child
        // element adds one ColladaParameter read from the same reader, in document order.
        this.SetName(XmlSerializable.ReadOptionalAttribute(Reader, ResourceStrings4.GetString(-194549043), false));

        XmlSerializable.ReadElements(Reader, new Dictionary<string, System.Action>
        {
            { ResourceStrings4.GetString(-194551128), () => this.items.Add(new ColladaParameter(Reader)) }
        });

        // Skip advances the reader past the node it is on, leaving the caller positioned after it.
        Reader.Skip();
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194545573));
        }

        writer.WriteStartElement(ResourceStrings4.GetString(-194549050));
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549043), this.GetName());

        XmlSerializable.WriteXmlList<ColladaParameter>(writer, this.GetItems(), null);
        writer.WriteEndElement();
    }

    public string GetName()
    {
        return this.name;
    }

    public void SetName(string name)
    {
        this.name = name;
    }

    public IList<ColladaParameter> GetItems()
    {
        return this.items;
    }

    public override bool Equals(object other)
    {
        var list = other as NamedItemList;
        // The cast to object avoids the overloaded == operator, which would call Equals again.
        if ((object)list == null)
        {
            return false;
        }

        return list.GetName() == this.GetName() && XmlSerializable.SequenceEqual<ColladaParameter>(list.GetItems(), this.GetItems());
    }

    /// <summary>
    /// Serves as hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current object.
    /// </returns>
    public override int GetHashCode()
    {
        // A null name hashes as 0, matching Equals, which treats two null names as equal.
        int hashCode = this.GetName() != null
                           ? this.GetName().GetHashCode()
                           : 0;
        return hashCode ^ XmlSerializable.SequenceHashCode<ColladaParameter>(this.GetItems());
    }

    public static bool operator ==(NamedItemList a, NamedItemList b)
    {
        if ((object)a != null)
        {
            return a.Equals(b);
        }

        return (object)b == null;
    }

    public static bool operator !=(NamedItemList a, NamedItemList b)
    {
        return !(a == b);
    }
}
