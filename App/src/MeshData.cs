/*
 * Holds one mesh entry read from or written to XML: a category, a name and a list of
 * ColladaParameter items. The XmlReader constructor fills those from the element. ResolveSources
 * must then be called with the loaded BoneInfo list to turn three kinds of item into the
 * Positions, Normals and TexCoords arrays. WriteXml writes the category, name and items but not
 * the arrays. Equality and hashing also use only those three, so resolved geometry does not affect
 * them.
 */
using System;
using System.Collections.Generic;
using System.Xml;

internal sealed class MeshData : XmlSerializable
{
    #region Instance fields

    public SharpDX.Vector3[] Positions;

    public SharpDX.Vector3[] Normals;

    public SharpDX.Vector2[] TexCoords;

    private string category;

    private string name;

    /// <summary>
    /// Created once and never replaced. GetItems returns this list itself, so callers add to it
    /// directly, as the reader constructor does.
    /// </summary>
    private readonly IList<ColladaParameter> items = new List<ColladaParameter>();

    #endregion

    #region Instance constructors

    public MeshData() { }

    public MeshData(XmlReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545011));

        // The reader must sit on the expected element before any attribute is read.
        XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194544429));

        this.SetCategory(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549043), false));
        this.Name = XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549184), false);

        // Only child elements named by the single dictionary key become ColladaParameter items,
        // each appended in document order.
        XmlSerializable.ReadElements(
            reader,
            new Dictionary<string, Action>()
            {{ ResourceStrings4.GetString(-194551128), () => this.GetItems().Add(new ColladaParameter(reader)) }});

        // Moves the reader on past the node it rests on once the children have been read.
        reader.Skip();
    }

    #endregion

    /// <summary>
    /// Each item whose name equals one of three resource strings is looked up by its value in
    /// sources. A later item of the same kind replaces the array set by an earlier one, and an
    /// array with no matching item keeps its previous value, which is null on a new mesh.
    /// </summary>
    public void ResolveSources(IList<BoneInfo> sources)
    {
        foreach (ColladaParameter item in this.GetItems())
        {
            if (item.GetName() == ResourceStrings4.GetString(-194545226))
            {
                BoneInfo source = BoneInfo.Load2(sources, item.GetValue());
                this.Positions = source.GetFloatArray().ToVector3Array();
            }
            if (item.GetName() == ResourceStrings4.GetString(-194545211))
            {
                BoneInfo source = BoneInfo.Load2(sources, item.GetValue());
                this.Normals = source.GetFloatArray().ToVector3Array();
            }
            if (item.GetName() == ResourceStrings4.GetString(-194545198))
            {
                BoneInfo source = BoneInfo.Load2(sources, item.GetValue());
                this.TexCoords = source.GetFloatArray().ToVector2Array();
            }
        }
    }

    /// <summary>
    /// Joins a fixed resource-string prefix to each mesh's category and compares the result with
    /// the argument. Returns the first mesh that matches, or null when none does or the list is
    /// empty.
    /// </summary>
    public static MeshData FindByCategory(IList<MeshData> meshes, string category)
    {
        foreach (MeshData mesh in meshes)
        {
            if (ResourceStrings4.GetString(-194566019) + mesh.GetCategory() == category)
                return mesh;
        }

        return null;
    }

    #region Instance methods

    public string GetCategory()
    {
        return this.category;
    }

    public void SetCategory(string value)
    {
        this.category = value;
    }

    public string Name
    {
        get { return this.name; }
        set { this.name = value; }
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545000));

        writer.WriteStartElement(ResourceStrings4.GetString(-194544429));

        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549043), this.GetCategory());
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549184), this.Name);
        XmlSerializable.WriteXmlList<ColladaParameter>(writer, this.GetItems(), null);

        writer.WriteEndElement();
    }

    public IList<ColladaParameter> GetItems()
    {
        return this.items;
    }

    #endregion

    #region Object overrides

    public override bool Equals(object other)
    {
        return (other as MeshData) is MeshData mesh &&
               mesh.Name == this.Name &&
               mesh.GetCategory() == this.GetCategory() &&
               XmlSerializable.SequenceEqual<ColladaParameter>(mesh.GetItems(), this.GetItems());
    }

    public override int GetHashCode()
    {
        // A null category or name hashes as the empty string, and XOR combines the three parts.
        return (this.GetCategory() ?? string.Empty).GetHashCode() ^ (this.Name ?? string.Empty).GetHashCode() ^ XmlSerializable.SequenceHashCode<ColladaParameter>(this.GetItems());
    }

    #endregion

    #region Operator overloads

    /// <summary>
    /// Two nulls are equal and null against non-null is not; otherwise Equals decides.
    /// </summary>
    public static bool operator ==(MeshData mesh1, MeshData mesh2)
        => mesh1 is null ? mesh2 is null : mesh1.Equals(mesh2);

    public static bool operator !=(MeshData mesh1, MeshData mesh2)
        => !(mesh1 == mesh2);

    #endregion
}
