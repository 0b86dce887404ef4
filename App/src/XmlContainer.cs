/*
 * Holds one TextElement2 that is read from and written to an XML element, with the same resource
 * string naming the element in both directions. The constructor hands the reader to ExpectElement
 * and then to ReadElements with a one-entry table, whose action parses a TextElement2 and stores
 * it through SetContent. WriteXml wraps the content in that element through WriteXmlObject, and
 * equality and hashing follow the content alone.
 */
using System;
using System.Collections.Generic;
using System.Xml;

internal sealed class XmlContainer : XmlSerializable
{
    private TextElement2 content;

    public XmlContainer(XmlReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545578));
        }

        XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194543758));
        XmlSerializable.ReadElements(reader, new Dictionary<string, Action>
        {
            { ResourceStrings4.GetString(-194548740), () => SetContent(new TextElement2(reader)) }
        });
        // XmlReader.Skip moves the reader past its current node and any children before control
        // returns to the caller.
        reader.Skip();
    }

    public TextElement2 GetContent()
    {
        return content;
    }

    public void SetContent(TextElement2 value)
    {
        content = value;
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545567));
        }

        writer.WriteStartElement(ResourceStrings4.GetString(-194543758));
        XmlSerializable.WriteXmlObject(writer, GetContent());
        writer.WriteEndElement();
    }

    public override bool Equals(object obj)
    {
        XmlContainer other = obj as XmlContainer;
        if (other is null)
        {
            return false;
        }

        // Compares the contents with TextElement2's == operator rather than calling Equals.
        return other.GetContent() == GetContent();
    }

    public override int GetHashCode()
    {
        // Without content the hash is 0, so all empty containers share one hash.
        if (GetContent() == null)
        {
            return 0;
        }

        return GetContent().GetHashCode();
    }

    public static bool operator ==(XmlContainer left, XmlContainer right)
    {
        if (left is null)
        {
            return right is null;
        }

        return left.Equals(right);
    }

    public static bool operator !=(XmlContainer left, XmlContainer right)
    {
        return !(left == right);
    }
}
