/*
 * Reads and writes a list of Int32 values as the text of one XML element, and compares lists by
 * content. The reading constructor either reads a fixed count through XmlSerializable.ReadIntArray
 * or, when no positive count is given, splits the element text on whitespace and parses each
 * token. WriteXml writes each value in invariant culture, followed by a separator string.
 * Equality, hashing and the == and != operators all follow the sequence of items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// Represents a list of Int32 values stored as an XML element.
/// </summary>
internal sealed class XmlIntListElement:XmlSerializable {
    /// <summary>
    /// The field is readonly but the list is not. Changing its contents changes what Equals and
    /// GetHashCode return, so an instance used as a hash key must not be altered.
    /// </summary>
    public readonly IList<Int32> Items;
    public XmlIntListElement() {
        this.Items = new List<Int32>();
    }
    public XmlIntListElement(XmlReader reader,Int32 expectedSize) {
        if(reader == null) {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545322));
        }
        XmlSerializable.ExpectElement(reader,ResourceStrings4.GetString(-194545311));
        // Zero or a negative size selects the free-length path below.
        if(expectedSize > 0) {
            Int32[] data = XmlSerializable.ReadIntArray(reader,expectedSize);
            this.Items = new List<Int32>(data);
        } else {
            reader.MoveToContent();
            // A null content string is treated as empty, and RemoveEmptyEntries drops runs of
            // separators, so an empty element yields an empty list.
            String[] data = (reader.ReadElementContentAsString() ?? String.Empty).Split(XmlSerializable.WhitespaceSeparators,StringSplitOptions.RemoveEmptyEntries);
            this.Items = new List<Int32>(data.Length);
            for(Int32 i = 0;i < data.Length;i++) {
                this.Items.Add(XmlSerializable.ParseInt(data[i].Trim()));
            }
        }
    }
    public override void WriteXml(XmlWriter writer) {
        if(writer == null) {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545287));
        }
        writer.WriteStartElement(ResourceStrings4.GetString(-194545311));
        for(Int32 i = 0;i < this.Items.Count;i++) {
            // Invariant formatting keeps the text independent of the current culture. The
            // separator follows every value, including the last.
            writer.WriteString(this.Items[i].ToString(NumberFormatInfo.InvariantInfo));
            writer.WriteString(ResourceStrings4.GetString(-194553258));
        }
        writer.WriteEndElement();
    }
    public override Boolean Equals(Object obj) {
        XmlIntListElement other = obj as XmlIntListElement;
        // The object cast compares references without calling the overloaded == operator.
        if((object)other == null) {
            return false;
        }
        return XmlSerializable.SequenceEqual(other.Items,this.Items);
    }
    public override Int32 GetHashCode() {
        return XmlSerializable.SequenceHashCode(this.Items);
    }
    public static Boolean operator ==(XmlIntListElement left,XmlIntListElement right) {
        // Two nulls are equal. A null left with a non-null right is unequal, and a null right is
        // rejected by Equals.
        if((object)left == null) {
            return ((object)right == null);
        }
        return left.Equals(right);
    }
    public static Boolean operator !=(XmlIntListElement left,XmlIntListElement right) {
        return !(left == right);
    }
}
