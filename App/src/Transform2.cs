/*
 * A MatrixTransform that reads and writes its element under one resource-supplied name, clearing
 * its text with SetText(null) before either.
 */
using cytaRia;
using System.Xml;

#pragma warning disable ALL

internal sealed class Transform2 : MatrixTransform
{
  public Transform2(XmlReader reader)
    : base(reader, ResourceStrings4.GetString(-194550352))
  {
    SetText(null);
  }

  public override void WriteXml(XmlWriter writer)
  {
    SetText(null);
    WriteXml(writer, ResourceStrings4.GetString(-194550352));
  }

  public Transform2()
  {
  }
}
