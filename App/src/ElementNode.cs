using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// One XML element with optional id and name attributes and nested BoneInfo, NamedItemList,
/// KeyValueEntry and ElementNode children, each under the element name that its own class reads.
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
    /// Reads the element and recurses into nested ones, so nesting depth is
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
        ExpectElement(xmlReader, ResourceStrings4.GetString(-194549059));
        SetTagName(ReadOptionalAttribute(xmlReader, ResourceStrings4.GetString(-194549043), false));
        Name = ReadOptionalAttribute(xmlReader, ResourceStrings4.GetString(-194549184), false);
        // Child elements are dispatched by tag name to the matching list; each list keeps document
        // order.
        ReadElements(xmlReader, new Dictionary<string, Action>
        {
            { ResourceStrings4.GetString(-194548740), delegate
                {
                    GetRules().Add(new BoneInfo(xmlReader));
                }
            },
            { ResourceStrings4.GetString(-194549050), delegate
                {
                    GetBlocks().Add(new NamedItemList(xmlReader));
                }
            },
            { ResourceStrings4.GetString(-194549036), delegate
                {
                    GetOptions().Add(new KeyValueEntry(xmlReader));
                }
            },
            { ResourceStrings4.GetString(-194549059), delegate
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
        xmlWriter.WriteStartElement(ResourceStrings4.GetString(-194549059));
        WriteAttribute(xmlWriter, ResourceStrings4.GetString(-194549043), GetTagName());
        WriteAttribute(xmlWriter, ResourceStrings4.GetString(-194549184), Name);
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
