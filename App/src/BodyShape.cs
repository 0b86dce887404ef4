using System;

/// <summary>
/// Preset per-bone scale factors; 1 means unchanged length.
/// </summary>
internal struct BodyShape
{
  float boneScale01;
  float boneScale02;
  float boneScale03;
  float boneScale04;
  float boneScale05;
  float boneScale06;
  float boneScale07;
  float boneScale08;
  float boneScale09;
  float boneScale10;
  float boneScale11;
  float boneScale12;
  float boneScale13;
  float boneScale14;
  float boneScale15;
  float boneScale16;
  float boneScale17;
  public static BodyShape Neutral;
  public static BodyShape Stretched;
  public static BodyShape Broad;
  public static BodyShape Slender;

  /// <summary>
  /// Bone 10 is 0 in every preset, unlike all other bones.
  /// </summary>
  static BodyShape()
  {
    var m = new BodyShape();
    m.SetBoneScale01(1f);
    m.SetBoneScale02(1f);
    m.SetBoneScale03(1f);
    m.SetBoneScale04(1f);
    m.SetBoneScale05(1f);
    m.SetBoneScale06(1f);
    m.SetBoneScale07(1f);
    m.SetBoneScale08(1f);
    m.SetBoneScale09(1f);
    m.SetBoneScale10(0f);
    m.SetBoneScale11(1f);
    m.SetBoneScale12(1f);
    m.SetBoneScale13(1f);
    m.SetBoneScale14(1f);
    m.SetBoneScale15(1f);
    m.SetBoneScale16(1f);
    m.SetBoneScale17(1f);

    Neutral = m;

    m = new BodyShape();
    m.SetBoneScale01(1f);
    m.SetBoneScale02(1f);
    m.SetBoneScale03(1f);
    m.SetBoneScale04(1f);
    m.SetBoneScale05(1f);
    m.SetBoneScale06(1f);
    m.SetBoneScale07(1f);
    m.SetBoneScale08(1f);
    m.SetBoneScale09(1f);
    m.SetBoneScale10(0f);
    m.SetBoneScale11(1.05f);
    m.SetBoneScale12(1f);
    m.SetBoneScale13(1f);
    m.SetBoneScale14(1f);
    m.SetBoneScale15(1f);
    m.SetBoneScale16(1f);
    m.SetBoneScale17(1f);

    Stretched = m;

    m = new BodyShape();
    m.SetBoneScale01(1f);
    m.SetBoneScale02(1f);
    m.SetBoneScale03(1f);
    m.SetBoneScale04(1f);
    m.SetBoneScale05(0.95f);
    m.SetBoneScale06(1f);
    m.SetBoneScale07(1.2f);
    m.SetBoneScale08(1f);
    m.SetBoneScale09(1f);
    m.SetBoneScale10(0f);
    m.SetBoneScale11(1f);
    m.SetBoneScale12(1f);
    m.SetBoneScale13(1f);
    m.SetBoneScale14(1.1f);
    m.SetBoneScale15(1f);
    m.SetBoneScale16(1f);
    m.SetBoneScale17(1.1f);

    Broad = m;

    // Slender shortens bones 1, 3 and 4 to 0.9 and lengthens bone 8 the most, to 1.5.
    m = new BodyShape();
    m.SetBoneScale01(0.9f);
    m.SetBoneScale02(1f);
    m.SetBoneScale03(0.9f);
    m.SetBoneScale04(0.9f);
    m.SetBoneScale05(1.05f);
    m.SetBoneScale06(1.1f);
    m.SetBoneScale07(1);
    m.SetBoneScale08(1.5f);
    m.SetBoneScale09(1.2f);
    m.SetBoneScale10(0f);
    m.SetBoneScale11(1f);
    m.SetBoneScale12(1f);
    m.SetBoneScale13(1f);
    m.SetBoneScale14(1f);
    m.SetBoneScale15(1f);
    m.SetBoneScale16(1f);
    m.SetBoneScale17(1.1f);

    Slender = m;
  }
  
