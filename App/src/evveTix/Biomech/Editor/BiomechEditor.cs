/*
 * Holds the settings for exporting motion-capture data for biomechanics (bone metrics and depth
 * point clouds) and raises property-change notifications so a view can bind to them. The bone list
 * is built by walking every character's skeleton in parallel, so each export item groups the same
 * bone across all characters. Hand bones are added collapsed, and their finger items are inserted
 * or removed when the hand is expanded or collapsed. Settings move through BiomechExportSettings
 * to the registry, an ASCII XML file or a string. The batch methods read that string back from the
 * session path, strip a trailing option marker and re-run the export. The metric and export work
 * itself is handed to the ResourceLoader invoker together with this editor instance.
 */
using App.Views;
using cytaRia;
using evveTix.CharacterAnimation;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace evveTix.Biomech.Editor
{

    /// <summary>
    /// Sealed view-model for the export dialog; every instance is bound to one
    /// MotionCaptureSession, which is given at construction and cannot be null.
    /// </summary>
    public sealed class BiomechEditor : INotifyPropertyChanged
    {
        #region Manager components and facilities

        /// <summary>
        /// Set only by the constructor after a null check, so members that read it do not guard
        /// against null, except ExportBoneDataToClipboardAvailable.
        /// </summary>
        public MotionCaptureSession MocapContext { get; private set; }

        #endregion


        #region Op and Pt and Vel and Acc and Eu and Av and Aa and Qua and Rm Availability and Selection

        // List of bones to be included in export
        public ObservableCollection<BonesExportProfileItem> BonesExportMap { get; set; }

        // List of depth cameras to be included in export
        public ObservableCollection<DepthCameraProfileItem> DepthCamerasExportMap { get; set; }

        public bool BonesExpanded
        {
            get { return bonesExpanded; }
            // Each setter in this region stores the value and raises PropertyChanged even when the
            // value is unchanged, so bindings refresh on every assignment.
            set { bonesExpanded = value; NotifyPropertyChanged(BonesExpandedPropName); }
        }
        private bool bonesExpanded = false;

        public bool CoordinatesExpanded
        {
            get { return coordinatesExpanded; }
            set { coordinatesExpanded = value; NotifyPropertyChanged(CoordinatesExpandedPropName); }
        }
        private bool coordinatesExpanded = true;

        // There are no 'CoordinatesAvailable' and 'VelocitiesAvailable' properties as they are 
        // always available
        public bool CoordinatesSelected
        {
            get { return coordinatesSelected; }
            set { coordinatesSelected = value; NotifyPropertyChanged(CoordinatesSelectedPropName); }
        }
        /// <summary>
        /// The field initializers match the values the constructor assigns again through the
        /// setters.
        /// </summary>
        private bool coordinatesSelected = true;

        public bool VelocitiesSelected
        {
            get { return velocitiesSelected; }
            set { velocitiesSelected = value; NotifyPropertyChanged(VelocitiesSelectedPropName); }
        }
        private bool velocitiesSelected = false;

        public bool AccelerationsSelected
        {
            get { return accelerationsSelected; }
            set { accelerationsSelected = value; NotifyPropertyChanged(AccelerationsSelectedPropName); }
        }
        private bool accelerationsSelected = false;

        public bool AnglesExpanded
        {
            get { return anglesExpanded; }
            set { anglesExpanded = value; NotifyPropertyChanged(AnglesExpandedPropName); }
        }
        private bool anglesExpanded = false;

        // There are no 'EulerAnglesAvailable' and 'AngularVelocitiesAvailable', 'QuaternionAvailable'
        // properties as they are always available
        public bool EulerAnglesSelected
        {
            get { return eulerAnglesSelected; }
            set { eulerAnglesSelected = value; NotifyPropertyChanged(EulerAnglesSelectedPropName); }
        }
        private bool eulerAnglesSelected = false;

        public bool AngularVelocitiesSelected
        {
            get { return angularVelocitiesSelected; }
            set { angularVelocitiesSelected = value; NotifyPropertyChanged(AngularVelocitiesSelectedPropName); }
        }
        private bool angularVelocitiesSelected = false;

        public bool AngularAccelerationsSelected
        {
            get { return angularAccelerationsSelected; }
            set { angularAccelerationsSelected = value; NotifyPropertyChanged(AngularAccelerationsSelectedPropName); }
        }
        private bool angularAccelerationsSelected = false;

        public bool QuaternionsSelected
        {
            get { return quaternionsSelected; }
            set { quaternionsSelected = value; NotifyPropertyChanged(QuaternionsSelectedPropName); }
        }
        private bool quaternionsSelected = false;

        public bool RotationMatricesSelected
        {
            get { return rotationMatricesSelected; }
            set { rotationMatricesSelected = value; NotifyPropertyChanged(RotationMatricesSelectedPropName); }
        }
        private bool rotationMatricesSelected = false;

        public bool PointCloudExpanded
        {
            get { return pointCloudExpanded; }
            set { pointCloudExpanded = value; NotifyPropertyChanged(PointCloudExpandedPropName); }
        }
        private bool pointCloudExpanded = false;

        public bool PointCloudSubtractBackgroundSelected
        {
            get { return pointCloudSubtractBackgroundSelected; }
            set 
            { 
                // Toggling background subtraction also raises a notification for the threshold, so
                // anything bound to the threshold is re-read whenever the toggle changes.
                pointCloudSubtractBackgroundSelected = value;
                NotifyPropertyChanged(PointCloudSubtractBackgroundSelectedPropName);
                NotifyPropertyChanged(PointCloudSubtractBackgroundThresholdPropName);
            }
        }
        private bool pointCloudSubtractBackgroundSelected = true;

        public double PointCloudSubtractBackgroundThreshold
        {
            get { return pointCloudSubtractBackgroundThreshold; }
            set { pointCloudSubtractBackgroundThreshold = value; NotifyPropertyChanged(PointCloudSubtractBackgroundThresholdPropName); }
        }
        private double pointCloudSubtractBackgroundThreshold = 0;

        public bool PointCloudRGBSelected
        {
            get { return pointCloudRGBSelected; }
            set { pointCloudRGBSelected = value; NotifyPropertyChanged(PointCloudRGBSelectedPropName); }
        }
        private bool pointCloudRGBSelected = false;

        public App.Views.ExportJob.ExportFormat PointCloudExportFormat
        {
            get { return pointCloudExportFormat; }
            set 
            { 
                // The format decides whether RGB is available (Xyz excludes it), so RgbAvailable
                // is announced too; NotifyPropertyChanged then clears PointCloudRGBSelected if RGB
                // is no longer possible. For example, switching to Xyz with RGB selected leaves
                // RGB deselected.
                pointCloudExportFormat = value;
                NotifyPropertyChanged(PointCloudExportFormatPropName);
                NotifyPropertyChanged(RgbAvailablePropName);
            }
        }
        /// <summary>
        /// No initializer, so the format starts at the enum's default (zero) value.
        /// </summary>
        private App.Views.ExportJob.ExportFormat pointCloudExportFormat;

        public string PointCloudExportFileName { get; private set; }

        #endregion

        #region Rotation mode, unitss, etc

        public MotionMetricsExtractor.RotationType RotationTypeValue
        {
            get { return rotationTypeValue; }
            set { rotationTypeValue = value; NotifyPropertyChanged(RotationTypeValuePropName); }
        }
        private MotionMetricsExtractor.RotationType rotationTypeValue = MotionMetricsExtractor.RotationType.Local;

        public MotionMetricsExtractor.LinearMotionType LinearMotionTypeValue
        {
            get { return linearMotionTypeValue; }
            set { linearMotionTypeValue = value; NotifyPropertyChanged(LinearMotionTypeValuePropName); }
        }
        private MotionMetricsExtractor.LinearMotionType linearMotionTypeValue = MotionMetricsExtractor.LinearMotionType.Global;

        public MeasurementUnit LinearCoordinateUnitValue
        {
            get { return linearCoordinateUnitValue; }
            set { linearCoordinateUnitValue = value; NotifyPropertyChanged(LinearCoordinateUnitValuePropName); }
        }
        private MeasurementUnit linearCoordinateUnitValue = MeasurementUnit.MeterUnit;

        public MeasurementUnit VelocityUnitValue
        {
            get { return velocityUnitValue; }
            set { velocityUnitValue = value; NotifyPropertyChanged(VelocityUnitValuePropName); }
        }
        private MeasurementUnit velocityUnitValue = MeasurementUnit.MeterPerSecondUnit;

        public MeasurementUnit AccelerationUnitValue
        {
            get { return accelerationUnitValue; }
            set { accelerationUnitValue = value; NotifyPropertyChanged(AccelerationUnitValuePropName); }
        }
        private MeasurementUnit accelerationUnitValue = MeasurementUnit.MeterPerSecond2Unit;

        public MeasurementUnit EulerAngleUnitValue
        {
            get { return eulerAngleUnitValue; }
            set { eulerAngleUnitValue = value; NotifyPropertyChanged(EulerAngleUnitValuePropName); }
        }
        private MeasurementUnit eulerAngleUnitValue = MeasurementUnit.DegreeUnit;

        public MeasurementUnit AngularVelocityUnitValue
        {
            get { return angularVelocityUnitValue; }
            set { angularVelocityUnitValue = value; NotifyPropertyChanged(AngularVelocityUnitValuePropName); }
        }
        private MeasurementUnit angularVelocityUnitValue = MeasurementUnit.DegreePerSecondUnit;

        public MeasurementUnit AngularAccelerationUnitValue
        {
            get { return angularAccelerationUnitValue; }
            set { angularAccelerationUnitValue = value; NotifyPropertyChanged(AngularAccelerationUnitValuePropName); }
        }
        private MeasurementUnit angularAccelerationUnitValue = MeasurementUnit.DegreePerSecond2Unit;

        public EulerOrder EulerCoordinateSystem
        {
            get { return eulerCoordinateSystem; }
            set 
            { 
                eulerCoordinateSystem = value; NotifyPropertyChanged(EulerCoordinateSystemPropName); 
            }
        }
        private EulerOrder eulerCoordinateSystem = EulerOrder.Zyx;

        #endregion

        #region Plot window

        /// <summary>
        /// Created eagerly so callers can read or update the placement without a null check; only
        /// the reference is read-only.
        /// </summary>
        public WindowPlacement PlotWinSettings { get; private set; } = new WindowPlacement();

        public event EventHandler PlotDataEvent;

        public event EventHandler ProfileLoadedEvent;

        public event EventHandler ExportBonesDataToClipboardEvent;

        public event EventHandler<MessageEventArgs> ExportBonesDataToFileEvent;

        public event EventHandler BoneDataExportCompletedEvent;

        public EventHandler<FramesPerSecondEventArgs> PointcloudExportFinishedEvent;

        /// <summary>
        /// Each of these three methods only raises its event through DelegateHelper; the actual
        /// work is done by the subscribers.
        /// </summary>
        public void NotifyOnExportBonesDataCompleted()
        {
            DelegateHelper.RaiseEvent(this, BoneDataExportCompletedEvent);
        }

        public void PlotData()
        {
            DelegateHelper.RaiseEvent(this, PlotDataEvent);
        }

        public void ExportDataToClipboard()
        {
            DelegateHelper.RaiseEvent(this, ExportBonesDataToClipboardEvent);
        }

        /// <summary>
        /// Returns whether the caller should go on with the pass. While the batch editor is
        /// recording, it first saves the export path and this editor's XML profile so the pass can
        /// be replayed later.
        /// </summary>
        private bool PreprocessPassExecution(INamedItem pass, string exportFilePath, string addToOptionsString)
        {
            try
            {
                if (MocapContext.BatchEditor.IsInRecording)
                {
                    MocapContext.SetLastExportPath(exportFilePath);
                    StringWriter wr = new StringWriter();
                    // The profile is written into a string, not a file, and is kept as the "last
                    // session path" value that the batch methods read back.
                    WriteAsXmlTo(wr);
                    MocapContext.SetLastSessionPath(wr.ToString());
                    // The extra option text is appended after the XML. BatchBoneDataExport and
                    // BatchPointCloudExport read a fixed number of trailing characters from this
                    // string as their option marker and cut them off before parsing.
                    MocapContext.SetLastSessionPath(MocapContext.GetLastSessionPath() + addToOptionsString);
                }

                bool? result = MocapContext.BatchEditor.TryRecordItem(pass);
                // A null result from TryRecordItem counts as "go ahead", the same as true; only an
                // explicit false stops the pass.
                return result == null || result == true;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and then reported as "go ahead" (true), so a
                // failure while recording does not block the export itself.
                MessageDialog.ShowError(MocapContext.MainWindow, ResourceStrings4.GetString(-194552319), ex.UnwrapOne().Message);
                return true;
            }
        }

        #endregion

        #region Possibility to export data to clipboard

        public bool ExportBoneDataToClipboardAvailable
        {
            get
            {
                // Clipboard export is offered whenever no recording is in progress, including when
                // there is no context or no batch editor.
                return 
                    MocapContext == null ||
                    MocapContext.BatchEditor == null ||
                    MocapContext.BatchEditor.IsInRecording == false;
            }
        }

        #endregion

        #region Export bones data

        /// <summary>
        /// Key used by StoreToRegistry and RestoreFromRegistry for the serialized
        /// BiomechExportSettings.
        /// </summary>
        public const string RegistryValueName = "Biomech Settings";

        public void ExportBonesDataToFile(MotionSettings.SourceKind format, string filePath, bool suppressExceptionHandling)
        {
            // The editor, the format, the path and the suppression flag are packed into an
            // argument array and passed to the invoker together with the resource stream and a
            // key; the export runs inside that call.
            object[] args = { this, format, filePath, suppressExceptionHandling };
            ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "_mQq^Yd(K7", args);
        }

        #endregion

        #region Export point cloud data

        public void ExportPointCloud(TimelineClip take, bool multiplePointClouds, string exportFilePath = null)
        {
            // Same calling pattern as ExportBonesDataToFile; exportFilePath may stay null, and
            // BatchPointCloudExport passes a null take.
            object[] args = { this, take, multiplePointClouds, exportFilePath };
            ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "YdLpKYd(K(", args);
        }

        public void ExportPointCloud(TimelineClip take, App.Views.ExportJob exportParams)
        {
            // Overload driven by an ExportJob; it uses the same invoker pattern with its own key.
            object[] args = { this, take, exportParams };
            ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "S[>i7Yd(L<", args);
        }

        /// <summary>
        /// RGB needs both secondary video and background-plus-skeleton data in the project, and a
        /// format other than Xyz. This reads MocapContext.ProjectDescriptor each time it is
        /// evaluated.
        /// </summary>
        public bool RgbAvailable =>
            MocapContext.ProjectDescriptor.HasSecondaryVideo() &&
            MocapContext.ProjectDescriptor.HasBackgroundAndSkeleton() &&
            PointCloudExportFormat != App.Views.ExportJob.ExportFormat.Xyz;

        #endregion

        #region Calculator

        /// <summary>
        /// Created once in the constructor for this session; AddMetricData uses it to build
        /// per-bone channels.
        /// </summary>
        private MotionMetricsExtractor calculator;

        #endregion


        #region General

        internal BiomechEditor(MotionCaptureSession mocapContext)
        {
            if (mocapContext == null)
            {
                // The context is checked first, so every other member can dereference
                // MocapContext.
                throw new ArgumentNullException(ResourceStrings4.GetString(-194559343));
            }

            this.MocapContext = mocapContext;

            // Both export maps start empty; LoadBonesExportMap and ResetDepthCameraExportMap fill
            // them later.
            BonesExportMap = new ObservableCollection<BonesExportProfileItem>();
            DepthCamerasExportMap = new ObservableCollection<DepthCameraProfileItem>();

            // These assignments go through the setters and so raise notifications, but no handler
            // can be attached yet inside the constructor.
            BonesExpanded = false;
            CoordinatesExpanded = true;
            AnglesExpanded = false;
            PointCloudExpanded = false;

            CoordinatesSelected = true;
            VelocitiesSelected = false;
            AccelerationsSelected = false;
            EulerAnglesSelected = false;
            AngularVelocitiesSelected = false;
            AngularAccelerationsSelected = false;
            QuaternionsSelected = false;
            RotationMatricesSelected = false;
            PointCloudSubtractBackgroundSelected = true;
            PointCloudRGBSelected = false;
            PointCloudSubtractBackgroundThreshold = 0;

            EulerCoordinateSystem = EulerOrder.Zyx;

            RotationTypeValue = MotionMetricsExtractor.RotationType.Local;
            LinearMotionTypeValue = MotionMetricsExtractor.LinearMotionType.Global;

            LinearCoordinateUnitValue = MeasurementUnit.MeterUnit;
            VelocityUnitValue = MeasurementUnit.MeterPerSecondUnit;
            AccelerationUnitValue = MeasurementUnit.MeterPerSecond2Unit;
            EulerAngleUnitValue = MeasurementUnit.DegreeUnit;
            AngularVelocityUnitValue = MeasurementUnit.DegreePerSecondUnit;
            AngularAccelerationUnitValue = MeasurementUnit.DegreePerSecond2Unit;

            // Built last, once MocapContext is set, because the extractor takes the session.
            calculator = new MotionMetricsExtractor(this.MocapContext);
        }

        public static bool IsFileNameOfProfile(string fileName)
        {
            // Decides by file extension alone, matched against the biomech project filter.
            return FileDialogDefaults.AllBiomechProjects.IsMatchExtension(fileName);
        }

        #endregion


        #region Framework interface

        /// <summary>
        /// The eye offsets are fractions of the head child's default Y offset. With a head height
        /// of 0.1 the left eye sits at (0.02, 0.05, 0.06) and the right eye at (-0.02, 0.05, 0.06).
        /// </summary>
        public float EYE_OFFSET_X_RELATIVE_TO_HEAD_HEIGHT = 0.2f;
        public float EYE_OFFSET_Y_RELATIVE_TO_HEAD_HEIGHT = 0.5f;
        public float EYE_OFFSET_Z_RELATIVE_TO_HEAD_HEIGHT = 0.6f;
        /// <summary>
        /// Names of synthetic bones that LoadBonesExportMap creates for each character, in addition
        /// to the real skeleton bones.
        /// </summary>
        public static string CenterOfMassBoneName = "CenterOfMass";
        public static string CenterOfMassProjectionToGroundBoneName = "CenterOfMassProjectionToGround";
        public static string LEyeBoneName = "EyeLeft";
        public static string REyeBoneName = "EyeRight";

        public void OnProjectChanged()
        {
            // After the two resource-named properties, RgbAvailable is announced; that
            // notification already clears an unavailable RGB selection, and the check below does
            // the same thing directly.
            NotifyPropertyChanged(ResourceStrings4.GetString(-194551851));
            NotifyPropertyChanged(ResourceStrings4.GetString(-194551816));
            NotifyPropertyChanged(RgbAvailablePropName);
            if (PointCloudRGBSelected)
            {
                if (!RgbAvailable)
                {
                    PointCloudRGBSelected = false;
                }
            }
        }

        #endregion


        #region From Manager Component Helpers

        public int CamerasCount
        {
            get
            {
                // Reads the project's camera list on every access; ResetDepthCameraExportMap
                // evaluates it on each loop iteration.
                return MocapContext.Project.GetCameraList().Count;
            }
        }

        public bool DepthDataAvailable
        {
            get { return MocapContext.VideoLayout.HasDepth; }
        }

        // Get file name for default export
        public string SuggestFileNameForBiomechExport(TimelineClip take)
        {
            // The base name comes from the project file, then the video file, then the literal
            // "file". For example, a project "run.prj" with take "Trial 1/2" gives "run_Trial
            // 1_2".
            string fName = Path.GetFileNameWithoutExtension(MocapContext.Project.ProjectFileName);
            if (string.IsNullOrEmpty(fName))
            {
                fName = Path.GetFileNameWithoutExtension(MocapContext.Project.VideoFileName);
            }
            if (string.IsNullOrEmpty(fName))
            {
                fName = "file";
            }

            // If take is not null and it's different than the timeline (RegionOfInterest)
            // ADD the Description of the Take to the final Export name.
            if (take != null && take != MocapContext.Project.RegionOfInterest)
            {
                string takeName = take.Description;
                // Each character that is not allowed in a file name is replaced with an
                // underscore, so the take description cannot break the path.
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    takeName = takeName.Replace(c, '_');
                }
                fName += "_" + takeName;
            }
            return fName;
        }

        public void ResetDepthCameraExportMap()
        {
            // Cleared first, so when there is no depth data the map stays empty rather than
            // keeping stale cameras.
            DepthCamerasExportMap.Clear();
            if (!DepthDataAvailable)
                return;

            for (int i = 0; i < CamerasCount; i++)
            {
                // One item per camera, in camera-list order, each created with the flag set to
                // true.
                DepthCamerasExportMap.Add(new DepthCameraProfileItem(true));
            }
        }

        /// <summary>
        /// Rebuilds the map in this order: center of mass, its ground projection, the skeleton in
        /// depth-first order, and then the two eye items placed just before the head's first child.
        /// </summary>
        public void LoadBonesExportMap()
        {
            BonesExportMap.Clear();

            // One Character3D per character mocap; every index in the arrays below refers to the
            // same character.
            var mocaps = MocapContext.CharacterMocaps.Select(cm => cm.GetCharacter()).ToArray();
            if (MocapContext.Scene.Character3D == null)
            {
                // With no scene character the map stays empty, after being cleared above.
                return;
            }

            // Synthetic bones are created per character and grouped into one item, so a single row
            // covers every character.
            var centerOfMassBones = mocaps.Select(m => new Bone3D(m, CenterOfMassBoneName)).ToArray();
            var centerOfMassProjectionBones = mocaps.Select(m => new Bone3D(m, CenterOfMassProjectionToGroundBoneName)).ToArray();

            BonesExportMap.Add(new BonesExportProfileItem(centerOfMassBones, false, false));
            BonesExportMap.Add(new BonesExportProfileItem(centerOfMassProjectionBones, false, false));

            FillBonesList(mocaps);

            var eyesLBone = mocaps.Select(m => new Bone3D(m, LEyeBoneName)).ToArray();
            var eyesRBone = mocaps.Select(m => new Bone3D(m, REyeBoneName)).ToArray();
            // The eyes are anchored to the head's first child. FindExportMapItem matches by name;
            // if nothing matches, IndexOf gives -1 and the Insert calls below throw.
            var headBones = mocaps.Select(m => m.Head.Children[0]).ToArray();
            var selectedIndex = BonesExportMap.IndexOf(FindExportMapItem(headBones[0]));

            for (int i = 0; i < eyesLBone.Length; i++)
            {
                // The eye offsets scale with each character's own head child length, so characters
                // of different size get proportional eyes.
                float headHeight = headBones[i].DefaultOffset.Y;
                eyesLBone[i].DefaultOffset = new Vector3(EYE_OFFSET_X_RELATIVE_TO_HEAD_HEIGHT * headHeight,
                                                         EYE_OFFSET_Y_RELATIVE_TO_HEAD_HEIGHT * headHeight,
                                                         EYE_OFFSET_Z_RELATIVE_TO_HEAD_HEIGHT * headHeight);
                eyesRBone[i].DefaultOffset = new Vector3(-EYE_OFFSET_X_RELATIVE_TO_HEAD_HEIGHT * headHeight,
                                                   EYE_OFFSET_Y_RELATIVE_TO_HEAD_HEIGHT * headHeight,
                                                   EYE_OFFSET_Z_RELATIVE_TO_HEAD_HEIGHT * headHeight);
            }
            // Both items are inserted at the same index, the right eye first, so the final order
            // is left eye, right eye, then the head child.
            BonesExportMap.Insert(selectedIndex, new BonesExportProfileItem(eyesRBone, false, false));
            BonesExportMap.Insert(selectedIndex, new BonesExportProfileItem(eyesLBone, false, false));
        }

        private void FillBonesList(IEnumerable<Character3D> characters)
        {
            // Starts the recursion at each character's root, with no hand context.
            FillBonesList(characters.Select(c => c.Root).ToArray(), null);
        }

        private void FillBonesList(Bone3D[] bones, BonesExportProfileItem hand)
        {
            // The first character's bone decides for the whole group. A hand met here is added as
            // a hand item and its subtree is skipped, so fingers stay hidden until the hand is
            // expanded.
            bool forceHand = hand == null && IsHandBone(bones[0]);

            BonesExportProfileItem item = CreateBonesExportMapItem(bones, forceHand);
            BonesExportMap.Add(item);

            if (forceHand)
            {
                return;
            }

            // The child list is taken per character. The i-th child of every character forms the
            // next group, recursed depth-first, so items appear in pre-order.
            if (bones[0].Children.Any())
            {
                // Group bones by levels
                var bonesTree = bones
                    .Select(b => BoneHierarchyExtensions.SkeletonChildren(b).ToArray())
                    .ToArray();

                // The child count is taken from the first character, so every other character must
                // have at least as many skeleton children at this bone.
                int childrenCount = bonesTree[0].Length;

                for (int i = 0; i < childrenCount; i++)
                {
                    var newLRBones = new Bone3D[bones.Length];

                    for (int j = 0; j < newLRBones.Length; j++)
                    {
                        newLRBones[j] = bonesTree[j][i];
                    }
                    FillBonesList(newLRBones, hand);
                }
            }
        }

        /// <summary>
        /// Returns the first item in which any grouped bone has the same name, or null if none
        /// matches; the comparison is by name, not by reference.
        /// </summary>
        private BonesExportProfileItem FindExportMapItem(Bone3D bone)
        {
            foreach (var item in BonesExportMap)
            {
                var itemBones = item.Bones;
                foreach (var iBone in itemBones)
                {
                    if (bone.Name == iBone.Name)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The hand's own item already exists, so it is located and passed with createBone false,
        /// and only its descendants are inserted after it.
        /// </summary>
        private void InsertFingers(Bone3D[] bones)
        {
            int index = BonesExportMap.IndexOf(FindExportMapItem(bones[0]));
            InsertFinger(bones, ref index, false);
        }

        /// <summary>
        /// index always points at the last inserted item, and ++index places each new item right
        /// after it. For example, with the hand at 10, the first finger goes to 11 and that
        /// finger's child to 12, which keeps pre-order.
        /// </summary>
        private void InsertFinger(Bone3D[] bones, ref int index, bool createBone)
        {
            // A hand that was not found gives -1 from InsertFingers and leads to this exception
            // before anything is inserted.
            if (index < 0 || index > BonesExportMap.Count)
            {
                throw new ApplicationException(ResourceStrings4.GetString(-194552165));
            }

            if (createBone)
            {
                var bone = CreateBonesExportMapItem(bones, false);
                BonesExportMap.Insert(++index, bone);
            }

            var childrenTree = bones
                .Select(b => BoneHierarchyExtensions.SkeletonChildren(b).ToArray())
                .ToArray();
            int childrenCount = childrenTree[0].Length;

            // Children are paired across characters by position, as in FillBonesList.
            for (int i = 0; i < childrenCount; i++)
            {
                var newLRBones = new Bone3D[bones.Length];

                for (int j = 0; j < newLRBones.Length; j++)
                {
                    newLRBones[j] = childrenTree[j][i];
                }
                InsertFinger(newLRBones, ref index, true);
            }
        }

        /// <summary>
        /// Removes every descendant item of the hand and keeps the hand item itself.
        /// </summary>
        private void RemoveFingers(Bone3D bone)
        {
            RemoveFinger(bone, false);
        }

        private void RemoveFinger(Bone3D bone, bool removeBone)
        {
            if (removeBone)
            {
                // Looked up by name; if no item matches, Remove is given null and removes nothing.
                var fing = FindExportMapItem(bone);
                BonesExportMap.Remove(fing);
            }

            foreach (var child in BoneHierarchyExtensions.SkeletonChildren(bone))
            {
                RemoveFinger(child, true);
            }
        }

        public static bool IsHandBone(Bone3D bone)
        {
            // Reference comparison with the owning character's left and right hand bones.
            return bone == bone.Character.LHand || bone == bone.Character.RHand;
        }

        private BonesExportProfileItem CreateBonesExportMapItem(Bone3D[] bones, bool isHand)
        {
            return new BonesExportProfileItem(bones, false, isHand);
        }

        public void ToggleCheckAllBones(bool checkFlag)
        {
            // Sets the flag on every item, including the synthetic center-of-mass and eye items.
            foreach (var item in BonesExportMap)
            {
                item.IncludeInExport = checkFlag;
            }
        }

        private Bone3D[] GetBonesByName(string boneName)
        {
            var mocaps = MocapContext.CharacterMocaps.Select(cm => cm.GetCharacter()).ToArray();
            // The name is trimmed and looked up through each character's indexer, which gives one
            // bone per character in mocap order.
            var mocapBones = mocaps.Select(c => c[boneName.Trim()]).ToArray();

            return mocapBones;
        }

        /// <summary>
        /// Only hand bones react. Depending on the item's current IsExpanded value, the finger
        /// items are inserted below the hand or removed.
        /// </summary>
        public void ExpandBoneButtonStateChanged(string boneName)
        {
            var bones = GetBonesByName(boneName);
            if (bones == null || !IsHandBone(bones[0])) return;

            var item = FindExportMapItem(bones[0]);
            if (item == null)
            {
                // The bone is a hand but has no export item, which contradicts the map built by
                // LoadBonesExportMap, so this raises an error that includes the bone name.
                throw new ApplicationException(ResourceStrings4.GetString(-194552120) + bones[0].Name);
            }

            if (item.IsExpanded)
            {
                InsertFingers(bones);
            }
            else
            {
                RemoveFingers(bones[0]);
            }
        }

        public bool HasBonesMetricValues(bool forExport)
        {
            object[] args = { this, forExport };
            // Uses the invoker pattern and casts the returned object to bool.
            return (bool)ResourceLoader.GetInvoker().InvokeWithResult(ResourceLoader.GetResourceStream(), "lEn\"/Yd(LI", args);
        }

        private int NumberOfBonesToExport
        {
            get
            {
                int res = 0;
                // Counts the items currently flagged for export.
                foreach (var item in BonesExportMap)
                {
                    if (item.IncludeInExport) res++;
                }
                return res;
            }
        }

        private int NumberOfMetricsToExport
        {
            get
            {
                // Adds one for each metric flag checked here; at most seven.
                int res = 0;
                if (CoordinatesSelected) res++;
                if (VelocitiesSelected) res++;
                if (AccelerationsSelected) res++;
                if (EulerAnglesSelected) res++;
                if (AngularVelocitiesSelected) res++;
                if (QuaternionsSelected) res++;
                if (RotationMatricesSelected) res++;
                return res;
            }
        }

        public int GetCharacterIndex()
        {
            // The index of the session's current character within the scene, passed to the
            // calculator.
            var character = MocapContext.Character3D;
            return MocapContext.Scene.IndexOfCharacter3D(character);
        }

        private void AddMetricData(BoneChannelList data, BoneMetric metric, int startFrame, int endFrame)
        {
            int characterIndex = GetCharacterIndex();
            // The channel covers frames startFrame to endFrame of the data's bone and uses the
            // current rotation, linear-motion and Euler-order settings.
            BoneChannel channel = calculator.CreateMotionBuffer(metric, data.GetBone(), characterIndex, startFrame, endFrame, RotationTypeValue, LinearMotionTypeValue, EulerCoordinateSystem);
            // A null channel means no data for this metric, so nothing is added.
            if (channel != null)
            {
                data.Add(channel);
            }
        }

        public BoneChannelList[] GetBonesMetricValues(bool forExport)
        {
            object[] args = { this, forExport };
            // Uses the invoker pattern and casts the result to an array of channel lists.
            return (BoneChannelList[])ResourceLoader.GetInvoker().InvokeWithResult(ResourceLoader.GetResourceStream(), ",IFngYd(L9", args);
        }

        #endregion

        #region Loading and saving profiles

        public void StoreToRegistry()
        {
            // The current editor state is copied into a settings object, which is then serialized
            // as XML under the current user's key.
            BiomechExportSettings settings = new BiomechExportSettings();
            settings.FromEditor(this);
            RegistryHelper.StoreXmlSerializableValueForCurrentUser(RegistryValueName, settings);
        }

        public void RestoreFromRegistry()
        {
            // A fresh settings object is passed as the fallback value and then applied to this
            // editor.
            BiomechExportSettings settings = RegistryHelper.RestoreXmlSerializableValue(RegistryValueName, new BiomechExportSettings());
            settings.ToEditor(this);
        }

        public void SaveAsXml(string path)
        {
            // Overwrites any existing file (append is false) and writes ASCII, the same encoding
            // LoadProfile reads with.
            using (StreamWriter writer = new StreamWriter(path, false, Encoding.ASCII))
            {
                WriteAsXmlTo(writer);
                writer.Close();
            }
        }

        public void WriteAsXmlTo(TextWriter writer)
        {
            // The root element is named after the settings type, and WriteXml fills in its
            // content; LoadProfileFrom reads this layout back.
            var xmlSettings = new System.Xml.XmlWriterSettings { Encoding = Encoding.ASCII, Indent = true };
            using (var xmlWriter = System.Xml.XmlWriter.Create(writer, xmlSettings))
            {
                var settings = new BiomechExportSettings();
                settings.FromEditor(this);
                xmlWriter.WriteStartElement(typeof(BiomechExportSettings).Name);
                settings.WriteXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
        }

        // Load bone and camera profile. 
        // Use ProfileLoadedEvent to get notified about the load action. 
        public void LoadProfile(string path)
        {
            using (var reader = new StreamReader(path, Encoding.ASCII))
            {
                LoadProfileFrom(reader);
            }
            // Raised only after the reader is closed and the settings are applied, so handlers see
            // the loaded state.
            DelegateHelper.RaiseEvent(this, ProfileLoadedEvent);
        }

        /// <summary>
        /// Does not raise ProfileLoadedEvent; LoadProfile and the batch methods raise it themselves
        /// after this returns.
        /// </summary>
        private void LoadProfileFrom(TextReader from)
        {
            using (var reader = System.Xml.XmlReader.Create(from))
            {
                var settings = new BiomechExportSettings();
                settings.ReadXml(reader);
                settings.ToEditor(this);
            }
        }

        public void ResetBonesProfileFlags()
        {
            foreach (var bone in BonesExportMap)
            {
                // Clears the export flag on every item, leaving the map structure unchanged.
                bone.IncludeInExport = false;
            }
        }

        public BonesExportProfileItem GetBoneProfileByName(string name)
        {
            BonesExportProfileItem res = null;
            foreach (var bone in BonesExportMap)
            {
                // Only the first character's bone name is compared; the first match wins, and null
                // is returned if none matches.
                if (name == bone.Bones[0].Name)
                {
                    res = bone;
                    break;
                }
            }

            return res;
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each constant equals its property's name and is what the setters pass to
        /// NotifyPropertyChanged.
        /// </summary>
        public const string BonesExpandedPropName = "BonesExpanded";
        public const string CoordinatesExpandedPropName = "CoordinatesExpanded";
        public const string CoordinatesSelectedPropName = "CoordinatesSelected";
        public const string VelocitiesSelectedPropName = "VelocitiesSelected";
        public const string AccelerationsSelectedPropName = "AccelerationsSelected";
        public const string AnglesExpandedPropName = "AnglesExpanded";
        public const string EulerAnglesSelectedPropName = "EulerAnglesSelected";
        public const string AngularVelocitiesSelectedPropName = "AngularVelocitiesSelected";
        public const string AngularAccelerationsSelectedPropName = "AngularAccelerationsSelected";
        public const string QuaternionsSelectedPropName = "QuaternionsSelected";
        public const string RotationMatricesSelectedPropName = "RotationMatricesSelected";
        public const string PointCloudExpandedPropName = "PointCloudExpanded";
        public const string PointCloudSubtractBackgroundSelectedPropName = "PointCloudSubtractBackgroundSelected";
        public const string PointCloudRGBSelectedPropName = "PointCloudRGBSelected";
        public const string PointCloudSubtractBackgroundThresholdPropName = "PointCloudSubtractBackgroundThreshold";
        public const string PointCloudExportFormatPropName = "PointCloudExportFormat";
        public const string RgbAvailablePropName = "RgbAvailable";

        public const string RotationTypeValuePropName = "RotationTypeValue";
        public const string LinearMotionTypeValuePropName = "LinearMotionTypeValue";
        public const string LinearCoordinateUnitValuePropName = "LinearCoordinateUnitValue";
        public const string VelocityUnitValuePropName = "VelocityUnitValue";
        public const string AccelerationUnitValuePropName = "AccelerationUnitValue";
        public const string EulerAngleUnitValuePropName = "EulerAngleUnitValue";
        public const string AngularVelocityUnitValuePropName = "AngularVelocityUnitValue";
        public const string AngularAccelerationUnitValuePropName = "AngularAccelerationUnitValue";
        public const string EulerCoordinateSystemPropName = "EulerCoordinateSystem";

        private void NotifyPropertyChanged(string propName)
        {
            // The handler is copied to a local before the null check so a handler removed in
            // between cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propName)); 
            }
            // Every RgbAvailable notification also clears an RGB selection that is no longer
            // possible. This evaluates RgbAvailable and so reads the project descriptor.
            if (propName == RgbAvailablePropName && !RgbAvailable)
            {
                PointCloudRGBSelected = false;
            }
        }

        #endregion


        private PlaybackTiming GetExportParameters(TimelineClip take)
        {
            object[] args = { this, take };
            // Uses the invoker pattern and casts the result to PlaybackTiming.
            return (PlaybackTiming)ResourceLoader.GetInvoker().InvokeWithResult(ResourceLoader.GetResourceStream(), "+1/JcYd(L%", args);
        }

        #region BatchRun

        public void BatchBoneDataExport()
        {
            // Tab-separated output is the default, used unless the stored string ends in "mat".
            var format = MotionSettings.SourceKind.Tsv;

            string options = MocapContext.GetLastSessionPath();
            // The last three characters are the format marker appended when the pass was recorded.
            // For example, "...</BiomechExportSettings>mat" selects Mat, and any other
            // three-character suffix keeps Tsv.
            string optstr = options.Substring(options.Length - 3);
            if (optstr == "mat")
            {
                format = MotionSettings.SourceKind.Mat;
            }
            // Remove the extra non required characters Mat before loading the profile
            options = options.Remove(options.Length - 3);

            // What is left is the XML profile written by WriteAsXmlTo; loading it restores the
            // recorded settings before exporting.
            LoadProfileFrom(new StringReader(options));
            DelegateHelper.RaiseEvent(this, ProfileLoadedEvent);

            // The export goes to the recorded path with exception handling left on (false).
            ExportBonesDataToFile(format, MocapContext.GetLastExportPath(), false);
        }

        public void BatchPointCloudExport()
        {
            bool PointsAreInMilimeters = false;

            string options = MocapContext.GetLastSessionPath();
            // A single trailing character is the marker; "M" sets the flag and anything else
            // leaves it false. That one character is always removed before parsing.
            string optstr = options.Substring(options.Length - 1);
            if (optstr == "M")
            {
                PointsAreInMilimeters = true;
            }
            options = options.Remove(options.Length - 1);

            LoadProfileFrom(new StringReader(options));

            DelegateHelper.RaiseEvent(this, ProfileLoadedEvent);

            string directory = Path.GetDirectoryName(MocapContext.GetLastExportPath());

            // The target directory must already exist; otherwise an ArgumentException is thrown
            // with the directory in its message, before any export starts.
            if (!Directory.Exists(directory))
            {
                throw new ArgumentException(string.Format(ResourceStrings4.GetString(-194553524),
                    directory));
            }

            // No take is given, and the marker flag is passed as the second argument.
            ExportPointCloud(null, PointsAreInMilimeters, MocapContext.GetLastExportPath());
        }

        #endregion
    }
}
