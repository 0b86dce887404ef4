/*
 * Stores one TextElement and writes it inside a single XML element whose name comes from
 * ResourceStrings4. The reader constructor reads the same element back. Equality compares the two
 * contents with TextElement's == operator, and the hash follows the content.
 */
using System;
using System.Collections.Generic;
using System.Xml;

internal sealed class XmlSection : XmlSerializable
{
    private TextElement value_field;

    /// <summary>
    /// Gets the content.
    /// </summary> 
    public TextElement GetContent()
    {
        return this.value_field;
    }

    public void SetContent(TextElement budValue)
    {
        this.value_field = budValue;
    } 

    public override void WriteXml(XmlWriter budWriter)
    {
        if (budWriter == null)
        {
            // A null writer is rejected before anything is written.
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544813));
        }

        budWriter.WriteStartElement(ResourceStrings4.GetString(-194543742));
        XmlSerializable.WriteXmlObject(budWriter, this.GetContent());
        budWriter.WriteEndElement();
    }

    public override bool Equals(object budObject)
    {
        XmlSection budData = budObject as XmlSection;
        // Casting to object makes this a plain null check instead of a call to the overloaded ==
        // operator, which would call Equals again.
        if (((object)budData) == null)
        {
            return false;
        }

        return budData.GetContent() == this.GetContent();
    }

    public override int GetHashCode()
    {
        // A section with no content hashes to 0.
        return this.GetContent()?.GetHashCode() ?? 0;
    }

    public static bool operator ==(XmlSection budDataX, XmlSection budDataY)
    {
        // Two null sections are equal, and a null and a non-null section are not.
        if (((object)budDataX) == null)
        {
            return ((object)budDataY) == null;
        }

        return budDataX.Equals(budDataY);
    }

    public static bool operator !=(XmlSection budDataX, XmlSection budDataY)
    {
        return !(budDataX == budDataY);
    }

    public XmlSection(XmlReader budReader)
    {
        if (budReader == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544808));
        }

        XmlSerializable.ExpectElement(budReader, ResourceStrings4.GetString(-194543742));
        // The only child handled is the one named by that resource key. If it is absent, the
        // content stays null.
        XmlSerializable.ReadElements(budReader, new Dictionary<string, Action>()
        {
            { ResourceStrings4.GetString(-194551226), () => this.SetContent(new TextElement(budReader)) }
        });

        // Skip then moves the reader past the node that ReadElements left it on.
        budReader.Skip();
    }
}