  public float GetBoneScale01() { return boneScale01; }
  private void SetBoneScale01(float a) { boneScale01 = a; }

  public float GetBoneScale02() { return boneScale02; }
  private void SetBoneScale02(float a) { boneScale02 = a; }

  public float GetBoneScale03() { return boneScale03; }
  private void SetBoneScale03(float a) { boneScale03 = a; }

  public float GetBoneScale04() { return boneScale04; }
  private void SetBoneScale04(float a) { boneScale04 = a; }

  public float GetBoneScale05() { return boneScale05; }
  private void SetBoneScale05(float a) { boneScale05 = a; }

  public float GetBoneScale06() { return boneScale06; }
  private void SetBoneScale06(float a) { boneScale06 = a; }

  public float GetBoneScale07() { return boneScale07; }
  private void SetBoneScale07(float a) { boneScale07 = a; }

  public float GetBoneScale08() { return boneScale08; }
  private void SetBoneScale08(float a) { boneScale08 = a; }

  public float GetBoneScale09() { return boneScale09; }
  private void SetBoneScale09(float a) { boneScale09 = a; }

  public float GetBoneScale10() { return boneScale10; }
  private void SetBoneScale10(float a) { boneScale10 = a; }

  public float GetBoneScale11() { return boneScale11; }
  private void SetBoneScale11(float a) { boneScale11 = a; }

  public float GetBoneScale12() { return boneScale12; }
  private void SetBoneScale12(float a) { boneScale12 = a; }

  public float GetBoneScale13() { return boneScale13; }
  private void SetBoneScale13(float a) { boneScale13 = a; }

  public float GetBoneScale14() { return boneScale14; }
  private void SetBoneScale14(float a) { boneScale14 = a; }

  public float GetBoneScale15() { return boneScale15; }
  private void SetBoneScale15(float a) { boneScale15 = a; }

  public float GetBoneScale16() { return boneScale16; }
  private void SetBoneScale16(float a) { boneScale16 = a; }

  public float GetBoneScale17() { return boneScale17; }
  private void SetBoneScale17(float a) { boneScale17 = a; }
}

/// <summary>
/// Holds one scene file reference stored as an attribute of its own element.
/// </summary>
internal sealed class XmlTextElement : XmlSerializable
{
  string text;

  public XmlTextElement(System.Xml.XmlReader r)
  {
    if (r == null)
      throw new ArgumentNullException("r");

    XmlSerializable.ExpectElement(r, "scene_file");
    // The attribute is optional, so the text can be null.
    SetText(XmlSerializable.ReadOptionalAttribute(r, "scene_file", false));

    // Skips the rest of the element, including any children, leaving the reader after it.
    r.Skip();
  }

  public string GetText() { return text; }
  public void SetText(string a) { text = a; }

  public override void WriteXml(System.Xml.XmlWriter w)
  {
    if (w == null)
      throw new ArgumentNullException("w");

    w.WriteStartElement("scene_file");

    XmlSerializable.WriteAttribute(w, "scene_file", GetText());

    w.WriteEndElement();
  }

  public override bool Equals(object oth)
  {
    XmlTextElement th = oth as XmlTextElement;
    // Any non-matching type, including null, compares unequal.
    if ((object)th == null)
      return default(bool);

    return th.GetText() == GetText();
  }

  public override int GetHashCode()
  {
    // A null text hashes to 0, consistent with two null texts being equal.
    return GetText() != null ? GetText().GetHashCode() : default(int);
  }

  public static bool operator ==(XmlTextElement t, XmlTextElement oth)
  {
    // Comparing against object avoids calling this operator recursively; two nulls are equal.
    if (t == default(object))
      return oth == default(object);

    return t.Equals(oth);
  }

  public static bool operator !=(XmlTextElement t, XmlTextElement oth)
  {
    return !(t == oth);
  }
}
