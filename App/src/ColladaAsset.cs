using System;
using System.IO;
using evveTix.CharacterAnimation.ImportExport.ColladaObjectModel;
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
        if (content.Length == 0)
        {
            WriteXmlObject(writer, contributor);
            WriteXmlObject(writer, unit);
        }
        writer.WriteEndElement();
    }

    public override bool Equals(object obj) => obj is ColladaAsset other && other.content == content;

    public override int GetHashCode() => content.GetHashCode();

    private ProfileEntry contributor;
    private DateTime created;
    private DateTime modified;
    private ScaleUnit unit;
    private ColladaUpAxis upAxis = ColladaUpAxis.Y_UP;

    /// <summary>
    /// The contributor and the unit are read from the kept content (their elements read
    /// themselves); created, modified and the up axis have hidden element names and are kept in
    /// memory, the up axis Y_UP unless set.
    /// </summary>
    public ProfileEntry GetContributor() => contributor ?? (contributor = ReadChild(ResourceStrings4.GetString(-194550454), reader => new ProfileEntry(reader)));

    public void SetContributor(ProfileEntry value) => contributor = value;

    public void SetCreated(DateTime value) => created = value;

    public void SetModified(DateTime value) => modified = value;

    public ScaleUnit GetUnit() => unit ?? (unit = ReadChild(ResourceStrings4.GetString(-194550465), reader => new ScaleUnit(reader)));

    public void SetUnit(ScaleUnit value) => unit = value;

    public ColladaUpAxis GetUpAxis() => upAxis;

    public void SetUpAxis(ColladaUpAxis value) => upAxis = value;

    private T ReadChild<T>(string elementName, Func<XmlReader, T> read) where T : class
    {
        using (XmlReader reader = XmlReader.Create(new StringReader(content), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == elementName)
                    return read(reader);
            }
        }
        return null;
    }
}
