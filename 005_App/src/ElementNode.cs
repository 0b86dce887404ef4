using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// One "Dimension" XML element with optional Unit and Name attributes and nested Property, Filter,
/// Annotation and Dimension children.
/// </summary>
internal sealed class ElementNode : XmlSerializable
{
    private string tagName;
    private string name;
    private readonly IList<ElementNode> children = new List<ElementNode>();
    private readonly IList<BoneInfo> rules = new List<BoneInfo>();
    private readonly IList<NamedItemList> blocks = new List<NamedItemList>();
    private readonly IList<KeyValueEntry> options = new List<KeyValueEntry>();

    public ElementNode()
    {
    }

    /// <summary>
    /// Reads a Dimension element and recurses into nested Dimension elements, so nesting depth is
    /// bounded only by the input.
    /// </summary>
    public ElementNode(XmlReader xmlReader)
    {
        children = new List<ElementNode>();
        rules = new List<BoneInfo>();
        blocks = new List<NamedItemList>();
        options = new List<KeyValueEntry>();
        if (xmlReader == null)
        {
            throw new ArgumentNullException("xmlReader");
        }
        ExpectElement(xmlReader, "Dimension");
        SetTagName(ReadOptionalAttribute(xmlReader, "Unit", false));
        Name = ReadOptionalAttribute(xmlReader, "Name", false);
        // Child elements are dispatched by tag name to the matching list; each list keeps document
        // order.
        ReadElements(xmlReader, new Dictionary<string, Action>
        {
            { "Property", delegate
                {
                    GetRules().Add(new BoneInfo(xmlReader));
                }
            },
            { "Filter", delegate
                {
                    GetBlocks().Add(new NamedItemList(xmlReader));
                }
            },
            { "Annotation", delegate
                {
                    GetOptions().Add(new KeyValueEntry(xmlReader));
                }
            },
            { "Dimension", delegate
                {
                    GetChildren().Add(new ElementNode(xmlReader));
                }
            }
        });
    }

    public override void WriteXml(XmlWriter xmlWriter)
    {
        if (xmlWriter == null)
        {
            throw new ArgumentNullException("xmlWriter");
        }
        // Children are written grouped by kind, so a file with interleaved kinds reads back equal
        // but does not round-trip byte for byte.
        xmlWriter.WriteStartElement("Dimension");
        WriteAttribute(xmlWriter, "Unit", GetTagName());
        WriteAttribute(xmlWriter, "Name", Name);
        WriteXmlList(xmlWriter, GetRules(), null);
        WriteXmlList(xmlWriter, GetBlocks(), null);
        WriteXmlList(xmlWriter, GetOptions(), null);
        WriteXmlList(xmlWriter, GetChildren(), null);
        xmlWriter.WriteEndElement();
    }

    public string GetTagName()
    {
        return tagName;
    }

    public void SetTagName(string value)
    {
        tagName = value;
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public IList<ElementNode> GetChildren()
    {
        return children;
    }

    public IList<BoneInfo> GetRules()
    {
        return rules;
    }

    public IList<NamedItemList> GetBlocks()
    {
        return blocks;
    }

    public IList<KeyValueEntry> GetOptions()
    {
        return options;
    }

    /// <summary>
    /// Equality compares names, units and every child list element by element, in order, recursing
    /// through nested dimensions.
    /// </summary>
    public override bool Equals(object? obj)
    {
        ElementNode? other;
        if ((other = obj as ElementNode) is null)
        {
            return false;
        }
        return other.Name == Name && other.GetTagName() == GetTagName() && SequenceEqual(other.GetRules(), GetRules()) && SequenceEqual(other.GetBlocks(), GetBlocks()) && SequenceEqual(other.GetOptions(), GetOptions()) && SequenceEqual(other.GetChildren(), GetChildren());
    }

    public override int GetHashCode()
    {
        // A null Unit or Name hashes like an empty string, matching how Equals treats two nulls as
        // equal.
        return (GetTagName() ?? string.Empty).GetHashCode() ^ (Name ?? string.Empty).GetHashCode() ^ SequenceHashCode(GetRules()) ^ SequenceHashCode(GetBlocks()) ^ SequenceHashCode(GetOptions()) ^ SequenceHashCode(GetChildren());
    }

    /// <summary>
    /// Two null operands are equal; a null never equals a non-null node.
    /// </summary>
    public static bool operator ==(ElementNode? left, ElementNode? right)
    {
        if (!(left is null))
        {
            return left.Equals(right);
        }
        return right is null;
    }

    public static bool operator !=(ElementNode? left, ElementNode? right)
    {
        return !(left == right);
    }
}
