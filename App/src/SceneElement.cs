using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// COLLADA's material element (Project2's sources): id, name and the effect it instantiates,
/// which Project2.ResolveSource follows to set the texture or the tint that the loader gives the
/// meshes bound to it. The effect instance's element name is a hidden string that no file holds,
/// so it is kept in memory only.
/// </summary>
internal sealed class SceneElement : XmlSerializable
{
    private string key;
    private string name;
    private StringElement child;
    public SharpDX.Toolkit.Graphics.Texture2D texture;
    public SharpDX.Vector4 tint;

    public SceneElement(XmlReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));
        ExpectElement(reader, ResourceStrings4.GetString(-194551460));
        SetKey(ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549043), false));
        name = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549184), false);
        reader.Skip();
    }

    public string GetKey() => key;

    public void SetKey(string value) => key = value;

    /// <summary>
    /// The effect instance: its text is the effect's "#id".
    /// </summary>
    public StringElement GetChild() => child;

    public void SetChild(StringElement value) => child = value;

    /// <summary>
    /// The material whose key with the "#" prefix is key; null when none.
    /// </summary>
    public static SceneElement FindByKey(IList<SceneElement> items, string key)
    {
        foreach (SceneElement item in items)
        {
            if (ResourceStrings4.GetString(-194566019) + item.GetKey() == key)
                return item;
        }
        return null;
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException(nameof(writer));
        writer.WriteStartElement(ResourceStrings4.GetString(-194551460));
        WriteAttribute(writer, ResourceStrings4.GetString(-194549043), GetKey());
        WriteAttribute(writer, ResourceStrings4.GetString(-194549184), name);
        writer.WriteEndElement();
    }

    public override bool Equals(object obj)
    {
        SceneElement other = obj as SceneElement;
        return other != null && other.GetKey() == GetKey() && other.name == name;
    }

    public override int GetHashCode() => (GetKey() ?? string.Empty).GetHashCode() ^ (name ?? string.Empty).GetHashCode();
}
