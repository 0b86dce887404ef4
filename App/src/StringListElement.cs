/*
 * Holds small XML-backed value types and two app-level classes. NamedVectorElement, StringElement2
 * and StringListElement each read one fixed element from an XmlReader in their constructor. Each
 * writes the same element and attribute names back in WriteXml, and each compares by content.
 * ProjectFileType decides whether a file type fits a project kind and an optional sub-kind.
 * CameraTextureEffect caches its effect parameter handles once, then on each call binds two
 * textures and a camera basis before running the pass.
 */
using evveTix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using zalleLixMath;
using System.Xml;
using evveTix.MotionCapture;
using evveTix.CharacterAnimation;
using System.Numerics;
using cytaRia;


internal sealed class NamedVectorElement : XmlSerializable
{
    private string name;

    public SharpDX.Vector4 Value;

    public NamedVectorElement(XmlReader xml)
    {
        if (xml == null)
            throw new ArgumentNullException("xml");

        ExpectElement(xml, "calibration");
        SetName(ReadOptionalAttribute(xml, "code", false));
        var result = new List<float>(4);
        // Four strings are requested and each is trimmed before ParseFloat. result[0] through
        // result[3] are then indexed, so a shorter list throws there.
        foreach (var num in (from s in ReadStringArray(xml, 4) select s.Trim()))
        {
            result.Add(ParseFloat(num));
        }

        Value = new SharpDX.Vector4(result[0], result[1], result[2], result[3]);
    }

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException("writer");

        writer.WriteStartElement("calibration");
        WriteAttribute(writer, "code", (GetName()));
        // The invariant number format keeps '.' as the decimal separator whatever the current
        // culture; components are separated by a comma and a space.
        writer.WriteString(string.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0}, {1}, {2}, {3}", new object[]{
            Value.X,
            Value.Y,
            Value.Z,
            Value.W
        }));

        writer.WriteString(Environment.NewLine);
        writer.WriteEndElement();
    }

    public override bool Equals(object obj)
    {
        var v = obj as NamedVectorElement;
        if (v != null)
        {
            return (v.GetName() == GetName()) && v.Value == Value;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // A null name hashes as the empty string, so hashing never throws on a missing name;
        // Value's hash is combined by XOR.
        return ((GetName() ?? string.Empty).GetHashCode()) ^ Value.GetHashCode();
    }

    public static bool operator ==(NamedVectorElement left, NamedVectorElement right)
    {
        // The cast to object keeps this check from calling the operator again. A null left equals
        // only a null right; otherwise Equals decides.
        if ((object)left == null)
        {
            return (object)right == null;
        }

        return left.Equals(right);
    }

    public static bool operator !=(NamedVectorElement left, NamedVectorElement right)
    {
        return !(left == right);
    }
}

internal sealed class StringElement2 : XmlSerializable
{
    private string text;

    public StringElement2(XmlReader xml)
    {
        if (xml == null)
            throw new ArgumentNullException("xml");

        // Only the datetime attribute is kept. Skip moves the reader past the whole session
        // element, so any child content is dropped and WriteXml emits an empty element.
        ExpectElement(xml, "session");
        SetText(ReadOptionalAttribute(xml, "datetime", true));
        xml.Skip();
    }

    public string GetText()
    {
        return text;
    }

    public void SetText(string value)
    {
        text = value;
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException("writer");

        writer.WriteStartElement("session");
        WriteAttribute(writer, "datetime", (GetText()));
        writer.WriteEndElement();
    }

    public override bool Equals(object obj)
    {
        var v = obj as StringElement2;
        if (v != null)
        {
            return v.GetText() == GetText();
        }
        return false;
    }

    public override int GetHashCode()
    {
        return (GetText() ?? string.Empty).GetHashCode();
    }

