using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SharpDX;

/// <summary>
/// Scale transform stored as a text label plus three floats, read from and written to XML.
/// </summary>
internal sealed class ScaleComponent : TextElement3
{
    private Vector3 _scale;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScaleComponent"/> class.
    /// </summary>
    public ScaleComponent(XmlReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545540));

        XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194543650));
        this.SetText(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194550696), false));

        // Exactly three values are read for X, Y and Z in that order.
        string[] attributes = XmlSerializable.ReadStringArray(reader, 3);
        List<float> values = new List<float>(3);
        foreach (string value in attributes)
        {
            values.Add(XmlSerializable.ParseFloat(value.Trim()));
        }
        this.SetScale(new Vector3(values[0], values[1], values[2]));
    }

    /// <summary>
    /// Gets the scaling vector.
    /// </summary>
    public Vector3 GetScale()
    {
        return _scale;
    }

    /// <summary>
    /// Sets the scaling vector.
    /// </summary>
    public void SetScale(Vector3 value)
    {
        _scale = value;
    }

    /// <summary>
    /// Gets the (one-way) <see cref="Matrix"/>.
    /// </summary>
    public override Matrix GetMatrix()
    {
        return Matrix.Scaling(GetScale());
    }

    /// <summary>
    /// Writes the transform to an XmlWriter.
    /// </summary>
    /// <param name="writer">The <see cref="XmlWriter"/> that takes in the
    /// data to be stored.</param>
    /// <exception cref="ArgumentNullException">Thrown if a <c>null</c> XmlWriter is provided.</exception>
    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545545));

        writer.WriteStartElement(ResourceStrings4.GetString(-194543650));

        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194550696), this.GetText());

        // Invariant number format keeps the decimal separator stable whatever the user's locale.
        writer.WriteString(String.Format(NumberFormatInfo.InvariantInfo, ResourceStrings4.GetString(-194545534),
            GetScale().X, GetScale().Y, GetScale().Z));
        writer.WriteString(Environment.NewLine);
        writer.WriteEndElement();
    }

    public override bool Equals(object obj)
    {
        ScaleComponent t = obj as ScaleComponent;

        if ((object)t == null)
            return false;

        // Exact float comparison: values that differ by rounding after a write and read are not
        // equal.
        return t.GetText() == GetText() && t.GetScale() == this.GetScale();
    }

    public override int GetHashCode()
    {
        // A null text hashes as an empty string, keeping the hash consistent with Equals.
        return (GetText() ?? string.Empty).GetHashCode() ^ GetScale().GetHashCode();
    }

    public static bool operator ==(ScaleComponent scaleA, ScaleComponent scaleB)
    {
        // Two nulls compare equal; a null and a non-null never do.
        if ((object)scaleA == null)
            return (object)scaleB == null;
        else
            return scaleA.Equals(scaleB);
    }

    public static bool operator !=(ScaleComponent scaleA, ScaleComponent scaleB)
    {
        return !(scaleA == scaleB);
    }
}
