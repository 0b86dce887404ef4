/*
 * Holds a skinned mesh's vertices with per-vertex bone indices and weights, and reads and writes
 * its XML form. The reader constructor checks the element name given by the subclass, reads name,
 * count and label attributes, then routes child elements into node markers, channel settings and
 * weight lists. WriteXml writes the same attributes plus nodes and weights but not channels, and
 * equality and hashing likewise cover name, count, label, nodes and weights only.
 * TransformVertices and BlendVertex rewrite vertex positions and normals in place, the latter as a
 * weighted blend over a scene node's bone matrices.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Skinned mesh data that is read from and written to XML.
/// </summary>
internal abstract class XmlMeshBase : XmlSerializable
{
    public VertexPositionNormalTexture[] Vertices;
    public int[][] BoneIndices;
    public float[][] BoneWeights;
    public SceneElement Source;

    protected Vector3[] Positions;
    protected Vector3[] Normals;
    protected Vector2[] TexCoords;
    protected int Index;

    private int count;
    private string name;
    private string label;

    public abstract string GetElementName();

    protected abstract int GetInfluenceCount();

    public abstract void Build(IList<BoneInfo> bones, IList<MeshData> meshes);

    public abstract void Bind(SceneNode3 node);

    public abstract void Prepare();

    /// <summary>
    /// Filled by the reader constructor and exposed through GetNodes.
    /// </summary>
    private readonly IList<MarkerEntry> nodes = new List<MarkerEntry>();
    protected readonly List<XmlIntListElement> weights = new List<XmlIntListElement>();
    protected readonly List<IntegerListSetting> channels = new List<IntegerListSetting>();

    public XmlMeshBase()
    {
    }

    public XmlMeshBase(XmlReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545183));
        }

        // GetElementName and GetInfluenceCount are virtual calls made before any subclass
        // constructor body runs, so their overrides must not depend on fields the subclass sets
        // there.
        XmlSerializable.ExpectElement(reader, GetElementName());
        Name = XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549184), false);
        // Read before the children so the channel lambda below can size each setting by Count.
        Count = XmlSerializable.ReadIntAttribute(reader, ResourceStrings4.GetString(-194548768), default(int?));
        SetLabel(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194551460), false));
        // Each lambda captures the reader and runs when its child element name is met, in document
        // order.
        XmlSerializable.ReadElements(reader, new Dictionary<string, Action>
        {
            { ResourceStrings4.GetString(-194551128), () => GetNodes().Add(new MarkerEntry(reader)) },
            { ResourceStrings4.GetString(-194545156), () => channels.Add(new IntegerListSetting(reader, Count)) },
            { ResourceStrings4.GetString(-194545311), () => weights.Add(new XmlIntListElement(reader, GetInfluenceCount())) }
        });
        reader.Skip();
    }

    public void TransformVertices(Matrix transform)
    {
        // Normals get the same matrix without translation and are not renormalized, so a scaling
        // transform changes their length.
        Matrix normalTransform = transform;
        normalTransform.TranslationVector = Vector3.Zero;
        for (int i = 0; i < Vertices.Length; i++)
        {
            Vertices[i].Position = Vector3.TransformCoordinate(Vertices[i].Position, transform);
            Vertices[i].Normal = Vector3.TransformNormal(Vertices[i].Normal, normalTransform);
        }
    }

    /// <summary>
    /// Sorts both arrays in place, which reorders the caller's arrays. Each influence transforms
    /// the vertex by local, bind and bone world matrices combined, and the results are averaged by
    /// weight.
    /// </summary>
    protected static void BlendVertex(SceneNode3 node, ref VertexPositionNormalTexture vertex, int[] boneIndices, float[] boneWeights)
    {
        SortByWeight(boneIndices, boneWeights);

        Vector3 blendedPosition = Vector3.Zero;
        Vector3 blendedNormal = Vector3.Zero;
        float totalWeight = 0f;

        for (int i = 0; i < boneIndices.Length; i++)
        {
            // The node's local matrix is the same on every pass; only the bind and bone matrices
            // change with the index.
            Matrix local = node.localTransform.GetMatrix2();
            Matrix bind = node.geometry.Matrices[boneIndices[i]];
            Matrix bone = node.geometry.Slots[boneIndices[i]].GetWorldTransform().GetMatrix2();
            Matrix combined = local * bind * bone;

            Vector3 position = vertex.Position;
            position = Vector3.TransformCoordinate(position, combined);
            blendedPosition += boneWeights[i] * position;

            Vector3 normal = vertex.Normal;
            // Translation is cleared only after the position has used it, so normals are rotated
            // and scaled but never moved.
            combined.TranslationVector = Vector3.Zero;
            normal = Vector3.TransformNormal(normal, combined);
            normal.Normalize();
            blendedNormal += boneWeights[i] * normal;

            totalWeight += boneWeights[i];
        }

        // Weights 0.25 and 0.5 sum to 0.75, so dividing turns the sums into a true weighted
        // average; with zero total weight the position stays at the origin.
        if (totalWeight > 0f)
        {
            blendedPosition /= totalWeight;
            blendedNormal /= totalWeight;
        }

        // A zero-length normal is left as zero instead of normalized.
        if (blendedNormal.Length() > 0f)
        {
            blendedNormal.Normalize();
        }

        vertex.Position = blendedPosition;
        vertex.Normal = blendedNormal;
    }

    private static void SortByWeight(int[] boneIndices, float[] boneWeights)
    {
        // Array.Sort orders both arrays ascending by weight and is not stable, so equal weights
        // may swap; reversing both gives descending order with indices still paired.
        Array.Sort(boneWeights, boneIndices);
        Array.Reverse(boneWeights);
        Array.Reverse(boneIndices);
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545655));
        }

        writer.WriteStartElement(GetElementName());
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549184), Name);
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194548768), Count);
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194551460), GetLabel());
        XmlSerializable.WriteXmlList<MarkerEntry>(writer, GetNodes(), null);
        // Channels are not written, so a write and reread keeps only the channels present in the
        // new input.
        XmlSerializable.WriteXmlList<XmlIntListElement>(writer, weights, null);
        writer.WriteEndElement();
    }

    public int Count
    {
        get { return count; }
        set { count = value; }
    }

    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public IList<MarkerEntry> GetNodes()
    {
        return nodes;
    }

    public override bool Equals(object obj)
    {
        XmlMeshBase other = obj as XmlMeshBase;
        // Casting to object tests for null without calling the overloaded == operator, which
        // itself calls Equals.
        if ((object)other == null)
        {
            return false;
        }

        return other.Name == Name
            && other.Count == Count
            && other.GetLabel() == GetLabel()
            && XmlSerializable.SequenceEqual<MarkerEntry>(other.GetNodes(), GetNodes())
            && XmlSerializable.SequenceEqual<XmlIntListElement>(other.weights, weights);
    }

    public override int GetHashCode()
    {
        // Null name or label hash as an empty string; the fields match those Equals compares, so
        // equal objects hash alike.
        return (Name ?? string.Empty).GetHashCode()
            ^ Count.GetHashCode()
            ^ (GetLabel() ?? string.Empty).GetHashCode()
            ^ XmlSerializable.SequenceHashCode<MarkerEntry>(GetNodes())
            ^ XmlSerializable.SequenceHashCode<XmlIntListElement>(weights);
    }

    public static bool operator ==(XmlMeshBase left, XmlMeshBase right)
    {
        // Two nulls are equal; a null left side never calls Equals.
        if ((object)left == null)
        {
            return (object)right == null;
        }

        return left.Equals(right);
    }

    public static bool operator !=(XmlMeshBase left, XmlMeshBase right)
    {
        return !(left == right);
    }
}
