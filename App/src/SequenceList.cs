/*
 * Holds a count, start index, step, label and list of named references, and writes them to XML and
 * reads them back. A float list gives Count equal to its length divided by step. A string list
 * gives Count equal to its length. Both add a label prefix to the list's name and leave the
 * entries empty. The XML constructor reads the same element and attribute names that WriteXml
 * writes, with start index defaulting to 0 and step to 1. Equality and the hash cover all five
 * parts, entries in order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

internal sealed class SequenceList : XmlSerializable
{
    private int count;
    private int startIndex;
    private string label;
    private int step;
    private readonly IList<NamedReference> entries = new List<NamedReference>();

    /// <summary>
    /// Every other constructor chains here, so count 0, start index 0 and step 1 hold unless they
    /// are overwritten.
    /// </summary>
    public SequenceList()
    {
        this.Count = 0;
        this.SetStartIndex(0);
        this.SetStep(1);
    }

    public SequenceList(NamedFloatList list, int step) : this()
    {
        if (list == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194548873));
        }
        // Step is checked before the modulo and the division below, so neither can divide by zero.
        if (step < 1)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194548862));
        }
        // With 12 values and step 3, Count is 4; with 10 values and step 3, this throws.
        if (list.Count % step != 0)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194548835));
        }
        this.SetStep(step);
        this.Count = list.Count / step;
        this.SetLabel(ResourceStrings4.GetString(-194566019) + list.GetName());
    }

    public SequenceList(NamedStringList list) : this()
    {
        if (list == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194548789));
        }
        this.Count = list.Count;
        this.SetLabel(ResourceStrings4.GetString(-194566019) + list.GetName());
    }

    public SequenceList(XmlReader reader) : this()
    {
        if (reader == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194548794));
        }
        XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194548783));
        // Unlike start index and step, no default is passed for the count.
        this.Count = XmlSerializable.ReadIntAttribute(reader, ResourceStrings4.GetString(-194548768), null);
        this.SetLabel(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194548740), true));
        this.SetStartIndex(XmlSerializable.ReadIntAttribute(reader, ResourceStrings4.GetString(-194549239), 0));
        this.SetStep(XmlSerializable.ReadIntAttribute(reader, ResourceStrings4.GetString(-194549242), 1));
        // Each matching child element adds one reference, in document order.
        XmlSerializable.ReadElements(reader, new Dictionary<string, Action>
        {
            {
                ResourceStrings4.GetString(-194549229),
                delegate ()
                {
                    this.entries.Add(new NamedReference(reader));
                }
            }
        });
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194549201));
        }
        // The element and attribute names match those in the reading constructor, so written
        // output can be read back.
        writer.WriteStartElement(ResourceStrings4.GetString(-194548783));
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194548768), this.Count);
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549239), this.GetStartIndex());
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549242), this.GetStep());
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194548740), this.GetLabel());
        XmlSerializable.WriteXmlList<NamedReference>(writer, this.GetEntries(), null);
        writer.WriteEndElement();
    }

    public int Count
    {
        get
        {
            return this.count;
        }
        set
        {
            this.count = value;
        }
    }

    public int GetStartIndex()
    {
        return this.startIndex;
    }

    public void SetStartIndex(int value)
    {
        this.startIndex = value;
    }

    public string GetLabel()
    {
        return this.label;
    }

    public void SetLabel(string value)
    {
        this.label = value;
    }

    public int GetStep()
    {
        return this.step;
    }

    public void SetStep(int value)
    {
        this.step = value;
    }

    public IList<NamedReference> GetEntries()
    {
        return this.entries;
    }

    public override bool Equals(object obj)
    {
        SequenceList other = obj as SequenceList;
        if ((object)other == null)
        {
            return false;
        }
        // String equality compares the label by value, and two null labels count as equal.
        return other.Count == this.Count
            && other.GetStartIndex() == this.GetStartIndex()
            && other.GetLabel() == this.GetLabel()
            && other.GetStep() == this.GetStep()
            && XmlSerializable.SequenceEqual<NamedReference>(other.GetEntries(), this.GetEntries());
    }

    public override int GetHashCode()
    {
        // A null label hashes like an empty one. Equals still tells them apart, which only costs a
        // hash collision.
        return this.Count
            ^ this.GetStartIndex()
            ^ this.GetStep()
            ^ (this.GetLabel() ?? string.Empty).GetHashCode()
            ^ XmlSerializable.SequenceHashCode<NamedReference>(this.GetEntries());
    }

    public static bool operator ==(SequenceList left, SequenceList right)
    {
        // The casts to object stop this operator from calling itself. Two nulls are equal, and
        // null against an instance is not.
        if ((object)left == null)
        {
            return (object)right == null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(SequenceList left, SequenceList right)
    {
        return !(left == right);
    }
}
