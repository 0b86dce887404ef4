/*
 * Wraps at most one XmlPairParser child inside an element whose name the caller supplies, used
 * both when reading and when writing. Reading registers one child element name from
 * ResourceStrings4, and each matching child replaces the previously stored one; writing emits the
 * stored name around the child.
 */
using System;
using System.Collections.Generic;
using System.Xml;

internal sealed class NestedElement : XmlSerializable
{
    private XmlPairParser child;

    private string elementName;

    public NestedElement(string upperNodeName)
    {
        this.elementName = upperNodeName;
    }

    /// <summary>
    /// Читает XML из XmlReader, указав название вершины.
    /// </summary>
    public NestedElement(XmlReader Reader, string upperNodeName)
    {
        this.elementName = upperNodeName;
        if (Reader == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544711));
        }

        XmlSerializable.ExpectElement(Reader, upperNodeName);

        XmlSerializable.ReadElements(Reader, new Dictionary<string, Action>
        {
            {
                ResourceStrings4.GetString(-194549979), () => this.SetChild(new XmlPairParser(Reader))
            }
        });

        Reader.Skip();
    }

    public XmlPairParser GetChild()
    {
        return this.child;
    }

    public void SetChild(XmlPairParser value)
    {
        this.child = value;
    }

    public override void WriteXml(XmlWriter sorter)
    {
        if (sorter == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544716));
        }

        sorter.WriteStartElement(this.elementName);
        // The child may be null when none was read or set; WriteXmlObject receives it as is.
        XmlSerializable.WriteXmlObject(sorter, this.GetChild());
        sorter.WriteEndElement();
    }

    public override bool Equals(object other)
    {
        NestedElement element;
        var shift = other as NestedElement;

        if ((object)shift != null)
        {
            element = shift;
        }
        else
        {
            return false;
        }

        // The child is compared with ==, so the outcome follows XmlPairParser's own equality;
        // names compare as ordinal strings.
        return element.GetChild() == this.GetChild() && element.elementName == this.elementName;
    }

    public override int GetHashCode()
    {
        var hashCode = this.GetChild() != null
                           ? this.GetChild().GetHashCode()
                           : 0;
        // A null name hashes like an empty string, and a null child contributes 0.
        return hashCode ^ (this.elementName ?? string.Empty).GetHashCode();
    }

    public static bool operator ==(NestedElement a, NestedElement b)
    {
        NestedElement leftContainer = a;
        // Both null gives true; a null left side with a non-null right gives false.
        if ((object)leftContainer != null)
        {
            return leftContainer.Equals(b);
        }

        return (object)b == null;
    }

    public static bool operator !=(NestedElement a, NestedElement b)
    {
        NestedElement nestedElement = a;
        return !(nestedElement == b);
    }
}
