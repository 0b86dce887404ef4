/*
 * Binds a motion-capture project document to the 3D scene and WPF editor view that the context is
 * built from. The constructor takes the dispatcher, content manager, graphics device and scene
 * from the view, subscribes to scene events, loads a default project, and only then creates the
 * opacity bindings and editors. Assigning Project is the central step: it moves the project's
 * callback slots from the old project to the new one, clears the event queue, resets the character
 * selection and pushes every actor setting into the scene. Saving copies live scene state back
 * into the project under saveLock, and a reset runs StopAllTracking, ClearScene,
 * LoadDefaultProject, LoadProject and ResetCurrentFrame in that order.
 */
namespace evveTix.MotionCapture
{
    using SharpDX.Toolkit.Content;
    using SharpDX.Toolkit.Graphics;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using cytaRia;
    using evveTix.Biomech.Editor;
    using evveTix.CharacterAnimation;
    using evveTix.MotionCapture.Persistence;
    using evveTix.MotionCapture.Realtime;
    using evveTix.MotionCapture.Streaming;
    using evveTix.Optics;
    using zensaNix.ProcessingProgressBar;

    public sealed partial class MocapContext : ContextBase, IDisposable
    {
        #region Fields
        /// <summary>
        /// Project file name stem, resolved once when the type loads. Static initializers run in
        /// textual order, so this field must stay above defaultFileName and
        /// AnyProjectFileNameRegex, which are built from it.
        /// </summary>
        private static readonly string ProjectFileNameWithoutExtension = StringLookup.Get(-2113650811);
        private static readonly string defaultFileName = string.Concat(ProjectFileNameWithoutExtension, FileFormats.Project.Extension);
        /// <summary>
        /// The current user's personal documents folder.
        /// </summary>
        private static readonly string defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Regex.Escape makes the stem match literally, so characters such as '.' are not
        /// wildcards. The pattern has no anchors, so it matches the stem anywhere in a string, in
        /// any letter case.
        /// </summary>
        private static readonly Regex AnyProjectFileNameRegex = new Regex(Regex.Escape(ProjectFileNameWithoutExtension), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private MocapProject project;
        private SessionOptions sessionOptions;
        /// <summary>
        /// Backing delegate for project-changed subscribers, updated without locks by
        /// AddProjectChangedHandler and RemoveProjectChangedHandler.
        /// </summary>
        private EventHandler projectChanged;
        private bool supressAutoSave;
        private bool supressAutoPlay;
        private string openedAnimationFilePathName;
        private readonly ObservableCollection<CameraCalibration> cameraCalibrations = new ObservableCollection<CameraCalibration>();
        private GroundPlaneSolver groundPlaneSolver;
        private bool isProjectDirty;
        private bool isSceneDirty;
        public EventHandler<CalibrationEventArgs> DeviceCalibratorStateChangedEvent;
        private CalibrationTask calibrationTask;
        private CalibrationSummary boardStatistics = CalibrationSummary.Empty;
        private KinectMarkerStatistics markerStatistics = KinectMarkerStatistics.Empty;
        private KinectSkeletonStatistics kinectSkeletonStatistics = KinectSkeletonStatistics.Empty;
        private MultiCameraSystemCalibrationStatistics cameraStatistics = new MultiCameraSystemCalibrationStatistics();
        private LiveStatusViewModel liveStatuses;
        private BatchTrackingJob batchTrackingJob;
        private int batchFrameIndex;
        private string recentFilePath;
        private readonly LiveSourcesManager liveSources = new LiveSourcesManager();
        private UndoStack undoStack;
        /// <summary>
        /// Starts as the shared null stream, so the field holds an object before any real stream is
        /// assigned.
        /// </summary>
        private AnimationStreamBase animationStream = NullAnimationStream.Instance;
        private bool isLoadingProject;
        private int streamPort = 31455;
        private readonly Dispatcher dispatcher;
        private readonly GraphicsDevice graphicsDevice;
        private readonly ContentManager content;
        private readonly ResourceOptions resourceOptions = new DefaultResourceOptions();
        private readonly AnimationEditorView animationEditorView;
        private readonly ViewportInput frameNavigator;
        /// <summary>
        /// Held by SaveProjectIfAllowed so that two WriteProjectFile calls never overlap.
        /// </summary>
        private readonly object saveLock = new object();
        private CharacterMocap[] characterMocaps;
        private readonly MocapScene scene;
        private EditorState editorState;
        private double lastTickSeconds;
        private readonly OpacityBinding videoLayer;
        private readonly OpacityBinding depthLayer;
        private bool updatesEnabled = true;
        private int? pendingFrameIndex;
        private int evaluations;
        private double evaluationRate;
        private FrameHandler leftGyroSensor;
        private FrameHandler lHandFrameHandler;
        private CharacterArray characterSlots;
        private bool advancedTransferEnabled = true;
        private bool showSkeleton = true;
        private MotionRecorder bodyTracker;
        private ActionRecorder actionRecorder;
        private bool disposed;
        private Light lastLight;
        public EventHandler PlaybackStarted;
        public EventHandler PlaybackStopped;
        private CaptureSession commandHistory;
        public EventHandler<ActionEventArgs> FrameProcessed;
        public EventHandler<ActionEventArgs> ExportProgressed;
        private TimelineClip playingRegion;
        private int highlightBeginIndex;
        private int endFrame;
        private volatile bool isRendering;
        private IntPtr windowHandle;
        private string animationFileName;
        private Window mainWindow;
        private string lastSavePath;
        private string lastExportPath;
        private string exportFolder;
        private string secondaryFileName;
        private string importFolder;
        private readonly SkeletonHistory eventQueue = new SkeletonHistory();
        private readonly JointFiles batchEditor;
        private readonly ProcessingProgressBarViewModel processingProgressModel = new ProcessingProgressBarViewModel();
        private readonly GpuHintSettings gpuHintsSettings = new GpuHintSettings();
        private readonly BiomechEditor biomechEditor;
        private Visibility progressVisibility = Visibility.Collapsed;
        #endregion Fields
        public MocapContext(AnimationEditorView wpfUserInterface, SessionOptions sessionOptions)
        {
            // Dispatcher.CurrentDispatcher belongs to whichever thread runs this constructor.
            this.dispatcher = Dispatcher.CurrentDispatcher;
            this.content = wpfUserInterface.Scene.Content;
            // Needs the content manager, so the assignment on the line above must come first.
            this.graphicsDevice = ShaderFactory.GetGraphicsDevice(this.content);
            this.animationEditorView = wpfUserInterface;
            this.scene = wpfUserInterface.Scene;
            this.sessionOptions = sessionOptions;
            // When the view asks to close, a pending pose edit is committed first.
            wpfUserInterface.AddCloseRequestedHandler(new EventHandler((e, h) => { this.CommitPoseEdit(); }));
            this.scene.PropertyChanged += this.OnScenePropertyChanged;
            this.scene.SelectedCharacterChanged += this.OnCharacterSelectionChanged;
            this.scene.TransformRequested += this.OnTransformRequested;
            // Must be created before LoadDefaultProject runs. The Project setter wires the new
            // project's callbacks to this navigator's methods, so a null navigator at that point
            // would fail the first project assignment.
            this.frameNavigator = new ViewportInput(this, this.Dispatcher);
            this.frameNavigator.IsEnabled = true;
            this.eventQueue.AddStatusChangedHandler(new EventHandler(this.LogStatus));
            // Runs before videoLayer, depthLayer, batchEditor and biomechEditor are assigned, so
            // those fields are still null while the first project is applied to the scene.
            this.LoadDefaultProject();
            // Subscribed only after the default project is in place.
            this.scene.AddProjectLoadedHandler(new EventHandler(this.OnProjectLoaded));
            // The binding writes through the lambda into scene.VideoOpacity and reads its value
            // back through GetVideoOpacity; the depth binding below follows the same pattern.
            this.videoLayer = new OpacityBinding(this, StringLookup.Get(-2113650771), new Action<float>(m => this.scene.VideoOpacity = m), new Func<float>(this.GetVideoOpacity));
            this.depthLayer = new OpacityBinding(this, StringLookup.Get(-2113650759), new Action<float>(t => this.scene.DepthOpacity = t), new Func<float>(this.GetDepthOpacity));
            this.batchEditor = this.CreateBatchEditor();
            this.biomechEditor = this.CreateBiomechEditor();
            this.InitLiveStatus();
            RequireFloorSetting = false;
            RequireScaleSetting = false;
        }
        public MocapProject Project
        {
            get => this.project;
            private set
            {
                // Assigning the project that is already set does nothing: callbacks are not
                // rewired, the queue is not cleared and the scene is not refreshed.
                if (this.project != value)
                {
                    // Detaches the outgoing project from the navigator and region handlers. These
                    // slots are set by assignment, not by +=, so any other delegate held in them
                    // is dropped as well.
                    if (this.project != null)
                    {
                        this.project.ProjectPathNameChanged = null;
                        this.project.CaptureSessionInfoChanged = null;
                        this.project.RegionBeginChanged = null;
                        this.project.RegionEndChanged = null;
                    }
                    if (value != null)
                    {
                        // Path-name and session-info changes go to the navigator, and region begin
                        // and end changes go to this context.
                        value.ProjectPathNameChanged = this.frameNavigator.SetNamedClipName;
                        value.CaptureSessionInfoChanged = this.frameNavigator.UpdateCaptureSessionInfo;
                        value.RegionBeginChanged = this.HandleRegionBeginFrame;
                        value.RegionEndChanged = this.HandleRegionEndFrame;
                    }
                    this.project = value;
                    // The queue is cleared on every change, including a change to null, so entries
                    // from the previous project never carry over.
                    this.eventQueue.Clear();
                    // A null project, as set by ClearScene, leaves the selection and the scene
                    // untouched; ApplyProjectToScene needs a non-null Project.
                    if (this.project != null)
                    {
                        // The selection is reset before ApplyProjectToScene reads character data
                        // from the new project.
                        this.SelectedCharacterIndex = 0;
                        this.ApplyProjectToScene();
                    }
                }
            }
        }
        public ProjectDescriptor2 ProjectDescriptor
        {
            get
            {
                // Callers get a non-null descriptor even while no project is loaded.
                if (this.Project == null)
                {
                    return ProjectDescriptor2.Empty;
                }
                return this.Project.ProjectDescriptor;
            }
        }
        public void AddProjectChangedHandler(EventHandler handler)
        {
            // Compare-and-swap loop: reads the current delegate, combines the handler onto it, and
            // stores the result only if the field still holds what was read. If thread A and
            // thread B both read null, A stores its handler; B's CompareExchange then returns A's
            // delegate instead of null, so B loops and combines onto it, and neither handler is
            // lost.
            var original = this.projectChanged; EventHandler result;
            do
            {
                result = original;
                var newresult = (EventHandler)Delegate.Combine(result, handler);
                original = Interlocked.CompareExchange(ref this.projectChanged, newresult, result);
            }
            while (original != result);
        }
        public void RemoveProjectChangedHandler(EventHandler handler)
        {
            var original = this.projectChanged; EventHandler result;
            do
            {
                result = original;
                // Delegate.Remove drops the last occurrence of the handler. A handler that is not
                // present leaves the delegate unchanged, and removing the only handler stores
                // null. The same retry loop guards against concurrent updates.
                var newresult = (EventHandler)Delegate.Remove(result, handler);
                original = Interlocked.CompareExchange(ref this.projectChanged, newresult, result);
            }
            while (original != result);
        }
        private void ApplyProjectToScene()
        {
            // Raises change notifications so bound UI re-reads each value, then copies actor
            // properties from the project into the scene. Needs a non-null Project; the setter
            // checks for null first, but RefreshActorProperties calls this without a check.
            this.OnPropertyChanged(StringLookup.Get(-2113650794));
            this.OnPropertyChanged(StringLookup.Get(-2113650716));
            this.OnPropertyChanged(StringLookup.Get(-2113650698));
            this.OnPropertyChanged(StringLookup.Get(-2113650739));
            this.OnPropertyChanged(StringLookup.Get(-2113650904));
            this.OnPropertyChanged(StringLookup.Get(-2113650935));
            this.OnPropertyChanged(StringLookup.Get(-2113650847));
            this.OnPropertyChanged(StringLookup.Get(-2113650823));
            this.OnPropertyChanged(StringLookup.Get(-2113650875));
            this.OnPropertyChanged(StringLookup.Get(-2113650856));
            this.OnPropertyChanged(StringLookup.Get(-2113651025));
            this.OnPropertyChanged(StringLookup.Get(-2113651013));
            this.OnPropertyChanged(StringLookup.Get(-2113651061));
            this.OnPropertyChanged(StringLookup.Get(-2113651044));
            this.OnPropertyChanged(StringLookup.Get(-2113650964));
            this.OnPropertyChanged(StringLookup.Get(-2113651007));
            this.OnPropertyChanged(StringLookup.Get(-2113650994));
            this.OnPropertyChanged(StringLookup.Get(-2113651168));
            this.OnPropertyChanged(StringLookup.Get(-2113651152));
            this.OnPropertyChanged(StringLookup.Get(-2113651187));
            this.OnPropertyChanged(StringLookup.Get(-2113567087));
            this.OnPropertyChanged(StringLookup.Get(-2113567008));
            this.OnPropertyChanged(StringLookup.Get(-2113651101));
            this.OnPropertyChanged(StringLookup.Get(-2113651078));
            this.OnPropertyChanged(StringLookup.Get(-2113651117));
            this.OnPropertyChanged(StringLookup.Get(-2113651282));
            this.OnPropertyChanged(StringLookup.Get(-2113651321));
            // High detail follows from any positive level: level 0 gives false and level 2 gives
            // true. The visualizer receives the raw level.
            this.scene.CostFunctionOptions.SetHighDetail(this.Project.GetActorProperties().LevelOfDetail > 0);
            this.scene.CharacterArrayVisualizer.LevelOfDetail = this.Project.GetActorProperties().LevelOfDetail;
            this.OnPropertyChanged(StringLookup.Get(-2113651299));
            this.scene.FootTrackingEnabled = this.Project.GetActorProperties().FootTrackingEnabled;
            this.OnPropertyChanged(StringLookup.Get(-2113651215));
            // The project stores a disabled flag and the scene an enabled one, so the value is
            // negated here.
            this.scene.GroundCollisionsEnabled = !this.Project.GetActorProperties().GroundCollisionsDisabled;
            this.OnPropertyChanged(StringLookup.Get(-2113651253));
            this.scene.ShoulderTrackingEnabled = this.Project.GetActorProperties().ShoulderTrackingEnabled;
            this.OnPropertyChanged(StringLookup.Get(-2113651415));
            this.scene.SpineFlexibility = this.Project.GetActorProperties().SpineFlexibility;
            this.OnPropertyChanged(StringLookup.Get(-2113651449));
            this.scene.HeadTrackingEnabled = this.Project.GetActorProperties().HeadTrackingEnabled;
            this.OnPropertyChanged(StringLookup.Get(-2113651428));
            this.scene.UseOldTrackingAlgorithm = this.Project.GetActorProperties().UseOldTrackingAlgorithm;
            this.OnPropertyChanged(StringLookup.Get(-2113651338));
            this.scene.UseGaussianCostForTracking = this.Project.GetActorProperties().UseGaussianCostForTracking;
            this.OnPropertyChanged(StringLookup.Get(-2113651372));
            this.OnPropertyChanged(StringLookup.Get(-2113651529));
            this.scene.JointLimitsType = this.Project.GetActorProperties().JointLimitsType;
            this.OnPropertyChanged(StringLookup.Get(-2113651559));
            this.scene.PredictionType = this.Project.GetActorProperties().PredictionType;
            this.OnPropertyChanged(StringLookup.Get(-2113651473));
            this.OnPropertyChanged(StringLookup.Get(-2113539813));
            this.OnPropertyChanged(StringLookup.Get(-2113651518));
            this.OnPropertyChanged(StringLookup.Get(-2113651676));
            this.OnPropertyChanged(StringLookup.Get(-2113651708));
            // Tracking of all six body regions is turned back on at every apply, whatever the
            // project held before.
            this.scene.TrackTorso = true;
            this.OnPropertyChanged(StringLookup.Get(-2113651684));
            this.scene.TrackHead = true;
            this.OnPropertyChanged(StringLookup.Get(-2113651601));
            this.scene.TrackLeftArm = true;
            this.OnPropertyChanged(StringLookup.Get(-2113651585));
            this.scene.TrackRightArm = true;
            this.OnPropertyChanged(StringLookup.Get(-2113651632));
            this.scene.TrackLeftLeg = true;
            this.OnPropertyChanged(StringLookup.Get(-2113653852));
            this.scene.TrackRightLeg = true;
            this.OnPropertyChanged(StringLookup.Get(-2113653831));
            this.scene.ViewportBackgroundColor = this.Project.GetActorProperties().ViewportBackgroundColor;
            // Board calibration statistics are reset on each apply.
            this.KinectBoardCalibrationStatistics = CalibrationSummary.Empty;
            this.RefreshLicenseState();
        }
        public bool SupressAutoSave
        {
            get => this.supressAutoSave;
            set => this.supressAutoSave = value;
        }
        private void ValidateProjectExtension(string filePath)
        {
            var activeFormat = this.Project.GetDataPackage();
            // A missing data package, or one that is currently recording, fails with
            // InvalidOperationException before the extension is checked.
            if (activeFormat == null || activeFormat.IsRecording())
            {
                throw new InvalidOperationException(ProjectErrors.InappropriateProjectStateToPerformOperation());
            }
            if (!activeFormat.IsMatchingExtension(filePath))
            {
                // An extension mismatch reports the format's extension and only the file name,
                // without its folder.
                throw new ApplicationException(string.Format(ProjectErrors.ProjectFormatDoesNotSupportFile(), activeFormat.Extension, Path.GetFileName(filePath)));
            }
        }
        private void RefreshActorProperties()
        {
            // Notifies actor-property listeners first, then pushes the full project state to the
            // scene again.
            this.ActorProperties.OnChanged();
            this.ApplyProjectToScene();
        }
        public void SaveProjectIfAllowed()
        {
            // When auto-save is suppressed, the call returns without writing.
            if (this.SupressAutoSave)
            {
                return;
            }
            try
            {
                lock (this.saveLock)
                {
                    // Passes false for saveViewportThumbnail; a thumbnail image is still captured
                    // inside WriteProjectFile.
                    this.WriteProjectFile(false);
                }
            }
            catch (Exception)
            {
            }
        }
        private void WriteProjectFile(bool saveViewportThumbnail)
        {
            // Scene state is copied back into the project before saving: camera calibration, gyro
            // sensor headers, each character's appearance and the background color.
            this.Project.UpdateCamerasCalibration(this.scene.Cameras);
            this.Project.SetGyroSensors((from x in this.scene.GyroSensors
                                         select new GyroSensorHeader(x)).ToArray<GyroSensorHeader>());
            // Project character indices are used to index CharacterArrayVisualizer, so the
            // visualizer must hold at least as many entries as the project has characters.
            for (var i = 0; i < this.Project.GetCharacters().Length; i++)
            {
                this.Project.GetCharacters()[i].Appearance = this.scene.CharacterArrayVisualizer[i].Skin.CreateAppearance();
            }
            this.Project.GetActorProperties().ViewportBackgroundColor = this.scene.ViewportBackgroundColor;
            // The image is captured on every save; saveViewportThumbnail only controls what Save
            // does with it.
            var thumbnail = this.scene.CaptureViewportImage(ImageFileType.Jpg);
            // The saved notification is raised only when Save returns true and the project is not
            // a live session.
            if (this.Project.Save(thumbnail, saveViewportThumbnail) && !this.ProjectDescriptor.IsLiveSession)
            {
                this.eventQueue.NotifyProjectSaved(this);
            }
        }
        public bool SupressAutoPlay
        {
            get => this.supressAutoPlay;
            set => this.supressAutoPlay = value;
        }
        private void CheckVideoCompatibility(bool showLoadAssetMessage)
        {
            // Without an open video there is nothing to compare, so the check passes.
            if (!this.IsVideoOpen)
            {
                return;
            }
            string projectIsNotValidErrorMsg = null;
            // An inconsistent project for which the notification flag is set gets one attempt to
            // reprocess the video. Failure throws at once; success clears the flag and the field
            // checks below still run.
            if (this.Project.HasInconsistentProjectState())
            {
                if (this.Project.SlaveNotificationSent())
                {
                    if (!this.TryProcessVideo(showLoadAssetMessage))
                    {
                        projectIsNotValidErrorMsg = StringLookup.Get(-2113653932);
                        throw new InvalidOperationException(projectIsNotValidErrorMsg + StringLookup.Get(-2113654113));
                    }
                    this.Project.MarkAsSlaveNotificationSent(false);
                }
            }
            // The project is compared with the captured session in a fixed order, and only the
            // first mismatch is reported: frame count, frame rate, camera count, primary
            // resolution of camera 0, and then video layout.
            if (this.Project.FramesCount != this.GetCapturedSessionInfo().FramesCount)
            {
                projectIsNotValidErrorMsg = StringLookup.Get(-2113654070);
            }
            else if (Math.Abs((float)this.Project.FrameRate - (float)this.GetCapturedSessionInfo().FrameRate) > 0.1f)
            {
                projectIsNotValidErrorMsg = StringLookup.Get(-2113654264);
            }
            else if (this.Project.GetCamerasCalibration().Count != this.GetCapturedSessionInfo().VideoLayout.CamerasCount)
            {
                projectIsNotValidErrorMsg = StringLookup.Get(-2113654206);
            }
            else if (this.Project.GetCamerasCalibration()[0].ResolutionWidth != this.GetCapturedSessionInfo().PrimaryVideoWidth || this.Project.GetCamerasCalibration()[0].ResolutionHeight != this.GetCapturedSessionInfo().PrimaryVideoHeight)
            {
                projectIsNotValidErrorMsg = StringLookup.Get(-2113654384);
            }
            else if (!this.Project.GetVideoLayout().EqualTo(this.GetCapturedSessionInfo().VideoLayout))
            {
                projectIsNotValidErrorMsg = StringLookup.Get(-2113654496);
            }
            if (projectIsNotValidErrorMsg != null)
            {
                // Every mismatch fails with the same exception type, and each message gets the
                // same suffix.
                throw new InvalidOperationException(projectIsNotValidErrorMsg + StringLookup.Get(-2113654113));
            }
        }
        public override void OpenFile(string path)
        {
            // Opens the path as an animation, passing null and false for the other arguments.
            this.OpenAnimation(path, null, false);
        }
        private void ApplyCalibrationSettings(ProjectSource source, bool throwsExceptionOnFailure)
        {
            this.CalibrationSettings.AutoDetectInitialCamera = source.AutoDetectInitialCamera;
            // The field of view is overridden only when the source supplies one, and then on every
            // scene camera, narrowed from double to float.
            if (source.InitialFOVInDegrees.HasValue)
            {
                foreach (evveTix.Optics.Camera camera in this.scene.Cameras)
                {
                    camera.FieldOfViewInDegrees = (float)source.InitialFOVInDegrees.Value;
                }
            }
            this.CalibrationSettings.AutoAdjustFOV = source.AutoAdjustFOV;
            // The alignment file is loaded after the calibration flags are set, so those flags
            // stay applied even if loading fails.
            if (!string.IsNullOrEmpty(source.CalibrationAlignmentFilePath))
            {
                try
                {
                    this.LoadProjectFile(source.CalibrationAlignmentFilePath);
                }
                catch (Exception ex)
                {
                    var str2 = ExceptionExtensions.UnwrapOne(ex).Message;
                    // Depending on the flag, a failure either throws an ApplicationException
                    // carrying the message of the unwrapped exception or shows a warning and lets
                    // loading continue.
                    if (throwsExceptionOnFailure)
                    {
                        throw new ApplicationException(string.Format(StringLookup.Get(-2113654425), str2));
                    }
                    MessageService.ShowWarning(this.mainWindow, StringLookup.Get(-2113654453), str2);
                }
            }
        }
        public string OpenedAnimationFilePathName
        {
            get => this.openedAnimationFilePathName;
            private set
            {
                this.openedAnimationFilePathName = value;
            }
        }
        private void ApplyMotionFile(ModelAsset asset, string path)
        {
            // The full path is the one later stored as the project path and in the character
            // descriptor.
            path = Path.GetFullPath(path);
            // Whether the asset has a motion profile for the scene's character decides between the
            // two branches below and between the two frame layouts in the loop.
            var motionProfile = asset.GetMotionProfile(this.scene.Character3D);
            if (motionProfile != null)
            {
                this.AdvancedMotionTransferEnabled = motionProfile.AdvancedMotionTransfer;
            }
            var noProfile = motionProfile == null;
            if (noProfile)
            {
                // Without a profile, the character slot and scene character state are cleared, and
                // the character's height is taken from the asset's skeleton.
                this.characterSlots[this.SelectedCharacterIndex] = CharacterState.Null;
                this.scene.SetCharacterState(null);
                // A reference pose with zero height takes its translation from the first pose, so
                // the asset must contain at least one pose here.
                if (asset.GetSkeleton().RefPose.Translation.Y == 0f)
                {
                    asset.GetSkeleton().RefPose.Translation = asset.GetPoses()[0].Translation;
                }
                // The height becomes the measured factor times the default height: a factor of 1.1
                // with a default of 1.75 gives 1.925.
                var adjustment = CharacterHeight.MeasureCharacterHeightAdjustmentFactor(this.scene.Character3D, asset.GetSkeleton());
                this.Project.GetCharacters()[this.Project.CurrentCharacterIndex].Appearance.Height = adjustment * this.scene.Character3D.DefaultHeight;
            }
            else
            {
                // With a profile, the slot records the file path and profile, side-by-side display
                // is turned on, and the actor keeps the character's default height.
                this.characterSlots[this.SelectedCharacterIndex] = new CharacterState(CharacterDescriptor.FromPath(path), motionProfile);
                this.scene.SetCharacterState(asset.GetSkeleton());
                this.SideBySideEnabled = true;
                this.ActorProperties.Height = this.scene.Character3D.DefaultHeight;
            }
            this.RefreshAllViews2();
            this.Project.ProjectPath = path;
            this.Project.SetLocalRefPose(asset.GetLocalRefPose());
            this.Project.FramesCount = asset.GetPoses().Length;
            // Builds one CaptureFrame per asset pose; the capacity is preset to the pose count,
            // which also becomes FramesCount.
            var bonesTransforms = new List<CaptureFrame>(asset.GetPoses().Length);
            for (var i = 0; i < asset.GetPoses().Length; i++)
            {
                var bonesTransform = new CaptureFrame();
                // Without a profile, Bones and KinematicChain both start as copies of the pose.
                // Leaf bones (those with no children) in Bones are then reset to the T-pose
                // rotation, while KinematicChain keeps the raw values. Bone index j is used on the
                // pose's rotations, so each pose needs at least as many rotations as the scene
                // character has bones.
                if (noProfile)
                {
                    bonesTransform.Bones = asset.GetPoses()[i].Clone();
                    bonesTransform.KinematicChain = asset.GetPoses()[i].Clone();
                    for (var j = 0; j < this.scene.Character3D.Bones.Count; j++)
                    {
                        if (this.scene.Character3D.Bones[j].Children.Count == 0)
                        {
                            bonesTransform.Bones.Rotations[j] = this.scene.Character3D.TPose.Rotations[j];
                        }
                    }
                }
                else
                {
                    // With a profile, the raw pose goes to NoSkinning, and Bones and
                    // KinematicChain start from copies of the character's T-pose.
                    bonesTransform.NoSkinning = asset.GetPoses()[i].Clone();
                    bonesTransform.Bones = this.scene.Character3D.TPose.Clone();
                    bonesTransform.KinematicChain = this.scene.Character3D.TPose.Clone();
                }
                bonesTransforms.Add(bonesTransform);
            }
            this.Project.SetFrames(bonesTransforms);
        }
        public void RefreshMotionFrames()
        {
            // Reloads the frame player from the project's current frames and local reference pose,
            // as LoadDefaultProject does after it assigns a new project.
            this.GetFramePlayer().Load(this.Project.GetFrames(), this.Project.GetLocalRefPose());
        }
        public void ResetScene(bool throwsExceptionOnFailure)
        {
            // Tracking stops before the scene is cleared. ClearScene leaves Project null, so
            // LoadDefaultProject must run before LoadProject and ResetCurrentFrame touch the
            // project.
            this.StopAllTracking();
            this.ClearScene();
            this.LoadDefaultProject();
            this.LoadProject(null, throwsExceptionOnFailure);
            this.ResetCurrentFrame();
        }
        private void ClearScene()
        {
            this.PublishRefreshRequest();
            // Setting null detaches the old project's callbacks and clears the queue, but skips
            // ApplyProjectToScene.
            this.Project = null;
            this.FixedCurrentFrame = 0;
            // The video format falls back to 640 by 480 with an empty descriptor, and the camera
            // count drops to zero.
            this.scene.SetVideoFormat(640, 480, 1, ProjectDescriptor2.Empty);
            this.scene.SetCameraCount(0);
            this.ReleaseBackgrounds();
            this.scene.CameraArrayExtrinsicsVisualizer.Project = null;
            this.scene.CameraArrayIntrinsicsVisualizer.Project = null;
            this.scene.Kinect3DBoardVisualizer.Project = null;
            this.scene.SetCharacterState(null);
            this.ActorProperties.Height = Character3D.DefaultHeight;
            this.characterSlots = null;
            this.OpenedAnimationFilePathName = null;
            this.ClearCameraPositions();
            // Invoke blocks until HideVideo has run, so the video is hidden before ClearScene
            // returns.
            this.Dispatcher.Invoke(new Action(this.HideVideo));
            // BeginInvoke only queues the collection, which runs later when the dispatcher reaches
            // it. The second Collect reclaims objects released by the finalizers that the first
            // pass let run.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }), new object[] { });
        }
        private void LoadDefaultProject()
        {
            // Assigning through the setter wires the callbacks and applies the settings to the
            // scene. The frame player is then loaded, and the characters are initialized last.
            this.Project = this.CreateProjectDocument();
            this.GetFramePlayer().Load(this.Project.GetFrames(), this.Project.GetLocalRefPose());
            this.InitializeCharacters();
        }
    }
}
