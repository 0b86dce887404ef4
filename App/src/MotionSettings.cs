/*
 * Contains three separate pieces of motion-capture code. A per-camera marker calibration pass
 * finds a tinted marker in each secondary video texture on every frame. It maps that marker to a
 * world point and records the 2D and 3D positions and detection flags in the project's calibration
 * frame for the current frame. A settings holder records the motion source, the motion types, the
 * Euler order and a character, and it measures labelled segments on the character's left side and
 * centre line. A three-parameter objective turns the chest of a pose so that the shoulders land
 * near target points, and a simplex optimizer minimizes it and writes the result back into the
 * caller's pose.
 */
using App.Views;
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using evveTix.Optimization;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Runs one pass over the video frames with one screen-effect renderer per scene camera and one
/// shared image tracker. OnStart must run before Run, because Run reads the background textures and
/// calibration frames that OnStart sets up.
/// </summary>
internal sealed class MarkerCalibrator : DepthMappedRenderer
{
    #region Private Fields
    /// <summary>
    /// Holds one renderer per camera. The array index is used as the camera index in the secondary
    /// video textures, the background textures and every per-camera row of the calibration frame.
    /// </summary>
    private readonly ScreenEffectRenderer[] imageMarkers;
    /// <summary>
    /// Shared across all cameras; it receives the marker colour and maps each marker position from
    /// display space to video space.
    /// </summary>
    private readonly ImageTracker calibrationMarker;
    private readonly string helpText;
    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// One marker pass per camera; the help text is the pass label shown with the step title.
    /// </summary>
    public MarkerCalibrator(MotionCaptureSession session, string helpText) : base(session)
    {
        this.helpText = helpText;
        // The length equals the scene's camera count at construction. With zero cameras the array
        // is empty, and the MarkerColor getter's First() then throws InvalidOperationException.
        imageMarkers = Enumerable.Range(0, session.Scene.Cameras.Count).Select(i => new ScreenEffectRenderer()).ToArray();
        calibrationMarker = new ImageTracker();
    }

    /// <summary>
    /// Gets and sets the color of the image markers.
    /// </summary>
    /// <value>
    /// The color of the image markers.
    /// </value>
    public Color MarkerColor
    {
        get
        {
            // Reads only the first renderer's tint; this is representative because the setter
            // gives every renderer the same colour.
            return this.imageMarkers.First().GetTint();
        }

        set
        {
            // The tracker gets the colour as well as the renderers, so detection and display stay
            // in step.
            this.calibrationMarker.SetMarkerColor(value);

            foreach (var marker in this.imageMarkers)
            {
                marker.SetTint(value);
            }
        }
    }

    #endregion

    #region Methods

    protected override string Caption
    {
        get
        {
            // Appends a fixed resource string to the pass label supplied at construction.
            return helpText + ResourceStrings4.GetString(-194613843);
        }
    }

    protected override void OnStart()
    {
        ResetTimers();

        for (int i = 0; i < imageMarkers.Length; i++)
        {
            // Expects at least as many background textures as markers; the explicit cast throws
            // InvalidCastException if an entry is not a Texture2D.
            var texture = context.GetVideoPlayer().SecondaryCalibrationBackgroundTextures[i];

            imageMarkers[i].SetSourceTexture((Texture2D)texture);
        }

        // Creates the calibration frames only when none exist, so data from an earlier pass is
        // kept rather than replaced.
        if (null == context.Project.GetCalibrationFrames())
        {
            context.Project.InitCalibrationFrames();
        }
        context.Project.SetHasMarkerData(true);
    }

