/*
 * Writes and reads 3D vectors and rotations as XML elements and attributes, formatting and parsing
 * numbers with the invariant culture so the text does not change with the thread culture. A
 * rotation is written as three axis-angle elements, one per Euler angle about X, Y and Z in
 * degrees, and read back by multiplying one quaternion per element. Element names, attribute names
 * and format strings come from ResourceStrings4 and are shared by writers and readers, so both
 * sides use the same fields.
 */
using System.Xml;
using System.Globalization;
using System.Xml.XPath;
using SharpDX;
using System;

public sealed class XmlHelpers
{
	public static string VectorElement = ResourceStrings4.GetString(-194604504);

	public static string VectorValueAttribute = ResourceStrings4.GetString(-194574463);

	public static string RotationElement = ResourceStrings4.GetString(-194525961);

	public static string AxisAttribute = ResourceStrings4.GetString(-194604486);

	public static string AngleAttribute = ResourceStrings4.GetString(-194604491);

	/// <summary>
	/// Separators for ParseVector3; runs of them act as one because empty entries are dropped.
	/// </summary>
	public static char[] WhitespaceChars = new char[]
	{
		' ',
		'\t',
		'\r',
		'\n'
	};

	/// <summary>
	/// The typed overloads format their value and end here, appending the attribute to node.
	/// </summary>
	public static void AddAttribute(XmlDocument xml, XmlNode node, string name, string value)
	{
		XmlAttribute xmlAttribute = xml.CreateAttribute(name);
		xmlAttribute.Value = value;
		node.Attributes.Append(xmlAttribute);
	}

	public static void AddAttribute(XmlDocument xml, XmlNode node, string name, float value)
	{
		AddAttribute(xml, node, name, FormatValue(value));
	}

	public static void AddAttribute(XmlDocument xml, XmlNode node, string name, int value)
	{
		AddAttribute(xml, node, name, FormatValue(value));
	}

	public static string FormatValue(int value)
	{
		NumberFormatInfo invariantNumberFormat = CultureInfo.InvariantCulture.NumberFormat;
		string formatting;
		formatting = ResourceStrings4.GetString(-194607432);
		string array;
		array = string.Format(invariantNumberFormat, formatting, value);
		return array;
	}

	public static string FormatValue(float value)
	{
		// Invariant formatting pairs with ParseFloat, which parses with the same culture, so
		// written floats read back under any locale.
		NumberFormatInfo invariantNumberFormat = CultureInfo.InvariantCulture.NumberFormat;
		string formatting;
		formatting = ResourceStrings4.GetString(-194604479);
		string array;
		array = string.Format(invariantNumberFormat, formatting, value);
		return array;
	}

	public static void AddAttribute(XmlDocument xml, XmlNode node, string name, Vector3 value)
	{
		AddAttribute(xml, node, name, FormatValue(value));
	}

	public static string FormatValue(Vector3 value)
	{
		NumberFormatInfo invariantNumberFormat = CultureInfo.InvariantCulture.NumberFormat;
		string formatting;
		formatting = ResourceStrings4.GetString(-194545534);
		string array;
		array = string.Format(invariantNumberFormat, formatting, value.X, value.Y, value.Z);
		return array;
	}

	public static string FormatValue(Vector2 value)
	{
		NumberFormatInfo invariantNumberFormat = CultureInfo.InvariantCulture.NumberFormat;
		string formatting;
		formatting = ResourceStrings4.GetString(-194604450);
		string array;
		array = string.Format(invariantNumberFormat, formatting, value.X, value.Y);
		return array;
	}

	public static void WriteVector3(XmlDocument xml, XmlNode node, Vector3 axis)
	{
		XmlElement xmlElement;
		xmlElement = xml.CreateElement(VectorElement);
		node.AppendChild(xmlElement);
		AddAttribute(xml, xmlElement, VectorValueAttribute, axis);
	}

	/// <summary>
	/// Converts to EulerAngles123 and writes one rotation element per axis, in X, Y, Z order.
	/// </summary>
	public static void WriteRotation(XmlDocument xml, XmlNode node, Quaternion rotation)
	{
		evveTix.EulerAngles.EulerAngles123 eulerAngles;
		eulerAngles = new evveTix.EulerAngles.EulerAngles123(rotation);
		WriteRotation(xml, node, eulerAngles);
	}

