/*
 * Holds a transform as one SharpDX Matrix, reads and writes it as XML text, and exposes scale,
 * rotation and translation as editable parts. Each part getter or setter first decomposes the
 * stored matrix into the three part fields, so those fields are refreshed on every call. A setter
 * then replaces one part and rebuilds the matrix from all three. Reading and writing use the same
 * attribute key and the same column-by-column value order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SharpDX;

internal abstract class MatrixTransform : TextElement3
{
    private Matrix matrix;
    private Vector3 scale;
    private Quaternion rotation;
    private Vector3 translation;

    public MatrixTransform()
    {
        this.SetMatrix(Matrix.Identity);
    }

    public MatrixTransform(XmlReader reader, string elementName)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544514));
        }
        XmlSerializable.ExpectElement(reader, elementName);
        this.SetText(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194550696), false));
        // If fewer than 16 strings come back, the indexing into values below throws
        // ArgumentOutOfRangeException.
        string[] items = XmlSerializable.ReadStringArray(reader, 16);
        List<float> values = new List<float>(16);
        foreach (string item in items)
        {
            values.Add(XmlSerializable.ParseFloat(item.Trim()));
        }
        int index = 0;
        Matrix value = new Matrix();
        // Values fill the matrix column by column: the first four go to M11, M21, M31 and M41, the
        // same order WriteXml uses.
        value.M11 = values[index++];
        value.M21 = values[index++];
        value.M31 = values[index++];
        value.M41 = values[index++];
        value.M12 = values[index++];
        value.M22 = values[index++];
        value.M32 = values[index++];
        value.M42 = values[index++];
        value.M13 = values[index++];
        value.M23 = values[index++];
        value.M33 = values[index++];
        value.M43 = values[index++];
        value.M14 = values[index++];
        value.M24 = values[index++];
        value.M34 = values[index++];
        value.M44 = values[index];
        this.SetMatrix(value);
    }

    protected void WriteXml(XmlWriter writer, string elementName)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194544503));
        }
        writer.WriteStartElement(elementName);
        XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194550696), this.GetText());
        Matrix value = this.GetMatrix2();
        // Each written line holds one column of the matrix, mirroring the order the XML
        // constructor reads.
        WriteRow(writer, value.M11, value.M21, value.M31, value.M41);
        WriteRow(writer, value.M12, value.M22, value.M32, value.M42);
        WriteRow(writer, value.M13, value.M23, value.M33, value.M43);
        WriteRow(writer, value.M14, value.M24, value.M34, value.M44);
        writer.WriteString(Environment.NewLine);
        writer.WriteEndElement();
    }

    public Matrix GetMatrix2()
    {
        return this.matrix;
    }

    public void SetMatrix(Matrix value)
    {
        this.matrix = value;
    }

    public override Matrix GetMatrix()
    {
        return this.GetMatrix2();
    }

    private void DecomposeMatrix()
    {
        // Decompose returns false when it cannot split the matrix, and that is raised as an
        // exception, so every part getter and setter can throw.
        if (!this.GetMatrix2().Decompose(out this.scale, out this.rotation, out this.translation))
        {
            throw new Exception(ResourceStrings4.GetString(-194544508));
        }
    }

    private void ComposeMatrix()
    {
        // Rebuilds as scale, then rotation, then translation in SharpDX's row-vector convention;
        // anything in the old matrix these three cannot express, such as shear, is not kept.
        this.SetMatrix(Matrix.Scaling(this.scale) * Matrix.RotationQuaternion(this.rotation) * Matrix.Translation(this.translation));
    }

    public Vector3 GetScale()
    {
        this.DecomposeMatrix();
        return this.scale;
    }

    public void SetScale(Vector3 value)
    {
        this.DecomposeMatrix();
        this.scale = value;
        this.ComposeMatrix();
    }

    public Quaternion GetRotation()
    {
        this.DecomposeMatrix();
        return this.rotation;
    }

    public void SetRotation(Quaternion value)
    {
        this.DecomposeMatrix();
        this.rotation = value;
        this.ComposeMatrix();
    }

    public Vector3 GetTranslation()
    {
        this.DecomposeMatrix();
        return this.translation;
    }

    public void SetTranslation(Vector3 value)
    {
        this.DecomposeMatrix();
        this.translation = value;
        this.ComposeMatrix();
    }

    private static void WriteRow(XmlWriter writer, float x, float y, float z, float w)
    {
        // The resource format string gets the newline as argument 0 and the four values after it;
        // InvariantCulture fixes the decimal separator whatever the current culture is.
        writer.WriteString(string.Format(CultureInfo.InvariantCulture.NumberFormat, ResourceStrings4.GetString(-194544478), Environment.NewLine, x, y, z, w));
    }

    public override bool Equals(object obj)
    {
        MatrixTransform other = obj as MatrixTransform;
        if ((object)other == null)
        {
            return false;
        }
        // Instances of different subclasses also compare equal when their text and every matrix
        // element match exactly.
        return other.GetText() == this.GetText() && other.GetMatrix2() == this.GetMatrix2();
    }

    public override int GetHashCode()
    {
        // A null text hashes like an empty string.
        return (this.GetText() ?? string.Empty).GetHashCode() ^ this.GetMatrix2().GetHashCode();
    }

    public static bool operator ==(MatrixTransform left, MatrixTransform right)
    {
        // A null right side goes on to Equals, which returns false for it.
        if ((object)left == null)
        {
            return (object)right == null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(MatrixTransform left, MatrixTransform right)
    {
        return !(left == right);
    }
}
