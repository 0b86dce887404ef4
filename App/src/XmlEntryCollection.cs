/*
 * Holds a list of ColladaParameter entries that is read from and written to XML, and derives name,
 * prefix, slot and matrix arrays from those entries. The XmlReader constructor expects a fixed
 * element, adds one ColladaParameter for each matching child element, and then skips the reader
 * forward; WriteXml writes the same element name containing the entries. Populate needs the
 * entries loaded first, since it resolves each relevant entry's value against the given bones
 * through BoneInfo.Load2. Equality and hash codes depend only on the entry sequence, not on the
 * derived arrays.
 */
using System;
using System.Collections.Generic;
using System.Xml;

internal sealed class XmlEntryCollection : XmlSerializable
{
    public string[] Prefixes;
    public string[] Names;
    public SceneNode2[] Slots;
    public SharpDX.Matrix[] Matrices;
    private readonly IList<ColladaParameter> _entries = new List<ColladaParameter>();

    public XmlEntryCollection()
    {
    }

    public XmlEntryCollection(XmlReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544628));
        }
        ExpectElement(reader, ResourceStrings4.GetString(-194544633));
        ReadElements(reader, new Dictionary<string, Action>
        {
            { ResourceStrings4.GetString(-194551128), () => Entries().Add(new ColladaParameter(reader)) }
        });
        reader.Skip();
    }

    public void Populate(IList<BoneInfo> bones)
    {
        foreach (ColladaParameter entry in Entries())
        {
            if (entry.GetName() == ResourceStrings4.GetString(-194549394))
            {
                BoneInfo info = BoneInfo.Load2(bones, entry.GetValue());
                // A name list takes priority: when one is present, Slots is sized to it and any
                // string list is ignored.
                if (info.GetNameList() != null)
                {
                    Names = info.GetNameList().ToStringArray();
                    Slots = new SceneNode2[Names.Length];
                    continue;
                }
                if (info.GetStringList() != null)
                {
                    Prefixes = info.GetStringList().ToArray();
                    // The same fixed string is prepended to every prefix, and Slots then gets one
                    // empty slot per prefix.
                    for (int i = 0; i < Prefixes.Length; i++)
                    {
                        Prefixes[i] = ResourceStrings4.GetString(-194566019) + Prefixes[i];
                    }
                    Slots = new SceneNode2[Prefixes.Length];
                }
                continue;
            }
            if (entry.GetName() == ResourceStrings4.GetString(-194544620))
            {
                BoneInfo info = BoneInfo.Load2(bones, entry.GetValue());
                // Each matching entry overwrites Matrices, so the last one in the list wins.
                Matrices = info.GetFloatArray().ToMatrices();
            }
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544582));
        }
        writer.WriteStartElement(ResourceStrings4.GetString(-194544633));
        WriteXmlList<ColladaParameter>(writer, Entries(), null);
        writer.WriteEndElement();
    }

    public IList<ColladaParameter> Entries()
    {
        return _entries;
    }

    public override bool Equals(object obj)
    {
        XmlEntryCollection other = obj as XmlEntryCollection;
        if ((object)other == null)
        {
            return false;
        }
        return SequenceEqual<ColladaParameter>(other.Entries(), Entries());
    }

    public override int GetHashCode()
    {
        return SequenceHashCode<ColladaParameter>(Entries());
    }

    public static bool operator ==(XmlEntryCollection left, XmlEntryCollection right)
    {
        if ((object)left == null)
        {
            // Two nulls compare equal, while a null left with a non-null right does not.
            return (object)right == null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(XmlEntryCollection left, XmlEntryCollection right)
    {
        return !(left == right);
    }
}
