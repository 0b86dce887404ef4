/*
 * Represents a length unit as its size in meters plus a display name, with two predefined units.
 * It can be written to XML and read back. Lengths convert by multiplying or dividing by the size.
 * Two units are equal when both the size and the name match.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml;

internal sealed class ScaleUnit : XmlSerializable
{
    #region Predefined instances
    public static readonly ScaleUnit Meter = new ScaleUnit(1f, ResourceStrings4.GetString(-194545132));
    public static readonly ScaleUnit Centimeter = new ScaleUnit(0.01f, ResourceStrings4.GetString(-194545120));
    #endregion

    #region Construction
    public ScaleUnit(float unitLengthInMeters, string name)
    {
        // Zero and negative sizes are rejected, which keeps Divide from dividing by zero.
        if (unitLengthInMeters <= 0) throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194544645), unitLengthInMeters, ResourceStrings4.GetString(-194544650));

        unitLength = unitLengthInMeters;
        unitName = name;
    }

    public ScaleUnit(XmlReader reader)
    {
        if (reader == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194545127));

        ExpectElement(reader, ResourceStrings4.GetString(-194550465));

        // A missing length attribute defaults to 1, and a missing name becomes an empty string.
        unitLength = ReadFloatAttribute(reader, ResourceStrings4.GetString(-194545132), 1);
        unitName = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549184), false) ?? string.Empty;

        // Moves the reader past this element and its content, to the node that follows it.
        reader.Skip();
    }
    #endregion

    #region Properties
    public float GetScale()
    {
        return unitLength;
    }

    public string Name
    {
        get { return unitName; }
    }
    #endregion

    #region Methods  
    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194545103));

        writer.WriteStartElement(ResourceStrings4.GetString(-194550465));
        WriteAttribute(writer, ResourceStrings4.GetString(-194545132), unitLength);
        WriteAttribute(writer, ResourceStrings4.GetString(-194549184), unitName);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Multiplies by the unit's size, e.g. Centimeter.Scale(250) is 2.5.
    /// </summary>
    public float Scale(float lengthInMeters)
    {
        return lengthInMeters * GetScale();
    }

    public SharpDX.Vector3 Scale(SharpDX.Vector3 lengthInMeters)
    {
        return lengthInMeters * GetScale();
    }

    /// <summary>
    /// Inverse of Scale, e.g. Centimeter.Divide(2.5) is 250.
    /// </summary>
    public float Divide(float length)
    {
        return length / GetScale();
    }

    public SharpDX.Vector3 Divide(SharpDX.Vector3 length)
    {
        return length / GetScale();
    }

    public override bool Equals(object obj)
    {
        ScaleUnit unit = obj as ScaleUnit;
        if ((object)unit == null) return false;
        // Exact float comparison, so two units whose sizes differ only by rounding are unequal
        // even if their names match.
        return unit.GetScale() == GetScale() && unit.Name == Name;
    }

    public override int GetHashCode()
    {
        // Built from the same two fields Equals compares, so equal units hash alike.
        return GetScale().GetHashCode() ^ (Name == null ? 0 : Name.GetHashCode());
    }

    public static bool operator ==(ScaleUnit unit1, ScaleUnit unit2)
    {
        // The casts to object avoid calling this operator again; two nulls are equal, while null
        // and non-null are not.
        if ((object)unit1 == null) return (object)unit2 == null;
        return unit1.Equals(unit2);
    }
    
    public static bool operator !=(ScaleUnit unit1, ScaleUnit unit2)
    {
        return !(unit1 == unit2);
    }
    #endregion

    #region Variables
    private readonly float unitLength;
    private readonly string unitName;
    #endregion
}
