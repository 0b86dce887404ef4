/*
 * Parses a binary DMX stream into a graph of DmxValue nodes, and also holds an XML-serializable
 * scene node, a per-frame skeleton calibration pass and a binary-serializable calibration result.
 * DmxReader2 skips a NUL-terminated text header on construction; ReadValues then reads, in this
 * order, a string table, the element headers and the attribute lists, and links them into DmxValue
 * objects. SkeletonCalibration runs once per frame through Run, filling each calibration frame's
 * 2D and 3D marker arrays from pose detection. It also stores one cosine per frame, camera and
 * marker, which OnStarted later uses to push the 3D positions outward by a height-scaled radius.
 * CalibrationResult2 writes its fields and then its keyed data in a fixed order that Deserialize
 * reads back in the same order.
 */
using System;
using System.Collections.Generic;
using evveTix.CharacterAnimation.ImportExport.ValveDMX;
using System.Text;
using SharpDX;
using System.IO;

/// <summary>
/// Reads a DMX body on top of the base reader. The parse happens only when ReadValues is called,
/// and ReadValueMap stays null until then. The typed Read* helpers are public, and
/// RecordHeader.ReadMany and ItemList.Read are given this reader.
/// </summary>
public sealed class DmxReader2 : DmxReader
{
    private Stream stream;
    public readonly BinaryReader Reader;
    /// <summary>
    /// Elements in file order. Attribute links point at these same instances, so one DmxValue can
    /// appear under several parents.
    /// </summary>
    private DmxValue[] elements;
    /// <summary>
    /// Keyed by each header's Id and filled alongside elements. A repeated Id makes Dictionary.Add
    /// throw an ArgumentException.
    /// </summary>
    private Dictionary<Guid, DmxValue> elementsById;
    private int stringCount;
    private string[] strings;
    private int elementCount;
    /// <summary>
    /// elementHeaders and elementAttributes are parallel arrays of length elementCount: index i of
    /// each describes the same element.
    /// </summary>
    private RecordHeader[] elementHeaders;
    private ItemList[] elementAttributes;
    public DmxReader2(Stream a)
    {
        stream = a;
        Reader = new BinaryReader(a);
        // Consumes the header text so the stream sits at the start of the body when ReadValues
        // runs.
        SkipHeader();
    }
    public override DmxValue[] ReadValues()
    {
        // header comes from the base class; any version other than 5 is rejected before any body
        // bytes are read.
        if (header.FormatVersion != 5)
            throw new FileFormatException(ResourceStrings4.GetString(-194539881) + header.FormatVersion.ToString() + ResourceStrings4.GetString(-194539837));

        ReadBody();
        return elements;
    }
    public override Dictionary<Guid, DmxValue> ReadValueMap()
    {
        // Returns the map built by BuildElements, so it is null unless ReadValues has already run.
        return elementsById;
    }
    public string GetString(int a)
    {
        // Has no range check, so callers should test the index with IsValidStringIndex first.
        return strings[a];
    }
    public bool IsValidStringIndex(int a)
    {
        // stringCount is 0 until ReadBody runs, so every index counts as invalid before then.
        if (a >= 0) return a < stringCount;
        return false;
    }
    private void ReadBody()
    {
        // The order of these reads matches the body layout. The string table comes first, which is
        // why GetString and IsValidStringIndex only work for the later reads.
        stringCount = ReadCount(1);
        strings = ReadStringTable(stringCount);
        elementCount = ReadCount(1);
        elementHeaders = RecordHeader.ReadMany(this, elementCount);
        elementAttributes = ItemList.Read(this, elementCount);
        BuildElements();
    }
    private int ReadCount(int minItemSize)
    {
        int count = Reader.ReadInt32();
        // The long cast keeps the product from overflowing. On a seekable stream the count must
        // fit in the bytes left: with length 100, position 40, count 20 and 4-byte items, 80 > 60
        // throws.
        if (count < 0 || (stream.CanSeek && (long)count * minItemSize > stream.Length - stream.Position))
            throw new FileFormatException("Invalid item count in DMX data: " + count.ToString());
        return count;
    }
    private DmxValue GetElementAt(int index)
    {
        // Only the upper bound is checked; both callers in BuildElements leave out negative
        // indices before calling.
        if (index >= elements.Length)
            throw new FileFormatException("Invalid element index in DMX data: " + index.ToString());
        return elements[index];
    }
    private void SkipHeader()
    {
        char chr;
        do
        {
            // ReadChar decodes with the reader's encoding, and it throws EndOfStreamException if
            // no NUL appears before the end.
            chr = Reader.ReadChar();
        } while (chr != '\0');
    }
    public string ReadString()
    {
        // Reads until a NUL char and does not keep the NUL, so a string whose first char is NUL
        // comes back empty.
        StringBuilder val = new StringBuilder(32);
        char chr;
        do
        {
            chr = Reader.ReadChar();
            if (chr != '\0')
                val.Append(chr);
        } while (chr != '\0');
        return val.ToString();
    }
    public string[] ReadStringTable(int a)
    {
        string[] val = new string[a];
        for (int i = 0; i < a; i++)
            val[i] = ReadString();
        return val;
    }
    public Color ReadColor()
    {
        byte num = Reader.ReadByte();
        byte num2 = Reader.ReadByte();
        byte num3 = Reader.ReadByte();
        byte num4 = Reader.ReadByte();
        // The four bytes go to the Color constructor in stream order, one byte per channel.
        return new Color(num, num2, num3, num4);
    }
    public Color[] ReadColorArray()
    {
        // Each color takes 4 bytes, so ReadCount can reject counts larger than the remaining
        // stream.
        int num = ReadCount(4);
        Color[] val = new Color[num];
        for (int i = 0; i < num; i++)
        {
            val[i] = ReadColor();
        }
        return val;
    }
    public Vector2 ReadVector2()
    {
        Vector2 result = default(Vector2);
        // BinaryReader reads each float as 4 little-endian bytes, X before Y.
        result.X = Reader.ReadSingle();
        result.Y = Reader.ReadSingle();
        return result;
    }
    public Vector2[] ReadVector2Array()
    {
        int num = ReadCount(8);
        Vector2[] val = new Vector2[num];
        for (int i = 0; i < num; i++)
        {
            val[i] = ReadVector2();
        }
        return val;
    }
    public Vector3 ReadVector3()
    {
        Vector3 result = default(Vector3);
        result.X = Reader.ReadSingle();
        result.Y = Reader.ReadSingle();
        result.Z = Reader.ReadSingle();
        return result;
    }
    public Vector3[] ReadVector3Array()
    {
        int num = ReadCount(12);
        Vector3[] val = new Vector3[num];
        for (int i = 0; i < num; i++)
        {
            val[i] = ReadVector3();
        }
        return val;
    }
    public Vector4 ReadVector4()
    {
        Vector4 result = default(Vector4);
        result.X = Reader.ReadSingle();
        result.Y = Reader.ReadSingle();
        result.Z = Reader.ReadSingle();
        result.W = Reader.ReadSingle();
        return result;
    }
    public Vector4[] ReadVector4Array()
    {
        int num = ReadCount(16);
        Vector4[] val = new Vector4[num];
        for (int i = 0; i < num; i++)
        {
            val[i] = ReadVector4();
        }
        return val;
    }
    public Quaternion ReadQuaternion()
    {
        Quaternion result = default(Quaternion);
        result.X = Reader.ReadSingle();
        result.Y = Reader.ReadSingle();
        result.Z = Reader.ReadSingle();
        result.W = Reader.ReadSingle();
        return result;
    }
    public Quaternion[] ReadQuaternionArray()
    {
        int num = ReadCount(16);
        Quaternion[] val = new Quaternion[num];
        for (int i = 0; i < num; i++)
        {
            val[i] = ReadQuaternion();
        }
        return val;
    }
    public Matrix ReadMatrix()
    {
        Matrix val = default(Matrix);
        // Reads row by row, M11 to M14 first, so the file stores 16 floats in row-major order.
        val.M11 = Reader.ReadSingle();
        val.M12 = Reader.ReadSingle();
        val.M13 = Reader.ReadSingle();
        val.M14 = Reader.ReadSingle();
        val.M21 = Reader.ReadSingle();
        val.M22 = Reader.ReadSingle();
        val.M23 = Reader.ReadSingle();
        val.M24 = Reader.ReadSingle();
        val.M31 = Reader.ReadSingle();
        val.M32 = Reader.ReadSingle();
        val.M33 = Reader.ReadSingle();
        val.M34 = Reader.ReadSingle();
        val.M41 = Reader.ReadSingle();
        val.M42 = Reader.ReadSingle();
        val.M43 = Reader.ReadSingle();
        val.M44 = Reader.ReadSingle();
        return val;
    }
    public Matrix[] ReadMatrixArray()
    {
        // 16 floats of 4 bytes each, so each matrix takes 64 bytes.
        int num = ReadCount(64);
        Matrix[] val = new Matrix[num];
        for (int i = 0; i < num; i++)
        {
            val[i] = ReadMatrix();
        }
        return val;
    }
    private void BuildElements()
    {
        // First pass: every element object is created before any attribute is linked, so an
        // attribute can refer to an element that appears later in the file.
        elementsById = new Dictionary<Guid, DmxValue>();
        elements = new DmxValue[elementHeaders.Length];
        for (int i = 0; i < elementHeaders.Length; i++)
        {
            DmxValue val = new DmxValue();
            val.Type = DmxType.AT_UNKNOWN;
            val.TypeString = elementHeaders[i].Name;
            val.Value = null;
            val.SubKeys = new Dictionary<string, DmxValue>();
            DmxValue val2 = new DmxValue();
            val2.Type = DmxType.AT_STRING;
            val2.TypeString = DmxTypeMapper.GetTypeName(val2.Type);
            val2.Value = elementHeaders[i].Description;
            // The header description is stored as a string sub-key, under a name looked up from
            // resources.
            val.SubKeys.Add(ResourceStrings4.GetString(-194549184), val2);
            elements[i] = val;
            elementsById.Add(elementHeaders[i].Id, val);
        }
        for (int j = 0; j < elementHeaders.Length; j++)
        {
            DmxValue val3 = elements[j];
            ItemList val4 = elementAttributes[j];
            // Second pass: each attribute becomes one sub-key of its element.
            for (int k = 0; k < val4.Items.Length; k++)
            {
                DmxAttribute val5 = val4.Items[k];
                DmxValue val6 = new DmxValue();
                val6.Type = val5.GetDmxType();
                val6.TypeString = DmxTypeMapper.GetTypeName(val5.GetDmxType());
                if (val5.GetDmxType() == DmxType.AT_ELEMENT)
                {
                    if (val5.value is int)
                    {
                        int num = (int)val5.value;
                        if (num >= 0)
                        {
                            // The new value is replaced by the shared element itself, which drops
                            // the Type and TypeString set just above. The sub-key then carries the
                            // element's own AT_UNKNOWN type and header name.
                            val6 = GetElementAt(num);
                        }
                        else
                        {
                            // A negative index marks an empty reference and yields a value whose
                            // Value is null.
                            val6.Value = null;
                        }
                    }
                    else if (val5.value is Guid)
                    {
                        // A Guid reference is kept as a DmxElementRef and is not looked up in
                        // elementsById.
                        val6.Value = new DmxElementRef((Guid)val5.value);
                    }
                }
                else if (val5.GetDmxType() == DmxType.AT_ELEMENT_ARRAY)
                {
                    // Negative entries leave their slot null. For example, indices {2, -1} give
                    // {elements[2], null}.
                    int[] array = (int[])val5.value;
                    DmxValue[] array2 = new DmxValue[array.Length];
                    for (int l = 0; l < array2.Length; l++)
                    {
                        if (array[l] >= 0)
                        {
                            array2[l] = GetElementAt(array[l]);
                        }
                    }
                    val6.Value = array2;
                }
                else
                {
                    val6.Value = val5.value;
                }
                // A repeated attribute name on one element makes Dictionary.Add throw.
                val3.SubKeys.Add(val5.name, val6);
            }
        }
    }
    public override void Dispose()
    {
        // BinaryReader.Close also closes the stream passed to the constructor.
        Reader.Close();
    }
}
/// <summary>
/// Holds a type name, a local transform, child BoneInfo entries, geometry and shading. It reads
/// from and writes to XML through the XmlSerializable helpers.
/// </summary>
sealed class SceneNode3 : XmlSerializable
{
    private string tag;
    private string displayName;
    private readonly string typeName;
    public Transform2 localTransform;
    public XmlEntryCollection geometry;
    public RecordList shading;
    public Matrix worldMatrix;
    private readonly IList<BoneInfo> children = new List<BoneInfo>();
    #region Construction
    public SceneNode3(string a)
    {
        // Null and empty names are both rejected with ArgumentNullException.
        if (string.IsNullOrEmpty(a))
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545485));
        }
        typeName = a;
        localTransform = new Transform2();
        // A node built by name starts with an identity local transform.
        localTransform.SetMatrix(Matrix.Identity);
    }

    public SceneNode3(System.Xml.XmlReader a)
    {
        children = new List<BoneInfo>();
        if (a == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545458));
        }
        XmlSerializable.ExpectElement(a, ResourceStrings4.GetString(-194550012));
        // The same resource string names both the type attribute and the child elements that
        // become BoneInfo entries.
        typeName = XmlSerializable.ReadOptionalAttribute(a, ResourceStrings4.GetString(-194548740), true);
        // Maps each child element name to a callback that parses it from the same reader a.
        XmlSerializable.ReadElements(a, new Dictionary<string, Action>
        {
            {
                ResourceStrings4.GetString(-194550352),
                delegate
                {
                    localTransform = new Transform2(a);
                }
            },
            {
                ResourceStrings4.GetString(-194548740),
                delegate
                {
                    // Every matching child element adds one entry, in document order.
                    GetChildren().Add(new BoneInfo(a));
                }
            },
            {
                ResourceStrings4.GetString(-194544633),
                delegate
                {
                    geometry = new XmlEntryCollection(a);
                }
            },
            {
                ResourceStrings4.GetString(-194545447),
                delegate
                {
                    shading = new RecordList(a);
                }
            }
        });
        // Moves the reader past the end of this node's element.
        a.Skip();
        // Runs only after ReadElements, so geometry and shading see the complete child list. Both
        // elements must have appeared in the XML, because they are dereferenced here.
        geometry.Populate(GetChildren());
        shading.ResolveWeights(GetChildren());
    }
    public override void WriteXml(System.Xml.XmlWriter a)
    {
        if (a == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545426));
        }
        // Writes the type attribute, then children, geometry and shading, in that order.
        a.WriteStartElement(ResourceStrings4.GetString(-194550012));
        XmlSerializable.WriteAttribute(a, ResourceStrings4.GetString(-194548740), GetTypeName());
        XmlSerializable.WriteXmlList<BoneInfo>(a, GetChildren(), null);
        XmlSerializable.WriteXmlObject(a, geometry);
        XmlSerializable.WriteXmlObject(a, shading);
        a.WriteEndElement();
    }
    #endregion
    public string GetTag()
    {
        return tag;
    }
    public void SetTag(string a)
    {
        tag = a;
    }
    public string Name
    {
        get
        {
            return displayName;
        }
        set
        {
            displayName = value;
        }
    }
    public string GetTypeName()
    {
        return typeName;
    }
    public IList<BoneInfo> GetChildren()
    {
        return children;
    }
    public void ApplyTransform(SceneNode2 a)
    {
        // The world matrix comes from the passed node. Each geometry slot then computes and caches
        // its own matrix without using that node.
        Matrix val = a.ComputeWorldMatrix();
        worldMatrix = val;
        for (int i = 0; i < geometry.Slots.Length; i++)
        {
            Matrix val2 = geometry.Slots[i].ComputeWorldMatrix();
            geometry.Slots[i].SetCachedTransform(val2);
        }
    }
    public override bool Equals(object a)
    {
        SceneNode3 val;
        if ((object)(val = a as SceneNode3) == null)
        {
            return false;
        }
        // Two nodes are equal when name, tag, type name and child sequence match and geometry and
        // shading compare equal through their == operators.
        return val.Name == Name && val.GetTag() == GetTag() && val.GetTypeName() == GetTypeName() && XmlSerializable.SequenceEqual<BoneInfo>(val.GetChildren(), GetChildren())
        && val.geometry == geometry && val.shading == shading;
    }
    public override int GetHashCode()
    {
        // Null strings hash as empty so they match the equality above. geometry and shading must
        // be non-null.
        return (GetTag() ?? string.Empty).GetHashCode() ^ (Name ?? string.Empty).GetHashCode() ^ (GetTypeName() ?? string.Empty).GetHashCode() ^ XmlSerializable.SequenceHashCode<BoneInfo>(GetChildren())
        ^ geometry.GetHashCode() ^ shading.GetHashCode();
    }
    public static bool operator ==(SceneNode3 a, SceneNode3 c)
    {
        // Two null operands are equal. A null left operand with a non-null right one is unequal,
        // and otherwise Equals decides.
        if ((object)a != null)
        {
            return a.Equals(c);
        }
        return (object)c == null;
    }
    public static bool operator !=(SceneNode3 a, SceneNode3 c)
    {
        return !(a == c);
    }
}
/// <summary>
/// Forwards an argument, boxed in an object array, to the invoker from ResourceLoader together with
/// its resource stream and a fixed key. It then casts the result.
/// </summary>
static class DynamicInvoker2
{
    public static string ResolveString(int val)
    {
        object[] args = new object[] { val };
        // The cast throws InvalidCastException if the invoker returns anything other than a
        // string.
        return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "R('N5Yd(M-", args);
    }
    public static int ResolveInt(string a)
    {
        object[] args = new object[] { a };
        // Unboxing throws if the result is null or not an int.
        return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "D7?s_Yd(M+", args);
    }
}
/// <summary>
/// Calibrates markers from per-camera pose detection. Run handles one frame at a time, and
/// OnStarted post-processes the whole processed range using the estimated body height.
/// </summary>
sealed class SkeletonCalibration : DepthMappedRenderer
{
    /// <summary>
    /// Frame after the current one, which temporarily shares the current frame's marker arrays. It
    /// is cleared at the start of the next Run and in OnStarted.
    /// </summary>
    private evveTix.MotionCapture.Calibration.CalibrationFrame nextFrame;
    /// <summary>
    /// Indexed [frame - BeginFrame, camera, marker]. Entries stay 0 when no 3D position was mapped,
    /// and OnStarted skips those.
    /// </summary>
    private float[,,] markerCosines;
    private brideRo.SkeletonBasedBodyHeightEstimator heightEstimator = new brideRo.SkeletonBasedBodyHeightEstimator(true, 0.001,
        1.7000000476837158);
    /// <summary>
    /// Minimum joint confidence a detection needs for its marker to be used.
    /// </summary>
    private readonly float minConfidence = 0.8f;
    /// <summary>
    /// Maximum segment elevation above the XY plane, in radians (about 40 degrees).
    /// </summary>
    private readonly float maxElevation = 0.7f;
    /// <summary>
    /// referenceHeight and heightScale turn the estimated height into a radius factor in OnStarted.
    /// </summary>
    private readonly float referenceHeight = 1.75f;
    private readonly float heightScale = 1.007f;
    public SkeletonCalibration(MotionCaptureSession a)
        : base(a)
    {
    }
    protected override void OnStart()
    {
        ResetTimers();
        context.InitializeDnnTracker();
        context.KinectMarkerCalibrationStatistics = CalibrationResult.Empty;
        context.KinectSkeletonCalibrationStatistics = CalibrationReport.Instance;

        // Calibration frames are created only once and reused on later starts.
        if (context.Project.GetCalibrationFrames() == null)
        {
            context.Project.InitCalibrationFrames();
        }

        context.Project.SetHasMarkerData(true);

        nextFrame = null;
        // New float arrays are zero-filled, which is what marks "no cosine" for OnStarted.
        markerCosines = new float[context.Project.RegionOfInterest.FramesCount, GetCameraCount(), context.Project.GetMarkersPerFrame()];
    }
    protected override string Caption
    {
        get
        {
            return ResourceStrings4.GetString(-194613936);
        }
    }
    private int GetCameraCount()
    {
        return context.Project.GetCameraCount();
    }
    protected override void Run()
    {
        UpdateProgress();
        // Drops the array references the previous Run lent to the next frame, so that frame stops
        // pointing at another frame's data.
        if (nextFrame != null)
        {
            nextFrame.MarkerPositions2D = null;
            nextFrame.CameraPositions3D = null;
            nextFrame = null;
        }
        evveTix.MotionCapture.Calibration.CalibrationFrame val = context.Project.GetCalibrationFrames()[context.CurrentFrame];
        // Each processed frame gets fresh arrays sized cameras by markers per frame.
        val.MarkerPositions2D = new Vector2[context.Scene.Cameras.Count, context.Project.GetMarkersPerFrame()];
        val.CameraPositions3D = new Vector3[context.Scene.Cameras.Count, context.Project.GetMarkersPerFrame()];
        if (val.DnnPoses == null)
        {
            val.DnnPoses = new MotionCaptureSession.DnnPoseOutputContainer[GetCameraCount()];
        }
        for (int i = 0; i < GetCameraCount(); i++)
        {
            MotionCaptureSession current = context;
            int viewID = i;
            brideRo.PoseOutput output;
            current.RunPoseDetection(viewID, out output, null);
            // Markers are read only when the output, its bounding box and both poses exist and the
            // context accepts the output. Otherwise every marker of this camera is cleared.
            if (!(null == output) && !(null == output.BoundingBox)
            && !(null == output.Pose2) && !(null == output.Pose3) && context.IsValidOutput(output))
            {
                for (int j = 0; j < context.Project.GetMarkersPerFrame(); j++)
                {
                    // Both tests must pass. For example, confidence 0.85 with elevation 0.4 is
                    // kept, while confidence 0.85 with elevation 0.9 is cleared.
                    if (context.GetJointConfidence(j, output.Pose2) >= minConfidence && IsMarkerUsable(j, output.Pose3, out float num2))
                    {
                        Vector2 val2 = context.GetJointPosition2D(j, output.Pose2);
                        val.MarkerPositions2D[i, j] = val2;
                        Vector3? val3 = MapPixelToWorld(i, val2);
                        // A pixel that cannot be mapped to a world point is flagged both as
                        // misdetected and as occluded.
                        val.Misdetect[i, j] = !val3.HasValue;
                        val.Occlusion[i, j] = !val3.HasValue;
                        if (val3.HasValue)
                        {
                            // The value is stored per frame, camera and marker and later divides
                            // the ray offset in OffsetAlongRay. For example, num2 = 0.6 gives about 0.825.
                            float num3 = (float)Math.Cos(num2);
                            markerCosines[context.Project.CurrentFrame - BeginFrame, i, j] = num3;
                            val.CameraPositions3D[i, j] = val3.Value;
                        }
                        // Set per camera, so after the loop it holds the result of the last camera
                        // that passed the checks for this marker.
                        val.IsInlier[j] = val3.HasValue;
                    }
                    else
                    {
                        MotionCaptureSession.ClearMarkerSample(val, i,
                            j);
                    }
                }
                val.DnnPoses[i] = MotionCaptureSession.DnnPoseOutputContainer.FromPoseOutput(output);
                brideRo.PoseData3 val4 = new brideRo.PoseData3(brideRo.PoseModels.BodyNvar34);
                // Builds a pose for the height estimator from the joints it uses. Where a joint
                // maps to an inlier marker, the marker's 3D point is reused; otherwise the joint
                // pixel is mapped directly.
                int[] usedJointIndices = brideRo.SkeletonBasedBodyHeightEstimator.UsedJointIndices;
                foreach (int num4 in usedJointIndices)
                {
                    System.Numerics.Vector2 posPx = output.Pose2.JointPositionsPx[num4];
                    float num5 = output.Pose2.JointConfidences[num4];
                    Vector3? vector = null;
                    int markerIdxFromSmplxJoint = MotionCaptureSession.GetDepthJointIndex(num4);
                    if (markerIdxFromSmplxJoint < 0 || !val.IsInlier[markerIdxFromSmplxJoint])
                    {
                        vector = MapPixelToWorld(i, VectorConversions.ToSharpDXVector2(posPx));
                    }
                    else
                    {
                        vector = val.CameraPositions3D[i, markerIdxFromSmplxJoint];
                    }
                    if (vector.HasValue)
                    {
                        val4.JointPositionsM[num4] = VectorConversions.ToNumericsVector3(vector.Value);
                        val4.JointConfidences[num4] = num5;
                    }
                    else
                    {
                        // A joint that cannot be placed in 3D is given zero position and zero
                        // confidence.
                        val4.JointPositionsM[num4] = System.Numerics.Vector3.Zero;
                        val4.JointConfidences[num4] = 0f;
                    }
                }
                heightEstimator.RegisterPose(val4);
            }
            else
            {
                for (int j = 0; j < context.Project.GetMarkersPerFrame(); j++)
                {
                    MotionCaptureSession.ClearMarkerSample(val, i, j);
                }
            }
        }
        // A marker counts as an inlier only when at least two cameras have its Occlusion flag
        // false. With flags {false, true, false} the count reaches 2 at camera 2.
        for (int j = 0; j < context.Project.GetMarkersPerFrame(); j++)
        {
            val.IsInlier[j] = false;
            int num6 = 0;
            for (int i = 0; i < val.Occlusion.GetLength(0); i++)
            {
                if (!val.Occlusion[i, j])
                {
                    num6++;
                }
                if (num6 > 1)
                {
                    val.IsInlier[j] = true;
                    break;
                }
            }
        }
        context.Scene.SetCurrentCameraIndex(context.Scene.CurrentCameraIndex);
        // The next frame is borrowed only when it lies inside the region of interest and inside
        // the frame array.
        if (context.CurrentFrame + 1 <= context.Project.RegionOfInterest.EndFrame
        && context.CurrentFrame + 1 < context.Project.GetCalibrationFrames().Length)
        {
            nextFrame = context.Project.GetCalibrationFrames()[context.CurrentFrame + 1];
            nextFrame.MarkerPositions2D = val.MarkerPositions2D;
            nextFrame.CameraPositions3D = val.CameraPositions3D;
        }
        AdvanceFrame();
    }
    private bool IsMarkerUsable(int markerIndex, brideRo.PoseData3 pose, out float elevation)
    {
        Tuple<int, int> markerJointIdx = context.GetJointPair(markerIndex);
        System.Numerics.Vector3 val =
        pose.JointPositionsM[markerJointIdx.Item1] - pose.JointPositionsM[markerJointIdx.Item2];
        if (NaNChecks.IsNaN(val))
        {
            // A NaN segment rejects the marker. elevation is still assigned because it is an out
            // parameter.
            elevation = 1f;
            return false;
        }
        val = GeometryExtensions.Normalized(val);
        // asin of the unit vector's Z component gives its angle above the XY plane. For Z = 0.5
        // that is 0.524, which passes; for Z = 0.7 it is 0.775, which fails. Segments pointing
        // downward always pass.
        elevation = (float)Math.Asin(System.Numerics.Vector3.Dot(val, System.Numerics.Vector3.UnitZ));
        return elevation < maxElevation;
    }
    protected override void OnStarted()
    {
        if (nextFrame != null)
        {
            nextFrame.MarkerPositions2D = null;
            nextFrame.CameraPositions3D = null;
            nextFrame = null;
        }
        context.AutoSaveProject();
        base.OnStarted();
        context.Scene.SetCurrentCameraIndex(context.Scene.CurrentCameraIndex);
        // Without a height estimate the scale is 1. An estimate of 1.6 gives 1.6 * 1.007 / 1.75 ≈
        // 0.921.
        float num = heightEstimator.HeightEstimation.HasValue
            ? (float)heightEstimator.HeightEstimation.Value * heightScale / referenceHeight
            : 1f;
        for (int j = BeginFrame; j <= context.Project.CurrentFrame; j++)
        {
            evveTix.MotionCapture.Calibration.CalibrationFrame val = context.Project.GetCalibrationFrames()[j];
            for (int i = 0; i < context.Project.GetMarkersPerFrame(); i++)
            {
                // Radius of this marker: its joint weight times the height scale.
                float num2 = context.GetJointWeight(i) * num;
                for (int k = 0; k < GetCameraCount(); k++)
                {
                    // A zero cosine means no position was stored for this frame, camera and
                    // marker, so the position is left as it is.
                    if (markerCosines[j - BeginFrame, k, i] > 0f)
                        val.CameraPositions3D[k, i] = OffsetAlongRay(k, val.CameraPositions3D[k, i], num2, markerCosines[j - BeginFrame, k, i]);
                }
            }
        }
    }
    private Vector3 OffsetAlongRay(int camera, Vector3 position, float radius, float cosine)
    {
        Vector3 val = position;
        val.Normalize();
        // Moves the point away from the origin along its own direction by radius / cosine. For
        // example (0,0,2) with radius 0.05 and cosine 0.5 becomes (0,0,2.1).
        return position + val * radius / cosine;
    }
    protected override float AverageAround(Rectangle area, out int count)
    {
        float num = 0f;
        int num2 = 0;
        // Averages Z over mapped pixels whose W is positive, indexed row-major by
        // PrimaryCamera.Width, with Bottom and Right exclusive. Z values 1.0, 1.2 and 1.4 give 1.2
        // with count 3; an area with no valid pixel gives 0 and count 0.
        for (int i = area.Top; i < area.Bottom; i++)
        {
            for (int j = area.Left; j < area.Right; j++)
            {
                Vector4 val = MappedPixels[j + i * PrimaryCamera.Width];
                if (val.W > 0f)
                {
                    ++num2;
                    num += val.Z;
                }
            }
        }
        if (num2 > 0)
        {
            num /= num2;
        }
        count = num2;
        return num;
    }
}
/// <summary>
/// Stores marker, skeleton and height statistics with a first frame and sample count, plus extra
/// keyed data handled by a shared KeyedSerializer.
/// </summary>
sealed class CalibrationResult2
{
    private cytaRia.StatisticalValue markerStatistics;
    private cytaRia.StatisticalValue skeletonStatistics;
    private cytaRia.StatisticalValue heightStatistics;
    private int firstFrame;
    private int sampleCount;
    /// <summary>
    /// One serializer instance is created in the static constructor and used by every instance.
    /// </summary>
    private static readonly KeyedSerializer<CalibrationResult2> serializer;
    static CalibrationResult2()
    {
        serializer = new KeyedSerializer<CalibrationResult2>();
    }
    public cytaRia.StatisticalValue GetMarkerStatistics()
    {
        return markerStatistics;
    }
    public void SetMarkerStatistics(cytaRia.StatisticalValue a)
    {
        markerStatistics = a;
    }
    public cytaRia.StatisticalValue GetSkeletonStatistics()
    {
        return skeletonStatistics;
    }
    public void SetSkeletonStatistics(cytaRia.StatisticalValue a)
    {
        skeletonStatistics = a;
    }
    public cytaRia.StatisticalValue GetHeightStatistics()
    {
        return heightStatistics;
    }
    public void SetHeightStatistics(cytaRia.StatisticalValue a)
    {
        heightStatistics = a;
    }
    public int GetFirstFrame()
    {
        return firstFrame;
    }
    public void SetFirstFrame(int a)
    {
        firstFrame = a;
    }
    public int GetSampleCount()
    {
        return sampleCount;
    }
    public void SetSampleCount(int a)
    {
        sampleCount = a;
    }
    public byte[] Serialize()
    {
        // The write order here must match the read order in Deserialize: three statistics, two
        // ints, then the keyed data.
        BinaryWriter val = cytaRia.MemoryStreamBag.AquireWriter();
        BinaryExtensions.WriteStatisticalValue(val, markerStatistics);
        BinaryExtensions.WriteStatisticalValue(val, skeletonStatistics);
        BinaryExtensions.WriteStatisticalValue(val, heightStatistics);
        val.Write(firstFrame);
        val.Write(sampleCount);
        serializer.Serialize(this, val);
        return cytaRia.MemoryStreamBag.Release(val);
    }
    public void Deserialize(byte[] a)
    {
        using (MemoryStream val = new MemoryStream(a))
        {
            // leaveOpen is true, so disposing the reader leaves the stream open, and the using
            // block closes it.
            BinaryReader val2 = new BinaryReader(val, cytaRia.MemoryStreamBag.DefaultEncoding, true);
            try
            {
                markerStatistics = BinaryExtensions.ReadStatisticalValue(val2);
                skeletonStatistics = BinaryExtensions.ReadStatisticalValue(val2);
                heightStatistics = BinaryExtensions.ReadStatisticalValue(val2);
                firstFrame = val2.ReadInt32();
                sampleCount = val2.ReadInt32();
                // The keyed data is read last, after the fixed fields.
                serializer.Deserialize(this, val2);
            }
            finally
            {
                ((IDisposable)val2).Dispose();
            }
        }
    }
    public override bool Equals(object other)
    {
        CalibrationResult2 val;
        if ((val = other as CalibrationResult2) == null)
        {
            return false;
        }
        // Equality needs every field to match and the serializer to report the keyed data equal.
        return markerStatistics == val.markerStatistics && skeletonStatistics == val.skeletonStatistics && heightStatistics == val.heightStatistics && firstFrame == val.firstFrame
        && sampleCount == val.sampleCount && serializer.AreEqual(this, val);
    }
    public override int GetHashCode()
    {
        // XORs the hashes of every compared field with the serializer's hash, so equal objects
        // hash alike.
        return markerStatistics.GetHashCode() ^ skeletonStatistics.GetHashCode() ^ heightStatistics.GetHashCode() ^ firstFrame ^ sampleCount ^ serializer.ComputeHash(this);
    }
}