    public static bool operator ==(StringElement2 left, StringElement2 right)
    {
        if ((object)left == null)
        {
            return (object)right == null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(StringElement2 left, StringElement2 right)
    {
        return !(left == right);
    }
}



internal sealed class StringListElement : XmlSerializable, IReadOnlyList<string>, IReadOnlyCollection<string>, IEnumerable<string>, IEnumerable
{
    private readonly IList<string> items;

    private readonly string name;

    public StringListElement(string id, IEnumerable<string> names)
    {
        if (string.IsNullOrEmpty(id))
            throw new ArgumentNullException("id");

        if (names == null)
            throw new ArgumentNullException("names");

        name = id;
        // The names are copied into a new list before wrapping, so later changes to the caller's
        // collection do not show through.
        items = new List<string>(names).AsReadOnly();
    }

    public StringListElement(XmlReader xml)
    {
        if (xml == null)
            throw new ArgumentNullException("xml");

        ExpectElement(xml, "timezones");
        name = ReadOptionalAttribute(xml, "region", false);
        var count = ReadIntAttribute(xml, "values", default(int?));
        // The values attribute supplies the item count passed to ReadStringArray, and each item is
        // trimmed of surrounding whitespace.
        var list = (from s in ReadStringArray(xml, count) select s.Trim()).ToList<string>();
        items = list.AsReadOnly();
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException("writer");

        writer.WriteStartElement("timezones");
        WriteAttribute(writer, "region", (GetName()));
        // Writing the count lets the reading constructor request exactly that many strings.
        WriteAttribute(writer, "values", items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            // A newline comes before items 0, 16, 32 and so on, giving 16 items per line, each
            // followed by a space. Example: 20 items give a newline, items 0–15, a newline, then
            // items 16–19.
            if (i % 16 == 0)
            {
                writer.WriteString(Environment.NewLine);
            }

            writer.WriteString(items[i]);
            writer.WriteString(" ");
        }

        writer.WriteEndElement();
    }

    public int Count { get { return items.Count; } }

    public string GetName()
    {
        return name;
    }

    public string[] ToArray()
    {
        return items.ToArray();
    }

    public override bool Equals(object obj)
    {
        var v = obj as StringListElement;
        if (v == null)
        {
            return false;
        }
        // Order matters: the same names in a different order are not equal.
        return (v.GetName() == GetName()) && SequenceEqual<string>(v.items, items);
    }

    public override int GetHashCode()
    {
        return (GetName() ?? string.Empty).GetHashCode() ^ SequenceHashCode<string>(items);
    }

    public static bool operator ==(StringListElement left, StringListElement right)
    {
        if ((object)left == null)
        {
            return (object)right == null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(StringListElement left, StringListElement right)
    {
        return !(left == right);
    }

    public string this[int index]
    {
        get
        {
            return items[index];
        }
    }

    public IEnumerator<string> GetEnumerator()
    {
        return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

public sealed class ProjectFileType : FileType
{
    private readonly ProjectKind kind;

    private readonly ProjectSubKind? subKind;

    private readonly bool isDefault;

    internal ProjectFileType(string extension, string description, ProjectKind projectKind, ProjectSubKind? projectSubKind = default(ProjectSubKind?), bool isDefaultType = false) : base(extension, description)
    {
        kind = projectKind;
        subKind = projectSubKind;
        isDefault = isDefaultType;
    }

    /// <summary>
    /// A type with no sub-kind matches every sub-kind of its kind; one with a sub-kind matches only
    /// that sub-kind. Example: equal kinds and a null subKind return true whatever projectSubKind
    /// is.
    /// </summary>
    internal bool Matches(ProjectKind projectKind, ProjectSubKind projectSubKind)
    {
        if (kind == projectKind)
        {
            if (subKind.HasValue)
            {
                ProjectSubKind? nullable = subKind;
                ProjectSubKind requested = projectSubKind;
                return (nullable.GetValueOrDefault() == requested) && nullable.HasValue;
            }

            return true;
        }

        return false;
    }

    public bool IsDefault()
    {
        return isDefault;
    }
}

public sealed class CameraTextureEffect : RenderPass
{
    protected SharpDX.Toolkit.Graphics.EffectParameter primaryTexture;

    protected SharpDX.Toolkit.Graphics.EffectParameter secondaryTexture;

    protected SharpDX.Toolkit.Graphics.EffectParameter cameraPosition;

    protected SharpDX.Toolkit.Graphics.EffectParameter cameraDirection;

    protected SharpDX.Toolkit.Graphics.EffectParameter cameraUp;

    protected SharpDX.Toolkit.Graphics.EffectParameter cameraRight;

    protected SharpDX.Toolkit.Graphics.EffectParameter isSpecModelOneOrThree;

    protected SharpDX.Toolkit.Graphics.EffectParameter isSpecModelTwo;

    /// <summary>
    /// Parameter handles are looked up once here and reused on each call. The annealing values,
    /// point-wrap samplers and userParam (narrowed to float) are set here, not per render.
    /// </summary>
    public CameraTextureEffect(SharpDX.Toolkit.Content.ContentManager content, SharpDX.Toolkit.Graphics.PixelFormat pixelFormat, int width, int height, double userParameter = 1d) : base(content, "Renderer_DDS", pixelFormat, width, height)
    {
        primaryTexture = effect.Parameters["MtdFromParams"];
        secondaryTexture = effect.Parameters["MtdProjFromParams"];
        cameraPosition = effect.Parameters["CameraPosition"];
        cameraDirection = effect.Parameters["uvX"];
        cameraUp = effect.Parameters["uvY"];
        cameraRight = effect.Parameters["uvZ"];
        isSpecModelOneOrThree = effect.Parameters["isOrthogonalCamera"];
        isSpecModelTwo = effect.Parameters["isAzurePositionImage"];

        effect.Parameters["SimulatedAnnealingTemperature"].SetValue<float>(TextureShiftWriter.DefaultScale);
        effect.Parameters["SimulatedAnnealingAlpha"].SetValue<float>(TextureShiftWriter.DefaultThreshold());
        effect.Parameters["MtdSampler"].SetResource<SharpDX.Toolkit.Graphics.SamplerState>(device.SamplerStates.PointWrap);
        effect.Parameters["MtdProjSampler"].SetResource<SharpDX.Toolkit.Graphics.SamplerState>(device.SamplerStates.PointWrap);
        effect.Parameters["userParam"].SetValue<float>((float)userParameter);
    }

    public SharpDX.Toolkit.Graphics.Texture2DBase RenderWithCamera(SharpDX.Toolkit.Graphics.Texture2DBase primary, SharpDX.Toolkit.Graphics.Texture2DBase secondary, evveTix.Optics.Camera camera)
    {
        primaryTexture.SetResource<SharpDX.Toolkit.Graphics.Texture2DBase>(primary);
        secondaryTexture.SetResource<SharpDX.Toolkit.Graphics.Texture2DBase>(secondary);
        cameraPosition.SetValue<SharpDX.Vector3>(camera.Position);
        var vector = camera.Direction;
        var vector2 = camera.Up;
        vector2.Normalize();
        // Up is normalized and then scaled by the height at unit distance, so its length carries
        // the vertical extent. Direction is passed on as given, without normalizing.
        vector2 *= camera.UnitHeightAtUnitDistance;
        // Right is the cross product of direction and the scaled up, normalized so up's scale does
        // not carry over, then scaled by the width at unit distance.
        var vector3 = SharpDX.Vector3.Cross(vector, vector2);
        vector3.Normalize();
        vector3 *= camera.UnitWidthAtUnitDistance;
        // Direction, scaled up and scaled right go to the parameters named uvX, uvY and uvZ, in
        // that order.
        cameraDirection.SetValue<SharpDX.Vector3>(vector);
        cameraUp.SetValue<SharpDX.Vector3>(vector2);
        cameraRight.SetValue<SharpDX.Vector3>(vector3);
        device.SetBlendState(device.BlendStates.Opaque);
        // The first flag is true for Kinect2 or AzureKinect and the second only for RealSenseD400;
        // any other model leaves both false.
        isSpecModelOneOrThree.SetValue<bool>((camera.SpecDepthSensorModel == velveMex.SpecDepthSensorModel.Kinect2 || camera.SpecDepthSensorModel == velveMex.SpecDepthSensorModel.AzureKinect) ? true : false);
        isSpecModelTwo.SetValue<bool>(camera.SpecDepthSensorModel == (velveMex.SpecDepthSensorModel.RealSenseD400) ? true : false);
        return Apply6();
    }
}
