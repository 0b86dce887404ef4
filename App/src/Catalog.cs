using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// An effect's profile (NamedRecord's children): its technique (XmlConfigElement: the shading
/// model with its diffuse texture or colour) and its parameters, which the texture names by sid.
/// The profile keeps the element name it was read under; the parameters' element names are
/// hidden strings that no file holds, so they are kept in memory only.
/// </summary>
internal sealed class Catalog : XmlSerializable
{
    private readonly string elementName;
    private XmlConfigElement settings;
    private readonly List<ProfileParameter> entries = new List<ProfileParameter>();

    public Catalog(XmlReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));
        elementName = reader.Name;
        // The technique is read under the element name that XmlConfigElement itself expects.
        ReadElements(reader, new Dictionary<string, Action>
        {
            { "sensor", () => settings = new XmlConfigElement(reader) }
        });
    }

    public XmlConfigElement GetSettings() => settings;

    public IList<ProfileParameter> GetEntries() => entries;

    /// <summary>
    /// The parameter with this sid; null when none.
    /// </summary>
    public ProfileParameter FindEntry(string key) => entries.Find(entry => entry.GetKey() == key);

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException(nameof(writer));
        writer.WriteStartElement(elementName);
        WriteXmlObject(writer, settings);
        writer.WriteEndElement();
    }

    public override bool Equals(object obj)
    {
        Catalog other = obj as Catalog;
        return other != null && other.elementName == elementName && Equals(other.settings, settings);
    }

    public override int GetHashCode() => (elementName ?? string.Empty).GetHashCode() ^ (settings == null ? 0 : settings.GetHashCode());
}

/// <summary>
/// One parameter of an effect's profile, found by its sid: a sampler (its source names the
/// surface parameter) or a surface (its content names the image).
/// </summary>
internal sealed class ProfileParameter
{
    private readonly string key;
    private XmlContainer settings;
    private XmlContainer options;

    public ProfileParameter(string key)
    {
        this.key = key;
    }

    public string GetKey() => key;

    public XmlContainer GetSettings() => settings;

    public void SetSettings(XmlContainer value) => settings = value;

    public XmlContainer GetOptions() => options;

    public void SetOptions(XmlContainer value) => options = value;
}
