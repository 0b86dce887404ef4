using System;
using System.Xml;

/// <summary>
/// COLLADA's asset element (the metadata of a document or a controller). Its child elements'
/// names are hidden strings, so the content is kept as read and written back unchanged; a new
/// asset is empty.
/// </summary>
internal sealed class ColladaAsset : XmlSerializable
{
    private readonly string content;

    public ColladaAsset()
    {
        content = string.Empty;
    }

    public ColladaAsset(XmlReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));
        ExpectElement(reader, ResourceStrings4.GetString(-194550520));
        content = reader.ReadInnerXml();
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException(nameof(writer));
        writer.WriteStartElement(ResourceStrings4.GetString(-194550520));
        writer.WriteRaw(content);
        writer.WriteEndElement();
    }

    public override bool Equals(object obj) => obj is ColladaAsset other && other.content == content;

    public override int GetHashCode() => content.GetHashCode();
}
