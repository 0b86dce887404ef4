/*
 * Holds a 3D position plus a text value, reads and writes them as one XML element, and supplies a
 * translation matrix. The XmlReader constructor reads the element, an optional attribute into the
 * text and three numeric strings into the position. WriteXml emits the same element, the attribute
 * and the coordinates formatted with the invariant number format. Equals, GetHashCode and both
 * operators compare the text together with the position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SharpDX;

internal sealed class PositionKey : TextElement3
{
    /// <exception cref="System.ArgumentNullException">XmlReader never be a null value.</exception>
    public PositionKey(XmlReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544683));
        }

        XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194543666));
        SetText(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194550696), false));
        // Each string is trimmed and passed to ParseFloat; if fewer than three come back, the list
        // indexing below throws ArgumentOutOfRangeException.
        var parse = XmlSerializable.ReadStringArray(reader, 3);
        var list = new List<float>(3);
        foreach (var point in parse)
        {
            list.Add(XmlSerializable.ParseFloat(point.Trim()));
        }

        SetPosition(new Vector3(list[0], list[1], list[2]));
    }

    ///<summary>座標</summary>
    /// <value>Position メソッドを使用してください。</value>
    private Vector3 position;

    /// <summary>
    /// 座標の取得
    /// </summary>
    /// <returns>座標の3D-ベクトル</returns>
    public Vector3 Position()
    {
        return position;
    }

    /// <summary>
    /// 座標の設定
    /// </summary>
    /// <param name="p">座標の3D-ベクトル</param>
    public void SetPosition(Vector3 p)
    {
        position = p;
    }

    /// <summary>
    /// ワールド変換行列を算出する。
    /// </summary>
    /// <returns>算出した座標を移動成分とした、ワールド変換行列を返します。</returns>
    public override Matrix GetMatrix()
    {
        // Example: position (1, 2, 3) gives a matrix that moves points by 1 on X, 2 on Y and 3 on
        // Z.
        return Matrix.Translation(Position());
    }

    /// <summary>
    /// XMLにパースする。
    /// </summary>
    /// <exception cref="System.ArgumentNullException">XmlWriter never be a null value</exception>
    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544672));
        }

        writer.WriteStartElement(ResourceStrings4.GetString(-194543666));

        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194550696), GetText());

        // The invariant number format writes a period as the decimal separator on any machine
        // locale, and the newline follows the coordinate string inside the element.
        writer.WriteString(string.Format(CultureInfo.InvariantCulture.NumberFormat, ResourceStrings4.GetString(-194545534), 
            Position().X, Position().Y, Position().Z));
        writer.WriteString(Environment.NewLine);

        writer.WriteEndElement();
    }

    /// <summary>
    /// オブジェクトが等しいか比較を行う
    /// </summary>
    /// <param name="obj">比較対象オブジェクト</param>
    /// <returns>true=等しい false=異なる</returns>
    public override bool Equals(object obj)
    {
        // The type pattern rejects null and any non-PositionKey object before members are touched.
        if (!(obj is PositionKey right))
        {
            return false;
        }

        // Positions are compared with the Vector3 inequality operator, and the text with ordinary
        // string inequality.
        if ((right.GetText() != GetText())||
            (right.Position() != Position()))
        {
            return false;
        }
 
        return true;
    }

    /// <summary>
    /// ハッシュコード取得用オーバーライド
    /// </summary>
    /// <returns>
    /// メンバーを混ぜたハッシュコード
    /// </returns>
    public override int GetHashCode()
    {
        // Null text hashes like an empty string, so calling this never throws for a null text.
        return (GetText() ?? string.Empty).GetHashCode() ^
                Position().GetHashCode();
    }

    /// <summary>
    /// オブジェクト比較用オペレータ
    /// </summary>
    /// <param name="left">左に入るオブジェクト</param>
    /// <param name="right">右に入るオブジェクト</param>
    /// <returns>同じならTrue、異なればFalse</returns>
    public static bool operator ==(PositionKey left, PositionKey right)
    {
        // The object casts prevent recursion into this operator; two nulls are equal, and a
        // non-null left defers to Equals, which returns false for a null right.
        if ((object)left == null)
        {
            return (object)right == null;
        }
        return left.Equals(right);
    }

    /// <summary>
    /// オブジェクト比較用オペレータ
    /// </summary>
    /// <param name="left">左に入るオブジェクト</param>
    /// <param name="right">右に入るオブジェクト</param>
    /// <returns>異なる場合はTrue、同じならばFalse</returns>
    public static bool operator !=(PositionKey left, PositionKey right)
    {
        return !(left == right);
    }

    /// <summary>
    /// The position stays the zero vector; the text is left as the base class sets it.
    /// </summary>
    public PositionKey()
    {
    }
}
