/*
 * Reads and writes a named look-at pose as an XML element of nine numbers: position, target and up
 * vectors, three components each. The constructor parses the text attribute and nine trimmed float
 * strings into the vectors in that order, and WriteXml writes them back in the same order.
 * Equality and hashing cover the text and all three vectors, and GetMatrix turns them into a
 * right-handed view matrix.
 */
using cytaRia;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

internal sealed class LookAtPose : TextElement3 {
	private Vector3 position;
	private Vector3 target;
	private Vector3 up;


	public LookAtPose(XmlReader reader)
	{
		if (null == reader) {
			throw new ArgumentNullException(ResourceStrings4.GetString(-194544587));
		}
		XmlSerializable.ExpectElement(reader, ResourceStrings4.GetString(-194544576));
		this.SetText(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194550696), false));
		String[] parts = XmlSerializable.ReadStringArray(reader, 9);
		// The parse delegate is created on first use and cached in a static field, so later poses
		// reuse it; each string is trimmed before parsing.
		List<Single> values = parts.Select<String, Single>(LookAtPose.FloatParser.Parser ?? (LookAtPose.FloatParser.Parser = new Func<String, Single>(LookAtPose.FloatParser.Instance.Parse))).ToList<Single>();
		// Values 0–2 fill position, 3–5 target and 6–8 up; fewer than nine values makes the list
		// indexer throw.
		this.Position = new Vector3(values[0],
									values[1],
									values[2]);
		this.SetTarget(new Vector3(values[3],
							 values[4],
							 values[5]));
		this.SetUp(new Vector3(values[6],
							 values[7],
							 values[8]));
		return;
	}


	public Vector3 Position {
		get {
			return this.position;
		}
		set {
			this.position = value;
			return;
		}
	}
	public Vector3 GetTarget()
	{
		return this.target;
	}
	public void SetTarget(Vector3 value)
	{
		this.target = value;
		return;
	}
	public Vector3 GetUp()
	{
		return this.up;
	}
	public void SetUp(Vector3 value)
	{
		this.up = value;
		return;
	}
	public override void WriteXml(XmlWriter writer)
	{
		if (null == writer) {
			throw new ArgumentNullException(ResourceStrings4.GetString(-194544547));
		}
		writer.WriteStartElement(ResourceStrings4.GetString(-194544576));
		XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194550696), this.GetText());
		this.WriteVector(writer,
				 this.Position);
		this.WriteVector(writer,
				 this.GetTarget());
		this.WriteVector(writer,
				 this.GetUp());
		// Each vector starts on a new line, so this final newline puts the closing tag on its own
		// line.
		writer.WriteString(Environment.NewLine);
		writer.WriteEndElement();
		return;
	}
	private void WriteVector(XmlWriter writer,
					 Vector3 vector)
	{
		writer.WriteString(Environment.NewLine);
		for (Int32 index = 0; index < 3; index += 1) {
			writer.WriteString(Formatter.ToFixedPointWithSignificantDigits(vector[index],
																		6,
																		CultureInfo.InvariantCulture));
			// The separator follows every component, the third included.
			writer.WriteString(ResourceStrings4.GetString(-194553258));
		}
		return;
	}
	public override Int32 GetHashCode()
	{
		// Null text hashes like an empty string; XOR mixing keeps equal poses at equal hashes.
		Int32 hash = (this.GetText() ?? String.Empty).GetHashCode();
		Vector3 positionValue = this.Position;
		hash = (hash ^ positionValue.GetHashCode());
		Vector3 targetValue = this.GetTarget();
		hash = (hash ^ targetValue.GetHashCode());
		Vector3 upValue = this.GetUp();
		hash = (hash ^ upValue.GetHashCode());
		return hash;
	}
	public override Boolean Equals(Object other)
	{
		LookAtPose pose = other as LookAtPose;
		// Casting to Object makes this a reference test, bypassing the overloaded operator.
		if ((Object)pose == null) {
			return false;
		}
		// Text compares by string value, so null and empty text differ here though they hash
		// alike.
		return (pose.GetText() == this.GetText() && pose.Position == this.Position && pose.GetTarget() == this.GetTarget() && pose.GetUp() == this.GetUp());
	}
	public static Boolean operator ==(LookAtPose left,
									  LookAtPose right)
	{
		if ((Object)left == null) {
			return (Object)right == null;
		}
		return left.Equals(right);
	}
	public static Boolean operator !=(LookAtPose left,
									  LookAtPose right)
	{
		return !(left == right);
	}
	public override Matrix GetMatrix()
	{
		Matrix matrix = Matrix.LookAtRH(this.Position,
									  this.GetTarget(),
									  this.GetUp());
		return matrix;
	}

	[Serializable]
	private sealed class FloatParser {
		public static readonly LookAtPose.FloatParser Instance = new LookAtPose.FloatParser();
		public static Func<String, Single> Parser;


		internal Single Parse(String text)
		{
			Single value = XmlSerializable.ParseFloat(text.Trim());
			return value;
		}
	}
}
