/*
 * Holds a rotation as an axis and an angle in degrees, read from and written to one XML element
 * whose text carries four numbers: the three axis components, then the angle. The reader
 * constructor also takes an optional text attribute. GetRotation turns the stored pair into a
 * normalized quaternion, and GetMatrix builds the rotation matrix from it. Equality compares text,
 * axis and angle exactly, with no tolerance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SharpDX;

internal sealed class AxisRotation : TextElement3
{
	private Vector3 axis;
	private float angle;

	public AxisRotation(XmlReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194545606));
		}
		XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194543695));
		SetText(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194550696), false));
		string[] parts = XmlSerializable.ReadStringArray(reader, 4);
		List<float> values = new List<float>(4);
		foreach (string part in parts)
		{
			// Each part is trimmed before parsing. The first three values become the axis and the
			// fourth becomes the angle.
			values.Add(XmlSerializable.ParseFloat(part.Trim()));
		}
		SetAxis(new Vector3(values[0], values[1], values[2]));
		SetAngle(values[3]);
	}

	public Vector3 GetAxis()
	{
		return axis;
	}

	public void SetAxis(Vector3 value)
	{
		axis = value;
	}

	public float GetAngle()
	{
		return angle;
	}

	public void SetAngle(float value)
	{
		angle = value;
	}

	public Quaternion GetRotation()
	{
		// The stored angle is in degrees. For example, 90 becomes about 1.5708 radians before the
		// quaternion is built.
		float radians = MathUtil.DegreesToRadians(GetAngle());
		Quaternion rotation = Quaternion.RotationAxis(GetAxis(), radians);
		rotation.Normalize();
		return rotation;
	}

	public override Matrix GetMatrix()
	{
		return Matrix.RotationQuaternion(GetRotation());
	}

	public override void WriteXml(XmlWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194545611));
		}
		writer.WriteStartElement(ResourceStrings4.GetString(-194543695));
		XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194550696), GetText());
		// The invariant number format writes '.' as the decimal separator whatever the current
		// culture is, so the text can be parsed back the same way.
		writer.WriteString(string.Format(
			CultureInfo.InvariantCulture.NumberFormat,
			ResourceStrings4.GetString(-194550675),
			GetAxis().X, GetAxis().Y, GetAxis().Z, GetAngle()));
		writer.WriteString(Environment.NewLine);
		writer.WriteEndElement();
	}

	public override bool Equals(object obj)
	{
		AxisRotation other = obj as AxisRotation;
		// The cast to object skips the overloaded ==, which would otherwise call back into Equals.
		if ((object)other == null)
		{
			return false;
		}
		return other.GetText() == GetText() &&
			other.GetAxis() == GetAxis() &&
			other.GetAngle() == GetAngle();
	}

	public override int GetHashCode()
	{
		// A null text is hashed as the empty string so hashing does not throw, and it is then
		// combined with the axis and angle hashes by XOR.
		return (GetText() ?? string.Empty).GetHashCode() ^
			GetAxis().GetHashCode() ^
			GetAngle().GetHashCode();
	}

	public static bool operator ==(AxisRotation left, AxisRotation right)
	{
		if ((object)left != null)
		{
			return left.Equals(right);
		}
		return (object)right == null;
	}

	public static bool operator !=(AxisRotation left, AxisRotation right)
	{
		return !(left == right);
	}

	/// <summary>
	/// Leaves the axis as the zero vector, the angle as 0 and the text unset.
	/// </summary>
	public AxisRotation()
	{
	}
}