    protected override void Run()
    {
        UpdateProgress();

        // Takes the frame entry at the current frame index; it needs the frames created in
        // OnStart.
        var calibFrame = context.Project.GetCalibrationFrames()[context.CurrentFrame];
        // Allocates fresh arrays on every call, so any earlier data for this frame is discarded.
        // The shape is [cameras, 1], which means one marker per camera.
        calibFrame.MarkerPositions2D = new Vector2[imageMarkers.Length, 1];
        calibFrame.CameraPositions3D = new Vector3[imageMarkers.Length, 1];
        calibFrame.Misdetect = new bool[imageMarkers.Length, 1];
        calibFrame.Occlusion = new bool[imageMarkers.Length, 1];

        for (int i = 0; i < imageMarkers.Length; i++)
        {
            Texture2DBase videoTexture = context.GetVideoPlayer().SecondaryVideoTextures[i];

            Vector2 position = imageMarkers[i].Process(videoTexture);
            // Process returns the marker in display coordinates, and the tracker converts it to
            // pixel coordinates of that camera's video texture, which MapPixelToWorld then takes.
            position = calibrationMarker.MapDisplayToVideo(videoTexture, position);
            calibFrame.MarkerPositions2D[i, 0] = position;

            // Null means no world point was found for that pixel. Both flags are then set, and
            // CameraPositions3D keeps the default zero vector for that camera.
            Vector3? position3D = MapPixelToWorld(i, position);
            calibFrame.Misdetect[i, 0] = !position3D.HasValue;
            calibFrame.Occlusion[i, 0] = !position3D.HasValue;

            if (position3D.HasValue)
            {
                calibFrame.CameraPositions3D[i, 0] = position3D.Value;
            }
        }

        // IsInlier is not reallocated here, so the frame must already hold an array of at least
        // one element. It becomes true only when two or more cameras see the marker.
        calibFrame.IsInlier[0] = false;
        int trueCount = 0;
        for (int i = 0; i < calibFrame.Occlusion.GetLength(0); i++)
        {
            if (!calibFrame.Occlusion[i, 0])
                trueCount++;
            // The check follows the increment so the loop stops at the second visible camera. For
            // occlusion [false, true, false] the count is 1 after camera 0, still 1 after camera
            // 1, and 2 after camera 2, which gives true.
            if (trueCount > 1)
            {
                calibFrame.IsInlier[0] = true;
                break;
            }
        }

        // Presents the current frame before moving on, so the display matches the data just
        // stored.
        context.Scene.DrawAndPresent();
        AdvanceFrame();
    }

    protected override void OnStarted()
    {
        // The base handling runs first; then the project is auto-saved, the scene redrawn, and the
        // tracker and every marker renderer disposed.
        base.OnStarted();

        context.AutoSaveProject();
        context.Scene.DrawAndPresent();
        this.calibrationMarker.Dispose();
        foreach (var marker in this.imageMarkers)
        {
            marker.Dispose();
        }
    }

    public override void Stop()
    {
        base.Stop();

        // Once the base has stopped, both statistics are replaced with their empty or default
        // instances.
        context.KinectMarkerCalibrationStatistics = CalibrationResult.Empty;
        context.KinectSkeletonCalibrationStatistics = CalibrationReport.Instance;
    }

    /// <summary>
    /// Returns the largest Z among pixels in roi whose W is above zero, and counts those pixels. If
    /// none qualify it returns float.MinValue with a count of 0.
    /// </summary>
    protected override float AverageAround(Rectangle roi, out int totalPixelCount)
    {
        float result = float.MinValue;

        totalPixelCount = 0;
        for (int y = roi.Top; y < roi.Bottom; y++)
        {
            for (int x = roi.Left; x < roi.Right; x++)
            {
                // MappedPixels is read row-major with the primary camera's width as the stride, so
                // roi must lie inside that image. For roi 2x1 with W values 1 and 0 and Z values
                // 0.5 and 0.9, the result is 0.5 and the count is 1.
                var v = MappedPixels[x + y * PrimaryCamera.Width];
                if (0 < v.W)
                {
                    totalPixelCount++;
                    if (v.Z > result)
                    {
                        result = v.Z;
                    }
                }
            }
        }

        return result;
    }
    #endregion
}

#region Public Types
/// <summary>Motion settings of a character.</summary>
public sealed class MotionSettings
{
    #region Private Fields

    /// <summary>
    /// Stays null for clipboard settings; it holds the full path for file sources.
    /// </summary>
    private string name;
    private SourceKind sourceKind;
    private MotionMetricsExtractor.LinearMotionType linearMotionType;
    private MotionMetricsExtractor.RotationType rotationType;
    private EulerOrder eulerCoordinateSystem;

    #endregion

    #region Public Nested Types

    /// <summary>Length of a skeleton segment.</summary>
    public struct BoneSegment
    {
        /// <summary>
        /// The label comes from a resource string per segment.
        /// </summary>
        public string Label;
        /// <summary>
        /// The length of one joint offset vector; for the finger it is the length of a sum of
        /// offsets.
        /// </summary>
        public float Length;
        /// <summary>
        /// Copied from the bone above the measured joint, and left at 0 for upper arm, toes tip,
        /// neck and middle spine.
        /// </summary>
        public float Influence;
        /// <summary>
        /// Set only for the pelvis and clavicle segments, as the distance between the left and
        /// right offsets; it stays 0 elsewhere.
        /// </summary>
        public float SpanLength;
    }

