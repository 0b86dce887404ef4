using System;
using System.Linq;
using System.Xml;

sealed class TextElement2 : XmlSerializable
{
    #region Xml Attributes

    private string _file;

    public TextElement2(XmlReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }

        XmlSerializable.ExpectElement(reader, "avatar");

        reader.MoveToContent();

        SetText(reader.ReadElementContentAsString());
    }

    public string GetText()
    {
        return _file;
    }

    public void SetText(string value)
    {
        _file = value;
    }

    #endregion

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }

        writer.WriteStartElement("avatar");

        if (GetText() != null)
        {
            writer.WriteString(GetText());
        }

        writer.WriteEndElement();
    }

    #region Equals

    public override bool Equals(object obj)
    {
        TextElement2 other = obj as TextElement2;

        if (other == null)
        {
            return false;
        }

        return other.GetText() == GetText();
    }

    public override int GetHashCode()
    {
        string s = GetText();

        if (s == null) s = string.Empty;

        return s.GetHashCode();
    }

    public static bool operator ==(TextElement2 a, TextElement2 b)
    {
        if (((object)a == null) || ((object)b == null))
        {
            return ((object)a == null) && ((object)b == null);
        }

        return a.Equals(b);
    }

    public static bool operator !=(TextElement2 a, TextElement2 b)
    {
        return !(a == b);
    }

    #endregion

}
