using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Datenklasse (serialisierbar) für Skelett.
/// </summary>
internal sealed class ConfigurationSection : XmlSerializable
{
    private string version;
    private readonly IList<BoneInfo> entries = new List<BoneInfo>();
    private readonly IList<MeshData> rules = new List<MeshData>();
    private readonly IList<XmlMeshBase> handlers = new List<XmlMeshBase>();

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse.
    /// </summary>
    public ConfigurationSection()
    {
    }

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse aus serialisierten Daten.
    /// </summary>
    /// <param name="reader">Argument.</param>
    public ConfigurationSection(System.Xml.XmlReader reader)
    {
        entries = new List<BoneInfo>();
        rules = new List<MeshData>();
        handlers = new List<XmlMeshBase>();

        var context = new XmlReadContext();
        context.reader = reader;
        context.owner = this;

        if (context.reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        ExpectElement(context.reader, ResourceStrings4.GetString(-194550809));
        // Child elements are matched by the names their classes read and may come in any order;
        // the three mesh element kinds become different handler types.
        ReadElements(context.reader, new Dictionary<string, Action>
        {
            { ResourceStrings4.GetString(-194548740), context.ReadEntry },
            { ResourceStrings4.GetString(-194544429), context.ReadRule },
            { ResourceStrings4.GetString(-194544414), context.ReadHandlerOne },
            { ResourceStrings4.GetString(-194544398), context.ReadHandlerTwo },
            { ResourceStrings4.GetString(-194543871), context.ReadHandlerThree },
        });

        // Linking runs only after all children are read, so joints may follow the mesh data.
        // Handlers are built last because they take the resolved mesh data.
        foreach (var item in GetRules())
        {
            item.ResolveSources(GetEntries());
        }

        foreach (var item in GetHandlers())
        {
            item.Build(GetEntries(), GetRules());
        }

        // Moves the reader past this element's end tag.
        context.reader.Skip();
    }

    /// <inheritdoc/>
    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        writer.WriteStartElement(ResourceStrings4.GetString(-194550809));

        WriteXmlList(writer, GetEntries(), null);
        WriteXmlList(writer, GetRules(), null);
        WriteXmlList(writer, GetHandlers(), null);

        writer.WriteEndElement();
    }

    /// <summary>
    /// Ruft die Version ab.
    /// </summary>
    public string GetVersion() => this.version;

    /// <summary>
    /// Legt die Version fest.
    /// </summary>
    public void SetVersion(string value) => this.version = value;

    /// <summary>
    /// Ruft den Namen ab oder legt diesen fest.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Ruft die Liste der Gelenke ab.
    /// </summary>
    public IList<BoneInfo> GetEntries() => this.entries;

    /// <summary>
    /// Ruft die Liste der Meshdaten ab.
    /// </summary>
    public IList<MeshData> GetRules() => this.rules;

    /// <summary>
    /// Ruft die Liste der Mesh-Erzeuger ab.
    /// </summary>
    public IList<XmlMeshBase> GetHandlers() => this.handlers;

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        if (!(obj is ConfigurationSection other))
        {
            return false;
        }

        // Name and version use string equality, so null and empty differ here, though GetHashCode
        // treats them alike.
        return other.Name == Name && other.GetVersion() == GetVersion() && SequenceEqual(other.GetEntries(), GetEntries()) && SequenceEqual(other.GetRules(), GetRules()) && SequenceEqual(other.GetHandlers(), GetHandlers());
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // A null Name or version hashes like an empty string. The lists are live, so changing them
        // changes the hash of a stored instance.
        return (GetVersion() ?? string.Empty).GetHashCode() ^ (Name ?? string.Empty).GetHashCode() ^ SequenceHashCode(GetEntries()) ^ SequenceHashCode(GetRules()) ^ SequenceHashCode(GetHandlers());
    }

    /// <inheritdoc/>
    public static bool operator ==(ConfigurationSection lhs, ConfigurationSection rhs)
    {
        // Casting to object keeps this operator from calling itself; two nulls are equal.
        if ((object)lhs != null)
        {
            return lhs.Equals(rhs);
        }

        return (object)rhs == null;
    }

    /// <inheritdoc/>
    public static bool operator !=(ConfigurationSection lhs, ConfigurationSection rhs)
    {
        return !(lhs == rhs);
    }

    private sealed class XmlReadContext
    {
        public ConfigurationSection owner;
        public System.Xml.XmlReader reader;

        internal void ReadEntry()
        {
            this.owner.GetEntries().Add(new BoneInfo(reader));
        }

        internal void ReadRule()
        {
            this.owner.GetRules().Add(new MeshData(reader));
        }

        internal void ReadHandlerOne()
        {
            this.owner.GetHandlers().Add(new MeshBuilder(reader));
        }

        internal void ReadHandlerTwo()
        {
            this.owner.GetHandlers().Add(new SkinnedMeshBuilder(reader));
        }

        internal void ReadHandlerThree()
        {
            this.owner.GetHandlers().Add(new XmlPolygonMesh(reader));
        }
    }
}