    /// <summary>Source of the settings.</summary>
    public enum SourceKind
    {
        /// <summary>MAT File</summary>
        Mat = 0,

        /// <summary>TSV File</summary>
        Tsv = 1,

        /// <summary>Internal CLIPBOARD</summary>
        Clipboard = 2
    }

    #endregion

    #region Public Properties

    /// <summary>Character Information.</summary>
    public Character3D Character3D;

    /// <summary>Euler coordinate system.</summary>
    /// <value>The euler coordinate system.</value>
    public EulerOrder EulerCoordinateSystem
    {
        get
        {
            return this.eulerCoordinateSystem;
        }

        private set
        {
            this.eulerCoordinateSystem = value;
        }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>Initializes a new instance of the <see cref="MotionSettings" /> class to
    /// the clipboard.</summary>
    /// <param name="sourceKind">Kind of the source.</param>
    /// <param name="linearMotionType">Type of the linear motion.</param>
    /// <param name="rotationType">Type of the rotation.</param>
    /// <param name="eulerCoordinateSystem">The euler coordinate system.</param>
    /// <param name="characterInformation">The character information.</param>
    /// <exception cref="System.ArgumentException">Thrown when the source is not the clipboard.</exception>
    public MotionSettings(SourceKind sourceKind, MotionMetricsExtractor.LinearMotionType linearMotionType, MotionMetricsExtractor.RotationType rotationType, EulerOrder eulerCoordinateSystem, Character3D characterInformation)
    {
        // This constructor accepts only Clipboard and leaves the name null.
        if (sourceKind != SourceKind.Clipboard)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194553209) + sourceKind.ToString());
        }

        this.SetName(null);
        this.InternalSet(sourceKind, linearMotionType, rotationType, eulerCoordinateSystem, characterInformation);
    }

    /// <summary>Initializes a new instance of the <see cref="MotionSettings" /> class to
    /// a disk file.</summary>
    /// <param name="sourceKind">Kind of the source.</param>
    /// <param name="name">Animation name (full path).</param>
    /// <param name="linearMotionType">Type of the linear motion.</param>
    /// <param name="rotationType">Type of the rotation.</param>
    /// <param name="eulerCoordinateSystem">The euler coordinate system.</param>
    /// <param name="characterInformation">The character information.</param>
    /// <exception cref="System.ArgumentException">Thrown when the source is the clipboard and name is not null, or when name is null.</exception>
    public MotionSettings(SourceKind sourceKind, string name, MotionMetricsExtractor.LinearMotionType linearMotionType, MotionMetricsExtractor.RotationType rotationType, EulerOrder eulerCoordinateSystem, Character3D characterInformation)
    {
        // With Clipboard every call to this constructor throws: a non-null name fails this check
        // and a null name fails the next. Clipboard settings can therefore only come from the
        // other constructor.
        if (sourceKind == SourceKind.Clipboard && name != null)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194553143) + sourceKind.ToString());
        }

        if (name == null)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194553209) + sourceKind.ToString());
        }

        // Both constructors set the name first and then share InternalSet for the remaining state.
        this.SetName(name);
        this.InternalSet(sourceKind, linearMotionType, rotationType, eulerCoordinateSystem, characterInformation);
    }

    /// <summary>
    /// Gathers the lengths of the skeleton segments.
    /// </summary>
    /// <returns>Collected list of segments.</returns>
    public IEnumerable<BoneSegment> GetBoneSegments()
    {
        // Returns exactly fourteen segments in a fixed order, pelvis first and finger last. Each
        // one reads Character3D, so a null character throws here.
        var measurements = new List<BoneSegment>();
        measurements.Add(this.GetSegment_PelvisWidth());
        measurements.Add(this.GetSegment_MiddleSpineLength());
        measurements.Add(this.GetSegment_ChestLength());
        measurements.Add(this.GetSegment_ClavicleWidth());
        measurements.Add(this.GetSegment_NeckLength());
        measurements.Add(this.GetSegment_HeadLength());
        measurements.Add(this.GetSegment_ShinLength());
        measurements.Add(this.GetSegment_FootLength());
        measurements.Add(this.GetSegment_ToesLength());
        measurements.Add(this.GetSegment_ToesTipLength());
        measurements.Add(this.GetSegment_UpperArmLength());
        measurements.Add(this.GetSegment_ForearmLength());
        measurements.Add(this.GetSegment_HandLength());
        measurements.Add(this.GetSegment_FingerLength());

        return measurements;
    }

    private BoneSegment GetSegment_ForearmLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194553089);

        // Length comes from the joint's own offset and influence from its parent joint; the other
        // segment methods use this same pairing.
        t.Length = this.Character3D.LForearm.Offset.Length();
        t.Influence = this.Character3D.LShoulder.Influence;

        return t;
    }

    private BoneSegment GetSegment_UpperArmLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554610);

        t.Length = this.Character3D.LShoulder.Offset.Length();

        return t;
    }

    private BoneSegment GetSegment_HandLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554595);

        t.Length = this.Character3D.LHand.Offset.Length();
        t.Influence = this.Character3D.LForearm.Influence;

        return t;
    }

    private BoneSegment GetSegment_FingerLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554580);

        // Finger length is the length of the summed offsets along three joints of one child chain
        // of the left hand; it needs LHand to have at least two children.
        t.Length = (this.Character3D.LHand.Children[1].Offset + this.Character3D.LHand.Children[1].Children[0].Offset + this.Character3D.LHand.Children[1].Children[0].Children[0].Offset).Length();
        // Unlike the other segments, influence here comes from the bone whose children are
        // measured, not from a parent.
        t.Influence = this.Character3D.LHand.Influence;

        return t;
    }

    private BoneSegment GetSegment_ShinLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554585);

        t.Length = this.Character3D.LShin.Offset.Length();
        t.Influence = this.Character3D.LThigh.Influence;

        return t;
    }

    private BoneSegment GetSegment_FootLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554570);

        t.Length = this.Character3D.LFoot.Offset.Length();
        t.Influence = this.Character3D.LShin.Influence;

        return t;
    }

    private BoneSegment GetSegment_ToesLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194558339);

        t.Length = this.Character3D.LToe.Offset.Length();
        t.Influence = this.Character3D.LFoot.Influence;

        return t;
    }

    private BoneSegment GetSegment_ToesTipLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554555);

        // Needs LToe to have at least one child.
        t.Length = this.Character3D.LToe.Children[0].Offset.Length();

        return t;
    }

    private BoneSegment GetSegment_HeadLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554529);

        // Measures Head's first child, so Head must have at least one child; the neck segment uses
        // Head's own offset.
        t.Length = this.Character3D.Head.Children[0].Offset.Length();
        t.Influence = this.Character3D.Head.Influence;

        return t;
    }

    private BoneSegment GetSegment_NeckLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554518);

        t.Length = this.Character3D.Head.Offset.Length();
        return t;
    }

    private BoneSegment GetSegment_ClavicleWidth()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554523);

        // The width is the distance between the two clavicle offsets: for (0.2,0,0) and (-0.2,0,0)
        // it is 0.4.
        var minusZ = this.Character3D.LClavicle.Offset - this.Character3D.RClavicle.Offset;
        t.SpanLength = minusZ.Length();

        t.Length = this.Character3D.Neck.Offset.Length();
        t.Influence = this.Character3D.Chest.Influence;
        return t;
    }

    private BoneSegment GetSegment_PelvisWidth()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554511);

        // The same width rule as the clavicles, applied to the two thigh offsets; Length measures
        // the lower spine instead.
        var minusZ = this.Character3D.LThigh.Offset - this.Character3D.RThigh.Offset;
        t.SpanLength = minusZ.Length();

        t.Length = this.Character3D.LowerSpine.Offset.Length();
        t.Influence = this.Character3D.Root.Influence;
        return t;
    }

    private BoneSegment GetSegment_ChestLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554485);

        t.Length = this.Character3D.Chest.Offset.Length();
        t.Influence = this.Character3D.MiddleSpine.Influence;
        return t;
    }

    private BoneSegment GetSegment_MiddleSpineLength()
    {
        BoneSegment t = new BoneSegment();
        t.Label = ResourceStrings4.GetString(-194554467);

        t.Length = this.Character3D.MiddleSpine.Offset.Length();
        return t;
    }

    ///<summary>For internal use only.</summary>
    public string GetName()
    {
        return this.name;
    }

    /// <summary>For internal use only.</summary>
    private void SetName(string name)
    {
        this.name = name;
    }

    /// <summary>For internal use only.</summary>
    public SourceKind GetSourceKind()
    {
        return this.sourceKind;
    }

    /// <summary>For internal use only.</summary>
    private void SetSourceKind(SourceKind sourceKind)
    {
        this.sourceKind = sourceKind;
    }

    /// <summary>For internal use only.</summary>
    public MotionMetricsExtractor.LinearMotionType GetLinearMotionType()
    {
        return this.linearMotionType;
    }

    /// <summary>For internal use only.</summary>
    private void SetLinearMotionType(MotionMetricsExtractor.LinearMotionType linearMotionType)
    {
        this.linearMotionType = linearMotionType;
    }

    /// <summary>For internal use only.</summary>
    public MotionMetricsExtractor.RotationType GetRotationType()
    {
        return this.rotationType;
    }

    /// <summary>For internal use only.</summary>
    private void SetRotationType(MotionMetricsExtractor.RotationType rotationType)
    {
        this.rotationType = rotationType;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Stores the source and motion settings through their private setters; EulerCoordinateSystem
    /// uses its private property setter.
    /// </summary>
    private void InternalSet(SourceKind sourceKind, MotionMetricsExtractor.LinearMotionType linearMotionType, MotionMetricsExtractor.RotationType rotationType, EulerOrder eulerCoordinateSystem, Character3D characterInformation)
    {
        this.SetSourceKind(sourceKind);
        this.SetLinearMotionType(linearMotionType);
        this.SetRotationType(rotationType);
        this.EulerCoordinateSystem = eulerCoordinateSystem;
        this.Character3D = characterInformation;
    }

    #endregion
}