	public static void WriteRotation(XmlDocument xml, XmlNode node, evveTix.EulerAngles.EulerAngles123 eulerAngles)
	{
		WriteRotation(xml, node, Vector3.UnitX, eulerAngles.RXDegrees);
		WriteRotation(xml, node, Vector3.UnitY, eulerAngles.RYDegrees);
		WriteRotation(xml, node, Vector3.UnitZ, eulerAngles.RZDegrees);
	}

	public static void WriteRotation(XmlDocument xml, XmlNode node, Vector3 axis, float angleDegrees)
	{
		XmlElement xmlElement;
		xmlElement = xml.CreateElement(RotationElement);
		node.AppendChild(xmlElement);
		AddAttribute(xml, xmlElement, AxisAttribute, axis);
		AddAttribute(xml, xmlElement, AngleAttribute, angleDegrees);
	}

	public static Vector3 ReadVector3(XPathNavigator node, string name)
	{
		XPathNodeIterator xPathNodeIterator;
		// SelectChildren takes name as the namespace URI; the element's local name is always
		// VectorElement.
		xPathNodeIterator = node.SelectChildren(VectorElement, name);
		while (xPathNodeIterator.MoveNext())
		{
			XPathNodeIterator xPathNodeIterator2;
			xPathNodeIterator2 = xPathNodeIterator.Current.Select(ResourceStrings4.GetString(-194532332));
			while (xPathNodeIterator2.MoveNext())
			{
				// Returns the value of the first matching node in the first element that has one;
				// if none matches, an exception is thrown.
				if (xPathNodeIterator2.Current.Name == VectorValueAttribute)
				{
					return ParseVector3(xPathNodeIterator2.Current.Value);
				}
			}
		}
		throw new Exception(ResourceStrings4.GetString(-194604446));
	}

	public static evveTix.EulerAngles.EulerAngles123 ReadEulerAngles(XPathNavigator node, string name)
	{
		Quaternion q;
		q = ReadQuaternion(node, name);
		return new evveTix.EulerAngles.EulerAngles123(q);
	}

	public static Quaternion ReadQuaternion(XPathNavigator node, string name)
	{
		XPathNodeIterator xPathNodeIterator;
		// Same namespace rule as ReadVector3; with no matching elements the identity is returned.
		xPathNodeIterator = node.SelectChildren(RotationElement, name);
		Quaternion identity;
		identity = Quaternion.Identity;
		while (xPathNodeIterator.MoveNext())
		{
			Vector3 zero;
			float num;
			XPathNodeIterator xPathNodeIterator2;
			string attributeName;

			// A missing axis or angle attribute leaves Vector3.Zero or 0 degrees.
			zero = Vector3.Zero;
			num = 0f;

			xPathNodeIterator2 = xPathNodeIterator.Current.Select(ResourceStrings4.GetString(-194532332));
			while (xPathNodeIterator2.MoveNext())
			{
				attributeName = xPathNodeIterator2.Current.Name;

				if (attributeName == AxisAttribute)
				{
					zero = ParseVector3(xPathNodeIterator2.Current.Value);
				}
				else if (attributeName == AngleAttribute)
				{
					num = ParseFloat(xPathNodeIterator2.Current.Value);
				}
			}
			zero.Normalize();
			Quaternion quaternion;
			quaternion = Quaternion.RotationAxis(zero, MathUtil.DegreesToRadians(num));
			quaternion.Normalize();
			// Each element's rotation is multiplied on the left of the running product, so the X,
			// Y, Z elements that WriteRotation emits give Qz*Qy*Qx.
			identity = quaternion * identity;
		}
		// Renormalizes to remove drift from the repeated products.
		identity.Normalize();
		return identity;
	}

	public static float ParseFloat(string value)
	{
		float result;
		// NumberStyles.Float accepts a sign, decimal point, exponent and surrounding white space
		// but no thousands separators; text it cannot parse throws FormatException.
		result = float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat);
		return result;
	}

	private static Vector3 ParseVector3(string value)
	{
		// At least three tokens are needed and extra ones are ignored: "1  2.5 -3" gives (1, 2.5,
		// -3), while fewer than three throws IndexOutOfRangeException.
		string[] array = value.Split(WhitespaceChars, StringSplitOptions.RemoveEmptyEntries);
		Vector3 result;
		result.X = ParseFloat(array[0]);
		result.Y = ParseFloat(array[1]);
		result.Z = ParseFloat(array[2]);
		return result;
	}
}
