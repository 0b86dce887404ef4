using System;
using System.Collections.Generic;
using System.Xml;

#pragma warning disable ALL


/// <summary>
/// A collection of list items.
/// </summary>
internal class XmlPart : XmlSerializable
{
  public readonly List<ListItem> Items = new List<ListItem>();

  /// <summary>
  /// Creates a new instance of the <see cref="XmlPart"/> class.
  /// </summary>
  public XmlPart()
  {
  }

  /// <summary>
  /// Creates a new instance of the <see cref="XmlPart"/> class.
  /// </summary>
  public XmlPart(XmlReader reader)
  {
    this.Items = new List<ListItem>();

    if (reader == null)
      throw new ArgumentNullException(ResourceStrings4.GetString(-194550441));

    // Expects this element, then reads a wrapper of items in which each item element becomes one
    // ListItem, in document order.
    ExpectElement(reader, ResourceStrings4.GetString(-194550430));

    ReadElements(reader, new Dictionary<string, Action>
    {
      { ResourceStrings4.GetString(-194550410), () => this.ReadItems(reader) }
    });

    // Moves the reader past its current node once the child elements are read.
    reader.Skip();
  }

  private void ReadItems(XmlReader reader)
  {
    ReadElements(reader, new Dictionary<string, Action>
    {
      { ResourceStrings4.GetString(-194550371), () => this.ReadItem(reader) }
    });
  }

  private void ReadItem(XmlReader reader)
  {
    this.Items.Add(new ListItem(reader));
  }

  /// <summary>
  /// Serializes the object.
  /// </summary>
  public override void WriteXml(XmlWriter writer)
  {
    if (writer == null)
    {
      throw new ArgumentNullException(ResourceStrings4.GetString(-194550363));
    }

    writer.WriteStartElement(ResourceStrings4.GetString(-194550430));
    // Uses the same element names the reading constructor expects, so output reads back.
    WriteXmlList<ListItem>(writer, Items, ResourceStrings4.GetString(-194550410));
    writer.WriteEndElement();
  }

  public override bool Equals(object obj)
  {
    XmlPart other = obj as XmlPart;

    if ((object)other == null)
    {
      return false;
    }

    // Item order matters: the same items in a different order are not equal.
    return SequenceEqual<ListItem>(other.Items, Items);
  }

  public override int GetHashCode()
  {
    // Built from the same ordered sequence as Equals, so equal parts hash alike.
    return SequenceHashCode<ListItem>(this.Items);
  }

  /// <summary>
  /// Compares a pair of <see cref="XmlPart"/> objects.
  /// </summary>
  public static bool operator ==(XmlPart left, XmlPart right)
  {
    // The casts to object avoid calling this operator again. Two nulls are equal; null and
    // non-null are not.
    if ((object)left == null)
    {
      if ((object)right == null)
      {
        return true;
      }

      return false;
    }

    return left.Equals(right);
  }

  /// <summary>
  /// Compares a pair of <see cref="XmlPart"/> objects.
  /// </summary>
  public static bool operator !=(XmlPart left, XmlPart right)
  {
    return !(left == right);
  }
}