#endregion

/// <summary>
/// Optimization objective over three Euler angles in degrees applied to the chest. Its error is the
/// summed squared distance of both shoulders from their targets.
/// </summary>
internal sealed class PoseFitObjective2 : ObjectiveFunction
{
    #region Private Fields
    private readonly int dimension;
    private Character3D Character;
    private Pose3D workingPose;
    private Matrix[] workingAbsolutePose;
    private Pose3D basePose;
    private Matrix[] baseAbsolutePose;
    private Vector3[] targetPositions;
    #endregion

    #region Public Constructors

    /// <summary>Initializes a new instance of the
    /// <see cref="PoseFitObjective2" /> class.</summary>
    /// <param name="character">The character.</param>
    /// <param name="hipShoulderBoneMap">The hip shoulder bone map.</param>
    /// <param name="hipShoulder3DPositions">The hip shoulder 3D positions.</param>
    /// <param name="initialPose">The initial pose.</param>
    public PoseFitObjective2(Character3D character, Dictionary<Bone3D, Bone3D> hipShoulderBoneMap, Vector3[] hipShoulder3DPositions, Pose3D initialPose)
        : base()
    {
        // Works on the character of the mapped root bone, not on the character passed in. The
        // lines below clear that character's MiddleSpine and point its chest, clavicle and
        // shoulder members at the mapped bones.
        this.Character = hipShoulderBoneMap[character.Root].Character;

        this.Character.MiddleSpine = null;

        // There is one parameter for each rotation axis (X, Y and Z) of the chest.
        this.dimension = 3; // For chest

        this.Character.Chest = hipShoulderBoneMap[character.Chest];

        this.Character.LClavicle = hipShoulderBoneMap[character.LClavicle];
        this.Character.RClavicle = hipShoulderBoneMap[character.RClavicle];

        this.Character.LShoulder = hipShoulderBoneMap[character.LShoulder];
        this.Character.RShoulder = hipShoulderBoneMap[character.RShoulder];

        // Parameters start at zero, which means no extra rotation on top of the base pose.
        this.SetParameters(new double[this.GetParameterCount()]);

        // The base pose is a clone taken once and is the fixed reference for every evaluation; the
        // working pose is a second clone that is overwritten on each call.
        this.basePose = initialPose.Clone();
        this.targetPositions = hipShoulder3DPositions;
        this.baseAbsolutePose = this.Character.ToAbsolutePose(this.basePose);

        this.workingPose = initialPose.Clone();
        this.workingAbsolutePose = this.Character.ToAbsolutePose(this.workingPose);
    }

