/*
 * Runs a motion-capture tracking session on top of a scene controller. The constructor wires
 * scene, selection, undo and timeline events, then builds the opacity settings, the batch model,
 * the biomech editor and the live-status helpers. Tracking modes for head, feet and hands live in
 * the project options. Getters hide DNN tracking when AI features cannot apply, and setters reset
 * tracking jobs, raise property notifications and raise jitter removal for DNN tracking. Height
 * estimation and AI pose recovery run inside StatusWindow.ShowAndInvoke, and a helper closure
 * marshals the work onto the session's Dispatcher and blocks until it ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using App.Views;
using brideRo;
using cytaRia;
using evveTix.Biomech.Editor;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.DnnIK;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Realtime;
using evveTix.Optics;
using zensaNix.ProcessingProgressBar;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
	private int[] headBoneIndices;

	private int[] footBoneIndices;

	private int[] handBoneIndices;

	private static int[] auxiliaryJointIndices;

	private static readonly int[] TrustedJointIndices;

	private static int[] CorrelationJointIndices;

	private static Tuple<int, int>[] JointPairs;

	private EventHandler<VersionCheckEventArgs> versionCheckHandlers;

	private PoseTrackerBase poseTracker;

	private TrackingJob trackingJob;

	private SharpDX.Matrix[] cameraMatrices;

	private BoardCalibrator boardCalibrator;

	private MotionProject project;

	private IActorFactory actorFactory;

	private EventHandler changeHandlers;

	private bool isInitialized;

	private bool isRefreshing;

	private string statusMessage;

	private GroundPlaneFitter calibrator;

	private bool floorSettingRequired;

	private bool isApplyingScale;

	private bool isPlaybackPaused;

	/// <summary>
	/// Starts from the per-user registry value under the same key the HideAIBasedFeatures setter
	/// writes, defaulting to false, so the choice persists between sessions.
	/// </summary>
	private bool hideAIBasedFeatures = RegistryHelper.RestoreBooleanValue(ResourceStrings4.GetString(-194629002), defaultValue: false);

	private double ignoreJointRatio = 0.5;

	private InverseKinematics inverseKinematics = new InverseKinematics();

	private readonly ObservableCollection<CameraViewModel> trackingTargets = new ObservableCollection<CameraViewModel>();

	public EventHandler<CalibrationEventArgs> CalibrationCompleted;

	private WeightedProgressTask activeOperation;

	private CalibrationSummary boardStatistics = CalibrationSummary.Empty;

	private CalibrationResult markerStatistics = CalibrationResult.Empty;

	private CalibrationReport cameraMode = CalibrationReport.Instance;

	private MultiCameraSystemCalibrationStatistics calibrationStatistics = new MultiCameraSystemCalibrationStatistics();

	private static readonly int[] bodyJointIndices;

	private static readonly int[] boneIds;

	private static readonly Dictionary<int, int> jointIndexMap;

	private static readonly float[] jointWeights;

	private static readonly Tuple<int, int>[] boneLinks;

	private BoxTrackerBase boxTracker2;

	private LiveStatusViewModel liveStatusModel;

	private DepthTrackingSession liveStatusHelper;

	private int frameIndex;

	private static readonly string exportPath;

	private static readonly string DefaultFileName;

	private static readonly string DefaultFolder;

	private static readonly Regex DateTokenPattern;

	private string destinationFileName;

	private IDataSink jitterRemovalKind = NullMotionSink.Instance;

	private IByteSink timelineState;

	private bool isTimelinePlaying;

	private readonly LiveSourceGroup busyGate = new LiveSourceGroup();

	private int inferenceBatchSize = 31455;

	private readonly Dispatcher uiDispatcher;

	private readonly GraphicsDevice graphicsDevice;

	private readonly ContentManager contentManager;

	private readonly ISceneController animationEditor;

	private readonly TimelineFrameSync sceneCallbacks;

	private CharacterPoseController[] characterMocaps;

	private readonly IDataMapper clipLoader = new SessionFactory();

	private readonly CharacterViewport scene;

	private SceneJobQueue cameraRig;

	private double currentPoseCost;

	private readonly FloatSetting scaleSetting;

	private readonly FloatSetting depthLayer;

	private int? pendingFrame;

	private int evaluationCount;

	private double evaluationRate;

	private readonly object projectLock = new object();

	private KeyFrameHandler headPoseFilter;

	private KeyFrameHandler footPoseFilter;

	private ActorCollection actorCollection;

	private bool canToggleHeadTracking = true;

	private bool advancedTransfer = true;

	private bool canToggleHandTracking = true;

	private PoseEditSession contentLoader;

	private CharacterPoseTrack frameTimer;

	private bool disposed;

	private Light keyLight;

	public EventHandler ClothingTrackingFinished;

	public EventHandler TrackingFinished;

	private TimedProcess characterSet;

	public EventHandler<FramesPerSecondEventArgs> PassCompleted;

	public EventHandler<FramesPerSecondEventArgs> JobStateChanged;

	private TimelineClip activeClip;

	private int characterIndex;

	private int highlightEndIndex;

	private readonly SkeletonHistory undoHistory = new SkeletonHistory();

	/// <summary>
	/// Declared volatile so that a write on one thread is seen by reads on other threads without
	/// further locking.
	/// </summary>
	private volatile bool isCancelRequested;

	private nint windowHandle;

	private readonly ProcessingProgressBarViewModel progressViewModel = new ProcessingProgressBarViewModel();

	private string projectPath;

	private Window ownerWindow;

	private string calibrationPath;

	private string logPath;

	private string lastExportPath;

	private string cameraPath;

	private string lastSessionPath;

	private readonly BatchViewModel batchModel;

	private readonly BiomechEditor biomechEditor;

	private readonly GpuViewModel frameSource = new GpuViewModel();

	private static bool? cachedNvArSupport;

	private Visibility biomechTabVisibility = Visibility.Collapsed;

	private TimelineClip selectedClip;

	private EventHandler movementDirectionChangedHandlers;

	private EventHandler selectionChangedHandlers;

	public MotionCaptureSession(ISceneController sceneController, IActorFactory factory)
	{
		// Holds the dispatcher of whichever thread runs the constructor, not a global UI
		// dispatcher.
		uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
		contentManager = sceneController.Scene.Content;
		graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(contentManager);
		animationEditor = sceneController;
		scene = sceneController.Scene;
		actorFactory = factory;
		// Every selection change in the scene controller commits the current pose through
		// CommitCurrentPose before the new selection is worked on.
		sceneController.AddSelectionChanged(new EventHandler((sender, e) => CommitCurrentPose()));
		((GizmoBehaviour)sceneController.GetTag()).SetTarget(this);
		// Handles two scene properties, identified only by resource keys: one is relayed as a
		// change of a session property, and the other resyncs camera calibrations with false
		// passed in.
		scene.PropertyChanged += (sender, e) =>
		{
			string propertyName = e.PropertyName;
			if (propertyName == ResourceStrings4.GetString(-194617781))
			{
				RaisePropertyChanged(ResourceStrings4.GetString(-194617760));
			}
			else if (propertyName == ResourceStrings4.GetString(-194617785))
			{
				SyncCameraCalibrations(false);
			}
		};
		scene.SelectedCharacterChanged += OnSelectedCharacterChanged;
		scene.PoseChanged += OnTransformDelta;
		// The frame sync is given this session and its Dispatcher, and it is enabled straight
		// away, before the project is bound below.
		sceneCallbacks = new TimelineFrameSync(this, Dispatcher);
		sceneCallbacks.IsEnabled = true;
		// Each undo-history status change raises a property notification so that bindings
		// depending on undo state read it again.
		undoHistory.AddStatusChangedHandler(new EventHandler((sender, e) => RaisePropertyChanged(ResourceStrings4.GetString(-194617845))));
		BindProject();
		scene.AddCostFunctionChangedHandler(OnProjectChanged);
		// Each FloatSetting pairs a resource-keyed name with setter and getter delegates; the
		// depth one reads scene.DepthOpacity directly instead of going through a helper getter.
		scaleSetting = new FloatSetting(this, ResourceStrings4.GetString(-194628947), SetVideoOpacityValue, GetVideoOpacityValue);
		depthLayer = new FloatSetting(this, ResourceStrings4.GetString(-194628935), SetDepthOpacityValue, () => scene.DepthOpacity);
		batchModel = CreateTimelineHelper();
		biomechEditor = CreateBiomechEditor();
		InitializeLiveStatus();
		CreateLiveStatusHelper();
		// Both requirement flags start cleared, so a new session does not demand floor or scale
		// setup until something sets them.
		RequireFloorSetting = false;
		RequireScaleSetting = false;
		// Adds OnFrameChanged to the TrackingFinished delegate, so raising it when tracking
		// finishes also runs the frame-change handling.
		TrackingFinished += OnFrameChanged;
	}

	public bool ShowRawAISkeleton
	{
		get
		{
			// True only for RawAISkeleton; every other DnnSkeleton mode reads as false.
			return Scene.DnnSkeleton == CharacterViewport.DnnSkeletonMode.RawAISkeleton;
		}
		set
		{
			// Compares with the current state first, so setting the same value neither writes the
			// mode nor raises a notification.
			if (value != ShowRawAISkeleton)
			{
				// Turning the raw skeleton off selects the other DnnSkeleton mode; any mode other
				// than RawAISkeleton reads back as false.
				Scene.DnnSkeleton = ((!value) ? CharacterViewport.DnnSkeletonMode.RawAISkeletonOff : CharacterViewport.DnnSkeletonMode.RawAISkeleton);
				RaisePropertyChanged(ResourceStrings4.GetString(-194628904));
			}
		}
	}

	public bool HideAIBasedFeatures
	{
		get
		{
			return hideAIBasedFeatures;
		}
		set
		{
			// Nothing is stored or raised unless the value actually changes.
			if (value != hideAIBasedFeatures)
			{
				hideAIBasedFeatures = value;
				// Writes the flag under the same registry key that the field initializer reads, so
				// the next session starts with this value.
				RegistryHelper.StoreValueForCurrentUser(ResourceStrings4.GetString(-194629002), value);
				// A long run of notifications is needed because CanApplyNvAR reads this flag, and
				// the tracking-mode getters, the mode lists and AutoRecoverWithAI all read
				// CanApplyNvAR.
				RaisePropertyChanged(ResourceStrings4.GetString(-194628896));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622198));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622179));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622171));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622142));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622105));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622055));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622048));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622025));
				RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
				RaisePropertyChanged(ResourceStrings4.GetString(-194621967));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622439));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622403));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622369));
				// Hiding AI features also stores false through StoreRegistryFlag; showing them
				// again leaves that stored flag as it is.
				if (value)
				{
					StoreRegistryFlag(false);
				}
			}
		}
	}

	private static string GetAlgorithmDescription(TrackingMode a)
	{
		// Reads the DescriptionAttribute of the enum member through reflection. The value must be
		// a named member whose field carries the attribute, or indexing the member array or
		// reading Description fails.
		return a.GetType().GetMember(a.ToString())[0].GetCustomAttribute<DescriptionAttribute>().Description;
	}

	public IEnumerable<KeyValuePair<TrackingMode, string>> SupportedTrackingModes
	{
		get
		{
			// Built lazily, so every enumeration checks CanApplyNvAR again; TrackDnn is dropped
			// whenever AI tracking cannot apply.
			return from a in Enum.GetValues(typeof(TrackingMode)).Cast<TrackingMode>()
				where a != TrackingMode.TrackDnn || CanApplyNvAR
				select new KeyValuePair<TrackingMode, string>(a, GetAlgorithmDescription(a));
		}
	}

	/// <summary>
	/// Hands reuse the filtered list but exclude classic Track, so their choices can never include
	/// it.
	/// </summary>
	public IEnumerable<KeyValuePair<TrackingMode, string>> SupportedTrackingModesForHands => from a in SupportedTrackingModes
		where a.Key != TrackingMode.Track
		select a;

	public TrackingMode HeadTrackingMode
	{
		get
		{
			// An effective value: a stored TrackDnn is reported as DoNotTrack while NvAR cannot
			// apply, but the stored option itself is left unchanged.
			TrackingMode trackingMode2 = Project.GetOptions().HeadTrackingMode;
			if (!CanApplyNvAR && trackingMode2 == TrackingMode.TrackDnn)
			{
				trackingMode2 = TrackingMode.DoNotTrack;
			}
			return trackingMode2;
		}
		set
		{
			// Compares with the effective getter. If TrackDnn is stored but NvAR cannot apply,
			// setting DoNotTrack is a no-op and TrackDnn stays stored.
			if (value != HeadTrackingMode)
			{
				ResetTrackingJobs();
				Project.GetOptions().HeadTrackingMode = value;
				// The scene's head-tracking flag is true only for classic Track; TrackDnn leaves
				// it false.
				scene.HeadTrackingEnabled = value == TrackingMode.Track;
				RaisePropertyChanged(ResourceStrings4.GetString(-194622048));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622338));
				RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
				// DNN head tracking raises Head jitter removal to at least 2. A level of 0 or 1
				// becomes 2, a level of 3 stays 3, and switching away never lowers it again.
				if (value == TrackingMode.TrackDnn && Project.GetOptions().JitterRemovalOptions.Head < 2)
				{
					Project.GetOptions().JitterRemovalOptions.Head = 2;
				}
			}
		}
	}

	public TrackingMode FootTrackingMode
	{
		get
		{
			TrackingMode trackingMode2 = Project.GetOptions().FootTrackingMode;
			if (!CanApplyNvAR && trackingMode2 == TrackingMode.TrackDnn)
			{
				trackingMode2 = TrackingMode.DoNotTrack;
			}
			return trackingMode2;
		}
		set
		{
			if (value != FootTrackingMode)
			{
				ResetTrackingJobs();
				Project.GetOptions().FootTrackingMode = value;
				scene.FootTrackingEnabled = value == TrackingMode.Track;
				RaisePropertyChanged(ResourceStrings4.GetString(-194622055));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622312));
				RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
				// Both legs are raised to at least 2 independently. For example, LeftLeg 1 and
				// RightLeg 4 become 2 and 4.
				if (value == TrackingMode.TrackDnn)
				{
					if (Project.GetOptions().JitterRemovalOptions.LeftLeg < 2)
					{
						Project.GetOptions().JitterRemovalOptions.LeftLeg = 2;
					}
					if (Project.GetOptions().JitterRemovalOptions.RightLeg < 2)
					{
						Project.GetOptions().JitterRemovalOptions.RightLeg = 2;
					}
				}
			}
		}
	}

	public TrackingMode HandTrackingMode
	{
		get
		{
			// Built from one boolean option plus NvAR availability, so only DoNotTrack or TrackDnn
			// can come back and Track never does.
			if (!Project.GetOptions().HandTrackingDnnEnabled || !CanApplyNvAR)
			{
				return TrackingMode.DoNotTrack;
			}
			return TrackingMode.TrackDnn;
		}
		set
		{
			if (value != HandTrackingMode)
			{
				ResetTrackingJobs();
				// Any value other than TrackDnn stores false. Setting Track while the getter
				// reports DoNotTrack passes the guard, resets the jobs and stores false again.
				Project.GetOptions().HandTrackingDnnEnabled = value == TrackingMode.TrackDnn;
				RaisePropertyChanged(ResourceStrings4.GetString(-194622025));
				RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
				if (value == TrackingMode.TrackDnn)
				{
					if (Project.GetOptions().JitterRemovalOptions.LeftArm < 2)
					{
						Project.GetOptions().JitterRemovalOptions.LeftArm = 2;
					}
					if (Project.GetOptions().JitterRemovalOptions.RightArm < 2)
					{
						Project.GetOptions().JitterRemovalOptions.RightArm = 2;
					}
				}
			}
		}
	}

	/// <summary>
	/// True only when more than one choice remains for hands after TrackDnn and Track have been
	/// filtered out.
	/// </summary>
	public bool IsHandTrackingModeAvailable => SupportedTrackingModesForHands.Count() > 1;

	public bool IsEnvironmentCompatibleWithNvAR
	{
		get
		{
			// Needs at least one compatible GPU adapter, and then also the 64-bit Windows 10
			// check; with no compatible adapter the OS check is skipped.
			if (GpuCatalog.GetCompatibleAdapters().Any((evveTix.SharpDXIntegration.GpuInfo a) => a.IsCompatible))
			{
				return GpuSupport.Is64BitWindows10();
			}
			return false;
		}
	}

	public bool CanApplyNvAR
	{
		get
		{
			// All of these must hold: a project with a video file that is not a live session, and
			// either an Action project with exactly one character or a Calibration project. Depth
			// video also needs a camera list and the finalized flag. Only after that does the hide
			// flag decide.
			if (Project != null && Project.HasVideoFile() && !Project.ProjectDescriptor.IsLiveSession && ((Project.GetSubKind() == ProjectSubKind.Action && CharacterCount == 1) || Project.GetSubKind() == ProjectSubKind.Calibration) && (!Scene.IsDepthVideo || (Project.GetCameraList() != null && Project.GetFinalizedFlag())))
			{
				return !HideAIBasedFeatures;
			}
			return false;
		}
	}

	/// <summary>
	/// A constant false; no state makes it true.
	/// </summary>
	public bool CanApplyNvARDebug => false;

	public bool AutoRecoverWithAI
	{
		get
		{
			// The stored option counts only while NvAR can apply, so it reads false whenever AI
			// features are unavailable, whatever is stored.
			if (Project != null && Project.GetOptions().AutoRecoverWithAI)
			{
				return CanApplyNvAR;
			}
			return false;
		}
		set
		{
			// Compares with the stored option, not the effective getter, and a null project makes
			// the setter do nothing.
			if (Project != null && Project.GetOptions().AutoRecoverWithAI != value)
			{
				ResetTrackingJobs();
				Project.GetOptions().AutoRecoverWithAI = value;
				RaisePropertyChanged(ResourceStrings4.GetString(-194621967));
				RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622369));
				// Enabling AI recovery also turns off UseOldTrackingAlgorithm; disabling it leaves
				// that setting alone.
				if (value)
				{
					UseOldTrackingAlgorithm = false;
				}
			}
		}
	}

	private int GetCameraCount()
	{
		return Project.GetCameras().Count;
	}

	private void ResetAIFeatures()
	{
		// Releases the shared resources and the box tracker first, then notifies every
		// AI-dependent property so that bindings read the new availability.
		ReleaseResources();
		DisposeBoxTracker();
		RaisePropertyChanged(ResourceStrings4.GetString(-194622198));
		RaisePropertyChanged(ResourceStrings4.GetString(-194622179));
		RaisePropertyChanged(ResourceStrings4.GetString(-194622171));
		RaisePropertyChanged(ResourceStrings4.GetString(-194622142));
		RaisePropertyChanged(ResourceStrings4.GetString(-194622055));
		RaisePropertyChanged(ResourceStrings4.GetString(-194622048));
		RaisePropertyChanged(ResourceStrings4.GetString(-194622025));
		RaisePropertyChanged(ResourceStrings4.GetString(-194622105));
		RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
		RaisePropertyChanged(ResourceStrings4.GetString(-194621967));
		RaisePropertyChanged(ResourceStrings4.GetString(-194622439));
		RaisePropertyChanged(ResourceStrings4.GetString(-194622403));
		RaisePropertyChanged(ResourceStrings4.GetString(-194622369));
	}

	/// <summary>
	/// The main window's AI commands: estimates the actor's height with the body-pose network.
	/// </summary>
	public void EstimateActorHeight(bool useRawPose)
	{
		EstimateBodyHeight(useRawPose);
	}

	public void EstimateBodyHeight(bool useRawPose)
	{
		// The closure carries this session and the raw-pose choice into the work that StatusWindow
		// runs.
		BodyHeightEstimation estimation = new BodyHeightEstimation
		{
			viewer = this,
			useRawPose = useRawPose
		};
		// Each precondition returns early in turn: tracking must be possible, tracking is stopped,
		// the calibration must be valid and the DNN tracker must start; only an invalid
		// calibration shows an error here.
		if (!CanTrack())
		{
			return;
		}
		StopTracking();
		TrackingOptions trackingOptions = Scene.TrackingOptions;
		if (!trackingOptions.Calibration.IsValid())
		{
			ShowTrackingError();
			return;
		}
		if (!InitializeDnnTracker())
		{
			return;
		}
		// Checked before the estimation runs; if the current frame lacked a raw pose, the region
		// of interest is reprocessed after a successful estimation.
		bool hasMissingRawPose = HasMissingRawPose(CurrentFrame);
		estimation.estimationFailed = false;
		StatusWindow.ShowAndInvoke(new Action(estimation.RunOnDispatcher), ResourceStrings4.GetString(-194622302), false, true);
		// A failure flagged by the closure surfaces only after the status window returns, as an
		// ApplicationException with localized text, and skips the frame updates below.
		if (estimation.estimationFailed)
		{
			throw new ApplicationException(LocalizedStrings3.GetResourceText1());
		}
		if (hasMissingRawPose)
		{
			ReprocessRegionOfInterest();
		}
		UpdateCurrentFramePoses();
	}

	private Pose3D ApplyDnnPose(PoseStore.DnnPoseKind kind, int frame, Character3D character, PoseStore poseStore, Pose3D initialPose)
	{
		JointLimitApplier limitApplier = new JointLimitApplier
		{
			Owner = this,
			LimitFlags = GetTrackingFlags()
		};
		PoseStore.PoseEntry entry = poseStore.GetOrCreateEntry(kind);
		// Depth video also supplies the predicted pose of each stored body pose, in dictionary
		// enumeration order; otherwise null is passed.
		PoseData3[] bodyPoses = Scene.IsDepthVideo ? entry.GetBodyPoses().Select((KeyValuePair<int, PoseStore.BodyPose> t) => t.Value.GetPredictedPose()).ToArray() : null;
		// Inverse kinematics gets the stored pose data, the tracking flags and the initial pose,
		// plus the limit applier's callback, which it can call while solving.
		return inverseKinematics.Apply(frame, character, entry.GetPoseData(), bodyPoses, limitApplier.LimitFlags, initialPose, limitApplier.ApplyLimits);
	}

	public FrameFlags2 GetTrackingFlags()
	{
		// Each flag needs both the calibration flag of its body part and an effective mode other
		// than DoNotTrack. For example, a calibrated head with TrackDnn stored but NvAR
		// unavailable reads as DoNotTrack, so IsLocked is false.
		FrameFlags2 result = default(FrameFlags2);
		result.IsVisible = Scene.TrackingOptions.Calibration.LeftLeg && FootTrackingMode != TrackingMode.DoNotTrack;
		result.IsTracked = Scene.TrackingOptions.Calibration.RightLeg && FootTrackingMode != TrackingMode.DoNotTrack;
		result.IsLocked = Scene.TrackingOptions.Calibration.Head && HeadTrackingMode != TrackingMode.DoNotTrack;
		result.IsEnabled = Scene.TrackingOptions.Calibration.LeftArm && HandTrackingMode != TrackingMode.DoNotTrack;
		result.IsSelected = Scene.TrackingOptions.Calibration.RightArm && HandTrackingMode != TrackingMode.DoNotTrack;
		return result;
	}

	public void RecoverPoseWithAI(int index)
	{
		JointClosure closure = new JointClosure
		{
			Owner = this,
			Index = index
		};
		// A null frame entry or a null KeyPose2 shows the pose error for the head; otherwise
		// recovery runs inside the status window.
		if (Project.GetFrames()[closure.Index]?.KeyPose2 == null)
		{
			ShowPoseError(BodyPart.Head);
		}
		else
		{
			StatusWindow.ShowAndInvoke(new Action(closure.RunRefreshOnDispatcher), ResourceStrings4.GetString(-194622258), false, true);
		}
	}

	int ITrackingSession.GetCurrentFrameIndex()
	{
		return CurrentFrame;
	}

	/// <summary>
	/// These return the arrays themselves, so callers share the same instances as the session.
	/// </summary>
	public int[] HeadRelatedJoints => headBoneIndices;

	public int[] FeetRelatedJoints => footBoneIndices;

	public int[] HandsRelatedJoints => handBoneIndices;

	/// <summary>
	/// Captures the session and frame index so the recovery can run as an Action inside
	/// StatusWindow.ShowAndInvoke.
	/// </summary>
	private sealed class JointClosure
	{
		public MotionCaptureSession Owner;

		public int Index;

		public Action cachedAction;

		internal void RunRefreshOnDispatcher()
		{
			// The refresh delegate is created once and then reused on later runs of the same
			// closure.
			if (cachedAction == null)
			{
				cachedAction = new Action(RefreshFrame);
			}
			// InvokeAsync queues the refresh on the session's Dispatcher, and Wait blocks the
			// calling thread until it has run, so the status window sees the work finished.
			Owner.Dispatcher.InvokeAsync(cachedAction).Wait();
		}

		internal void RefreshFrame()
		{
			// Rotations are reset before the head pose is applied, so the new pose is not combined
			// with the old one.
			Owner.ResetJointRotations(Index, Owner.headBoneIndices);
			Owner.ApplyHeadPose(Index, true);
		}
	}
}
