/*
 * Holds three kinds of records. ProfileRecord is a timeline track with a kind, weight, payload
 * bytes, nullable samples, keyframes and a label, and it writes and reads itself in a fixed binary
 * layout. CameraOverlay is a scene node that draws three small markers at the corners of a
 * triangle stored for the current camera. NamedElement and XmlDocumentItem read their attributes
 * and children from an XmlReader in the constructor and write them back in the same order. Each
 * record defines value equality over its fields with a matching XOR hash, and the two XML types
 * add == and != that accept null on either side.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Xml;
using evveTix.Optics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpDX;

/// <summary>
/// Equality and hashing cover kind, weight, payload, samples and keyframes but not the label, so
/// two records that differ only in label are equal and hash alike.
/// </summary>
internal sealed class ProfileRecord : ISerializable2, ITimelineTrack, IPayloadSource
{
	private static readonly string Prefix = ResourceStrings4.GetString(-194579785);

	private FrameKind _kind;
	private double _weight;
	private string _label;
	private byte[] _payload;

	public readonly List<double?> Samples = new List<double?>();
	public readonly List<RecordSet> Keyframes = new List<RecordSet>();

	/// <summary>
	/// Starts the label as the string form of the current Windows user's security identifier; if
	/// there is no identity or no user SID, the label stays null.
	/// </summary>
	public ProfileRecord()
	{
		WindowsIdentity identity = WindowsIdentity.GetCurrent();
		if (identity != null)
		{
			SecurityIdentifier user = identity.User;
			if (user != null)
			{
				SetLabel(user.Value);
			}
		}
	}

	/// <summary>
	/// Copies another track. The payload bytes go into a new array of the same length, so later
	/// changes to the source array don't reach this record, and a null payload stays null. Samples
	/// are appended one by one, and each keyframe package is wrapped in a new RecordSet.
	/// </summary>
	public ProfileRecord(ITimelineTrack track)
	{
		SetLabel(track.GetLabel());
		if (track.GetPayload() != null)
		{
			SetPayload(new byte[track.GetPayload().Length]);
			track.GetPayload().CopyTo(GetPayload(), 0);
		}
		SetWeight(track.GetOffset());
		SetKind(track.GetSettings());
		foreach (double? sample in track.GetSamples())
		{
			Samples.Add(sample);
		}
		foreach (ISkeletonPackage package in track.GetKeyframes())
		{
			Keyframes.Add(new RecordSet(package));
		}
	}

	public FrameKind GetSettings()
	{
		return _kind;
	}

	public void SetKind(FrameKind kind)
	{
		_kind = kind;
	}

	public double GetOffset()
	{
		return _weight;
	}

	public void SetWeight(double weight)
	{
		_weight = weight;
	}

	public string GetLabel()
	{
		return _label;
	}

	public void SetLabel(string label)
	{
		_label = label;
	}

	/// <summary>
	/// Null yields false; the comparison ignores case under the invariant culture.
	/// </summary>
	public static bool HasPrefix(string value)
	{
		if (value == null)
		{
			return false;
		}
		return value.StartsWith(Prefix, StringComparison.InvariantCultureIgnoreCase);
	}

	/// <summary>
	/// Formats a fresh GUID with a format taken from the resource table; when withPrefix is true
	/// the result starts with Prefix, so HasPrefix accepts it.
	/// </summary>
	public static string CreateToken(bool withPrefix)
	{
		string start = withPrefix ? Prefix : string.Empty;
		Guid guid = Guid.NewGuid();
		return start + guid.ToString(ResourceStrings4.GetString(-194567478), CultureInfo.InvariantCulture);
	}

	public byte[] GetPayload()
	{
		return _payload;
	}

	public void SetPayload(byte[] payload)
	{
		_payload = payload;
	}

	/// <summary>
	/// Layout is a start marker, kind as Int16, weight as double, payload, samples, keyframes,
	/// label, then an end marker. Read must consume the fields in exactly this order, so changing
	/// the order on one side alone breaks reading of every stored record.
	/// </summary>
	public void Write(BinaryWriter writer)
	{
		writer.Write((ushort)18492);
		writer.Write((short)GetSettings());
		writer.Write(GetOffset());
		BinaryExtensions.WriteByteArray(writer, GetPayload());
		BinaryExtensions.WriteNullableDoubles(Samples, writer);
		BinarySerializationExtensions.WriteAll<RecordSet>(Keyframes, writer);
		// A null label is written as an empty string, so after a round trip it reads back as
		// empty, not null.
		writer.Write(GetLabel() ?? string.Empty);
		writer.Write((ushort)15944);
	}

	/// <summary>
	/// Mirrors Write field for field; ReadExpectedUInt16 compares each marker read with the value
	/// Write emits at that position.
	/// </summary>
	public void Read(BinaryReader reader)
	{
		BinaryExtensions.ReadExpectedUInt16(reader, 18492);
		SetKind((FrameKind)reader.ReadInt16());
		SetWeight(reader.ReadDouble());
		SetPayload(BinaryExtensions.ReadByteArray(reader));
		BinaryExtensions.ReadNullableDoubles(Samples, reader);
		BinarySerializationExtensions.ReadAll<RecordSet>(Keyframes, reader);
		SetLabel(reader.ReadString());
		BinaryExtensions.ReadExpectedUInt16(reader, 15944);
	}

	public override bool Equals(object obj)
	{
		ProfileRecord other = obj as ProfileRecord;
		if (other == null)
		{
			return false;
		}
		return GetSettings() == other.GetSettings()
			&& GetOffset() == other.GetOffset()
			&& BinaryExtensions.ByteArrayEquals(GetPayload(), other.GetPayload())
			&& BinaryExtensions.NullableDoubleListEquals(Samples, other.Samples)
			&& BinarySerializationExtensions.ContentEquals<RecordSet>(Keyframes, other.Keyframes);
	}

	/// <summary>
	/// XORs the same fields Equals compares, so records Equals treats as equal get the same hash as
	/// long as each helper's hash agrees with its equality.
	/// </summary>
	public override int GetHashCode()
	{
		FrameKind kind = GetSettings();
		double weight = GetOffset();
		return (short)kind
			^ weight.GetHashCode()
			^ BinaryExtensions.ByteArrayHash(GetPayload())
			^ BinaryExtensions.NullableDoubleListHash(Samples)
			^ BinarySerializationExtensions.GetContentHash<RecordSet>(Keyframes);
	}

	/// <summary>
	/// Both explicit implementations hand out the live lists, not copies.
	/// </summary>
	IReadOnlyList<double?> ITimelineTrack.GetSamples()
	{
		return Samples;
	}

	IReadOnlyList<ISkeletonPackage> ITimelineTrack.GetKeyframes()
	{
		return Keyframes;
	}
}

internal sealed class CameraOverlay : ModelNode
{
	private Camera _camera;
	/// <summary>
	/// Holds one triangle per camera. TrackPose replaces any earlier triangle for the same camera,
	/// and Prepare draws only the entry for the camera set by SetCamera.
	/// </summary>
	private readonly Dictionary<Camera, Triangle> _poses = new Dictionary<Camera, Triangle>();

	public CameraOverlay() : base(LookupKeys.ShaderKeys.LookupKey1)
	{
	}

	public Camera GetCamera()
	{
		return _camera;
	}

	public void SetCamera(Camera camera)
	{
		_camera = camera;
	}

	public void TrackPose(Camera camera, Triangle triangle)
	{
		_poses[camera] = triangle;
	}

	public void ClearPoses()
	{
		_poses.Clear();
	}

	public override void ApplyDefaults(Scene2 scene)
	{
		base.ApplyDefaults(scene);
		// The green tint is set after the base defaults, so it replaces any tint the base assigns.
		Tint = Color.Green;
	}

	public override void Render(Scene2 scene)
	{
	}

	/// <summary>
	/// Draws nothing when no camera is set or no non-null triangle is stored for it. Otherwise it
	/// turns on lighting and sets 0.75 opacity, then base.Prepare runs once per vertex, each time
	/// with its own world matrix.
	/// </summary>
	public override void Prepare(Scene2 scene)
	{
		if (GetCamera() == null)
		{
			return;
		}
		Triangle triangle;
		if (!_poses.TryGetValue(GetCamera(), out triangle) || triangle == null)
		{
			return;
		}
		UseLighting = true;
		SetOpacity(0.75f);
		PrepareMarker(triangle.VertexA, scene);
		PrepareMarker(triangle.VertexB, scene);
		PrepareMarker(triangle.VertexC, scene);
	}

	/// <summary>
	/// Moves the vertex from camera space into the world by rotating it with the camera's Rotation
	/// and adding its Position. Scaling comes before translation in the product, so the 0.05 factor
	/// shrinks the marker without moving it. For example, with no rotation, vertex (1,0,0) and a
	/// camera at (0,0,5) give a marker centred at (1,0,5).
	/// </summary>
	private void PrepareMarker(Vector3 vertex, Scene2 scene)
	{
		Vector3 position = Vector3.Transform(vertex, GetCamera().Rotation) + GetCamera().Position;
		SetWorldMatrix(Matrix.Scaling(0.05f) * Matrix.Translation(position));
		base.Prepare(scene);
	}
}

internal sealed class NamedElement : XmlSerializable
{
	private string _typeName;
	private string _name;
	public SceneNode3 Data;

	/// <summary>
	/// Reads in a fixed order: the element name is checked, then two attributes, then child
	/// elements, where a matching child builds Data from the same reader.
	/// </summary>
	public NamedElement(XmlReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194550536));
		}
		ExpectElement(reader, ResourceStrings4.GetString(-194550541));
		SetTypeName(ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549043), false));
		Name = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549184), false);
		ReadElements(reader, new Dictionary<string, Action>
		{
			{ ResourceStrings4.GetString(-194550012), () => Data = new SceneNode3(reader) }
		});
	}

	/// <summary>
	/// Writes the same element name and attribute names the constructor reads, so the output can be
	/// read back.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194549985));
		}
		writer.WriteStartElement(ResourceStrings4.GetString(-194550541));
		WriteAttribute(writer, ResourceStrings4.GetString(-194549043), GetTypeName());
		WriteAttribute(writer, ResourceStrings4.GetString(-194549184), Name);
		WriteXmlObject(writer, Data);
		writer.WriteEndElement();
	}

	public string GetTypeName()
	{
		return _typeName;
	}

	public void SetTypeName(string typeName)
	{
		_typeName = typeName;
	}

	public string Name
	{
		get { return _name; }
		set { _name = value; }
	}

	public override bool Equals(object obj)
	{
		NamedElement other = obj as NamedElement;
		if ((object)other == null)
		{
			return false;
		}
		// Data is compared with the == operator of SceneNode3.
		return other.Name == Name && other.GetTypeName() == GetTypeName() && other.Data == Data;
	}

	public override int GetHashCode()
	{
		return (GetTypeName() ?? string.Empty).GetHashCode()
			^ (Name ?? string.Empty).GetHashCode()
			^ (Data == null ? 0 : Data.GetHashCode());
	}

	/// <summary>
	/// The cast to object keeps the null check from calling this operator again. Two nulls are
	/// equal, and a null never equals a non-null; otherwise Equals decides, and it returns false
	/// when right is null.
	/// </summary>
	public static bool operator ==(NamedElement left, NamedElement right)
	{
		if ((object)left == null)
		{
			return (object)right == null;
		}
		return left.Equals(right);
	}

	public static bool operator !=(NamedElement left, NamedElement right)
	{
		return !(left == right);
	}
}

internal sealed class XmlDocumentItem : XmlSerializable
{
	private string _typeName;
	private string _name;
	private string _value;
	private XmlPart _part;

	/// <summary>
	/// Same reading order as NamedElement, with a third attribute for the value and an optional
	/// part child; the final Skip advances the reader past the current node.
	/// </summary>
	public XmlDocumentItem(XmlReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194544235));
		}
		ExpectElement(reader, ResourceStrings4.GetString(-194544224));
		SetTypeName(ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194550696), false));
		Name = ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549184), false);
		SetValue(ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194544363), true));
		ReadElements(reader, new Dictionary<string, Action>
		{
			{ ResourceStrings4.GetString(-194550430), () => SetPart(new XmlPart(reader)) }
		});
		reader.Skip();
	}

	public string GetTypeName()
	{
		return _typeName;
	}

	public void SetTypeName(string typeName)
	{
		_typeName = typeName;
	}

	public string Name
	{
		get { return _name; }
		set { _name = value; }
	}

	public string GetValue()
	{
		return _value;
	}

	public void SetValue(string value)
	{
		_value = value;
	}

	public XmlPart GetPart()
	{
		return _part;
	}

	public void SetPart(XmlPart part)
	{
		_part = part;
	}

	public override void WriteXml(XmlWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194544184));
		}
		writer.WriteStartElement(ResourceStrings4.GetString(-194544224));
		WriteAttribute(writer, ResourceStrings4.GetString(-194550696), GetTypeName());
		WriteAttribute(writer, ResourceStrings4.GetString(-194549184), Name);
		WriteAttribute(writer, ResourceStrings4.GetString(-194544363), GetValue());
		WriteXmlObject(writer, GetPart());
		writer.WriteEndElement();
	}

	public override bool Equals(object obj)
	{
		XmlDocumentItem other = obj as XmlDocumentItem;
		if ((object)other == null)
		{
			return false;
		}
		// Name, type name and value are compared as strings, and the part with the == operator of
		// XmlPart.
		return other.Name == Name && other.GetTypeName() == GetTypeName() && other.GetValue() == GetValue() && other.GetPart() == GetPart();
	}

	/// <summary>
	/// Null strings hash as empty strings and a null part as 0, so missing values still produce a
	/// hash.
	/// </summary>
	public override int GetHashCode()
	{
		return (GetTypeName() ?? string.Empty).GetHashCode()
			^ (Name ?? string.Empty).GetHashCode()
			^ (GetValue() ?? string.Empty).GetHashCode()
			^ (GetPart() == null ? 0 : GetPart().GetHashCode());
	}

	public static bool operator ==(XmlDocumentItem left, XmlDocumentItem right)
	{
		if ((object)left == null)
		{
			return (object)right == null;
		}
		return left.Equals(right);
	}

	public static bool operator !=(XmlDocumentItem left, XmlDocumentItem right)
	{
		return !(left == right);
	}
}