    #endregion

    #region Public Properties

    /// <summary>Length of parameters.</summary>
    /// <value>The size of variables.</value>
    public override int GetParameterCount()
    {
        return this.dimension;
    }

    /// <summary>Gets a value indicating whether this instance has a gradient.</summary>
    /// <value><c>true</c> if this instance has a gradient; otherwise, <c>false</c>.</value>
    public override bool IsValid()
    {
        return false;
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>Evaluates the parameter.</summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>Result value.</returns>
    public override double ComputeError(double[] parameter)
    {
        // Only the chest rotation of the working pose changes; every other joint keeps its value
        // from the initial pose.
        this.ApplyAngles(parameter, this.workingPose);
        return this.Evaluate(this.workingPose);
    }

    /// <summary>Converts the specified parameter to pose.</summary>
    /// <param name="parameter">The parameter.</param>
    /// <param name="linkedPose">The linked pose.</param>
    public void ApplyAngles(double[] parameter, Pose3D linkedPose)
    {
        float weight = 1.0f;
        EulerAngles123 eulerAngles = default(EulerAngles123);
        // Weight is 1, so the raw parameters are used as degrees: (10,0,0) becomes a 10 degree
        // turn about X.
        eulerAngles.RXDegrees += weight * (float)parameter[0];
        eulerAngles.RYDegrees += weight * (float)parameter[1];
        eulerAngles.RZDegrees += weight * (float)parameter[2];

        // The offset is always composed with the base pose's chest rotation, never with the
        // previous result, so repeated calls do not accumulate.
        linkedPose.Rotations[this.Character.Chest.GetDepth()] = eulerAngles.ToQuaternion() * this.basePose.Rotations[this.Character.Chest.GetDepth()];
    }

    /// <summary>Converts the current parameter to target pose.</summary>
    public void ApplyCurrentAngles(Pose3D linkedPose)
    {
        this.ApplyAngles(this.GetParameters(), linkedPose);
    }

    #endregion

    #region Methods
    private double Evaluate(Pose3D pose3D)
    {
        var result = 0.0;

        var transform = this.Character.LShoulder.GetAbsoluteTransform(pose3D);
        // Targets are indexed by bone depth, so the array must reach both shoulders' depths. An
        // error of (0.1,0,0) on the left and (0,0.2,0) on the right gives 0.01 + 0.04 = 0.05.
        var error = transform.TranslationVector - this.targetPositions[this.Character.LShoulder.GetDepth()];
        result += error.LengthSquared();

        transform = this.Character.RShoulder.GetAbsoluteTransform(pose3D);
        error = transform.TranslationVector - this.targetPositions[this.Character.RShoulder.GetDepth()];
        result += error.LengthSquared();

        return result;
    }
    #endregion


    #region Public Methods and Operators

    /// <summary>Fits the chest rotation of the pose to the shoulder positions.</summary>
    /// <param name="character">The character.</param>
    /// <param name="hipShoulderBoneMap">The hip shoulder bone map.</param>
    /// <param name="hipShoulder3DPositions">The hip shoulder 3D positions.</param>
    /// <param name="initialPose">The initial pose.</param>
    public static void FitPose(Character3D character, Dictionary<Bone3D, Bone3D> hipShoulderBoneMap, Vector3[] hipShoulder3DPositions, Pose3D initialPose)
    {
        // Does nothing, without throwing, unless all six bones are present as keys in the map.
        if (hipShoulderBoneMap.ContainsKey(character.Root) && hipShoulderBoneMap.ContainsKey(character.Chest) && hipShoulderBoneMap.ContainsKey(character.LClavicle) && hipShoulderBoneMap.ContainsKey(character.RClavicle) && hipShoulderBoneMap.ContainsKey(character.LShoulder) && hipShoulderBoneMap.ContainsKey(character.RShoulder))
        {
            PoseFitObjective2 chestFitting = new PoseFitObjective2(character, hipShoulderBoneMap, hipShoulder3DPositions, initialPose);
            SimplexOptimizer2 optimizer = new SimplexOptimizer2(chestFitting, 130);

            // The search starts at zero angles, which is the base chest rotation.
            var zero = new DoubleVector(chestFitting.GetParameterCount(), 0d);
            // The value 3 is in the same degree units as the parameters.
            optimizer.SetMinimumStep(3d);
            optimizer.Minimize(zero);
            // Writes the chest rotation from the objective's current parameters into initialPose,
            // changing the caller's pose in place. Because the base was cloned before the fit, the
            // result is base rotation plus fitted offset.
            chestFitting.ApplyCurrentAngles(initialPose);
        }
    }
    #endregion
}
