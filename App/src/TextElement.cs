/*
 * Holds the string content of one XML element, read from an XmlReader and written back under the
 * same element name. The constructor checks that the reader is at the expected element, reads its
 * content as a string and stores it; WriteXml emits the tags around the text. Equality, hashing
 * and the == and != operators compare only the text.
 */
using System;
using System.Xml;

internal sealed class TextElement : XmlSerializable
{
    #region Properties

    private string value;

    #endregion Properties

    #region Constructors

    public TextElement(XmlReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194551199));

        XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194551226));

        reader.MoveToContent();

        // ReadElementContentAsString reads the element's text and moves the reader past its end
        // tag.
        SetText(reader.ReadElementContentAsString());
    }

    #endregion Constructors

    #region Value

    /// <summary>Return value of this instance.</summary>
    /// <returns>Value of instance.</returns>
    public string GetText()
    {
        return value;
    }

    /// <summary>Set value of instance.</summary>
    /// <param name="value">Value of instance.</param>
    public void SetText(string value)
    {
        this.value = value;
    }

    #endregion Value

    #region Public methods

    /// <summary>Write XML element to XmlWriter.</summary>
    /// <param name="writer">XmlWriter object.</param>
    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194551172));

        writer.WriteStartElement(ResourceStrings4.GetString(-194551226));

        // A null text writes an empty element instead of failing.
        if (GetText() != null)
        {
            writer.WriteString(GetText());
        }

        writer.WriteEndElement();
    }

    #endregion Public methods

    #region Utility methods

    public override bool Equals(object obj)
    {
        TextElement other = obj as TextElement;

        if ((object)other == null)
            return false;
        else
            return (other.GetText() == GetText());
    }

    public override int GetHashCode()
    {
        string hStr = GetText();
        // Null text hashes like an empty string, so null and "" share a hash code while still
        // comparing unequal.
        if (hStr == null)
            hStr = string.Empty;

        return hStr.GetHashCode();
    }

    public static bool operator ==(TextElement a, TextElement b)
    {
        // Two null references are equal, and a null on only one side is unequal.
        if ((object)a == null)
            return ((object)b == null);

        return (a.Equals(b));
    }

    public static bool operator !=(TextElement a, TextElement b)
    {
        return !(a == b);
    }
    #endregion Utility methods
}
