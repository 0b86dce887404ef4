/*
 * Composes a motion-capture character scene from visualizer components and draws it each frame.
 * Update builds and registers the components, marks content as loaded and creates the pose cost
 * function. LoadProject and SetCharacterAppearances then reconfigure the cameras and characters.
 * Draw feeds the current camera's textures into the video and depth renderers, can evaluate a
 * pose-mismatch cost, fills the head-up labels and draws the components in two passes. The
 * selected character index, the selected bone, the per-camera calibration tables (guarded by one
 * lock) and the cost-function options cache are shared across these paths. Selecting a bone moves
 * the character selection to that bone's owner, and selecting a character restores the bone last
 * chosen on it.
 */
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Optics;
using evveTix.SceneGraph;
using evveTix.SharpDXIntegration;

using velveMex;
using App.Views;

public sealed partial class CharacterViewport : Scene2
{
	/// <summary>
	/// Starting value of viewportBackgroundColor. Any background other than Color.Gray gives the
	/// camera overlay a white tint.
	/// </summary>
	public static readonly SharpDX.Color DefaultBackground = new Color(125, 144, 163);

	private GridOverlay groundPlaneVisualizer;
	private CharacterCollection characterArrayVisualizer;
	/// <summary>
	/// Index into both characterArrayVisualizer and targetCharacters, so the two collections are
	/// kept the same length by SetCharacterAppearances.
	/// </summary>
	private int selectedCharacterIndex;
	/// <summary>
	/// Public delegate field rather than an event. The SelectedCharacterIndex setter invokes it
	/// only when the index actually changes.
	/// </summary>
	public EventHandler SelectedCharacterChanged;
	protected ActorAppearance defaultAppearance;
	/// <summary>
	/// Per-camera texture arrays, indexed by camera index. Draw reads them at CurrentCameraIndex,
	/// and a null array means there is no video for that role.
	/// </summary>
	private Texture2DBase[] primaryForeground;
	private TextureBuffer[] primaryBackground;
	private Texture2DBase[] secondaryForeground;
	private TextureBuffer[] secondaryBackground;
	protected DepthColorRenderer videoRenderer;
	protected TextureOverlayRenderer depthRenderer;
	private IReadOnlyList<IServiceProvider> serviceProviders;
	/// <summary>
	/// The full set of content managers. contentManagersDual holds the subset chosen through
	/// GpusInUse, and ContentManagers prefers that subset when it is set.
	/// </summary>
	private ContentManager[] contentManagers;
	private ContentManager[] contentManagersDual;
	/// <summary>
	/// Opacity asked for by the user. It reaches videoRenderer only while ShowPoseMismatch is off,
	/// because mismatch display forces opacity 1.
	/// </summary>
	private float requestedVideoOpacity;
	private bool showPoseMismatch;
	private SkeletonDisplayMode showSkeletons;
	private SkeletonColorScheme skeletonColor;
	private DnnSkeletonMode dnnSkeleton;
	private bool showMarkers = true;
	private bool showAllMarkers;
	private ResidualsDisplayMode showResiduals;
	private double residualsScale = 1d;
	private bool showClusteredDepthObjects;
	private CameraFusionRenderer clusteredDepthObjectsVisualizer;
	/// <summary>
	/// Edit mode starts on. It dims the unselected characters and enables the second, overlay
	/// drawing pass in Draw.
	/// </summary>
	private bool editMode = true;
	/// <summary>
	/// Set at the end of Update. Draw and EnsureCostFunction do nothing until it is true.
	/// </summary>
	private bool contentLoaded;
	/// <summary>
	/// Re-entrancy guard for SetCharacterAppearances. Draw also returns early while it is set, so
	/// no frame is drawn from a half-replaced character set.
	/// </summary>
	private bool initializingProject;
	protected CameraOverlayRenderer cameraArray;
	private PropVisualizer gyroSensors;
	public readonly MarkerOverlay MarkerLayer = new MarkerOverlay();
	public readonly SkeletonOverlayRenderer SkeletonLayer = new SkeletonOverlayRenderer();
	public readonly BoneDirectionLayer BoneDirectionsLayer = new BoneDirectionLayer();
	/// <summary>
	/// One slot per character, parallel to characterArrayVisualizer. A slot stays null until
	/// SetTargetCharacter fills it.
	/// </summary>
	private Skeleton[] targetCharacters;
	private ModelInstanceList targetCharacterArrayVisualizer;
	private List<Camera> cameras;
	private IList<Camera> secondaryCaptureCameras;
	private int currentCameraIndex;
	private TrackingOptions trackingOptions;
	private bool hideBackground;
	private SharpDX.Color viewportBackgroundColor = DefaultBackground;
	private bool suppressCostFunctionGenerationSizeChange;
	/// <summary>
	/// Offscreen render target sized to the back buffer. Resize recreates it, and PickColorAt
	/// renders the video into it to sample a pixel.
	/// </summary>
	private RenderTarget2D futureTransfer;
	/// <summary>
	/// Created lazily by EnsureCostFunction and disposed by InvalidateCostFunction. It is null
	/// whenever content is not loaded or it was just invalidated.
	/// </summary>
	private SwitchableBuffer costFunctionPose;
	/// <summary>
	/// Holds the cost-function options while no cost function exists. Its values are copied into
	/// each new cost function, so the settings survive a rebuild.
	/// </summary>
	private CostFunctionOptionsState costFunctionOptionCache = new CostFunctionOptionsState();
	private event EventHandler costFunctionGenerated;
	/// <summary>
	/// The four calibration arrays are per camera and are read and replaced only under
	/// threadSafeProjectionDataSwapLock. The getters reallocate an array when its length no longer
	/// matches the camera count.
	/// </summary>
	private IDepthToColorApproximation[] depthToColorApproximations;
	private IDepthToCameraSpaceTable[] depthToCameraSpaceTables;
	private IDepthCorrectionShiftsTable[] depthCorrectionShifts;
	private IDepthSensorInfo[] depthSensorInfos;
	private Bone3D selectedBone;
	private SkeletonJoint selectedImportedBone;
	/// <summary>
	/// Maps a character index to the value its selected bone returned from GetDepth. The
	/// SelectedCharacterIndex setter uses that value as an index into Bones to restore the
	/// selection.
	/// </summary>
	private readonly Dictionary<int, int> selectedBoneIndices = new Dictionary<int, int>();
	public EventHandler<PoseEventArgs> PoseChanged;

	public CharacterViewport()
	{
		ProjectDescriptor = SessionViewPolicy.Default;
		// The calibration flags are constructed with true. TrackTorso, TrackHead and the limb
		// properties read and write them.
		trackingOptions = new TrackingOptions { Calibration = new TrackingFlags(true) };
	}

	internal CameraOverlay KinectFloorPointsVisualizer { get; private set; }

	public CalibrationOverlay Kinect3DBoardVisualizer {get; protected set;}

	public evveTix.CharacterAnimation.Character3D Character3D
	{
		get { return Character3DVisualizer.Character3D; }
	}

	public bool GroundHeightCorrectionOn {
		get { return GroundPlaneVisualizer.Elevated; }
		set {GroundPlaneVisualizer.Elevated = value;}
	}
	public GridOverlay GroundPlaneVisualizer {
		get {return groundPlaneVisualizer;}}
	/// <summary>
	/// Resolved through SelectedCharacterIndex, so it follows the selection, as do Character3D and
	/// TargetCharacter3DVisualizer.
	/// </summary>
	public CharacterVisualizer Character3DVisualizer { get { return CharacterArrayVisualizer[SelectedCharacterIndex]; } }
	public CharacterCollection CharacterArrayVisualizer { get { return characterArrayVisualizer; } }

	public Character3D GetCharacter3D(int index) { return CharacterArrayVisualizer[index].Character3D; }
	/// <summary>
	/// Linear search by reference over the characters. It returns -1 when the character is not one
	/// of them, and the SelectedBone setter then tries the target characters.
	/// </summary>
	public int IndexOfCharacter3D(Character3D character3D)
	{
		for (int c = 0; c < CharacterCount; c++)
			if (GetCharacter3D(c) == character3D)
				return c;
		return -1;
	}
	public int IndexOfTargetCharacter(Character3D character3D)
	{
		if (targetCharacters == null)
			return -1;
		// The generic object overload searches the Skeleton array for the character with object
		// equality. It yields -1 when no slot matches.
		return Array.IndexOf<object>(targetCharacters, character3D);
	}

	public Skeleton GetTargetCharacter(int index)
	{
		// Returns null only when no target array exists. The index is not range-checked here.
		if (targetCharacters == null)
			return null;
		return targetCharacters[index];
	}

	public int CharacterCount { get { return characterArrayVisualizer.Count; } }
	public int SelectedCharacterIndex
	{
		get { return selectedCharacterIndex;}
		set 
		{
			// The order matters: the field is set first, so the handlers and property
			// notifications below already see the new Character3D; then opacities are updated and
			// the bone selection is restored.
			if (value != selectedCharacterIndex)
			{
				selectedCharacterIndex = value;
				SelectedCharacterChanged?.Invoke(this, EventArgs.Empty);
				RaisePropertyChanged(ResourceStrings4.GetString(-194529921));
				RaisePropertyChanged(nameof(Character3D));
				RaisePropertyChanged(ResourceStrings4.GetString(-194607632));
				RaisePropertyChanged(ResourceStrings4.GetString(-194567423));
				RaisePropertyChanged(ResourceStrings4.GetString(-194608100));
				Character3D.OnCurrentPoseChanged();
				UpdateCharacterOpacities();

				// Restore the bone that was last selected on this character.
				if (SelectedBone == null || SelectedBone.Character != Character3D)
				{
					// Falls back to the root bone when nothing is remembered for this character.
					// For example, if character 1 last stored 3, switching to index 1 selects
					// Bones[3]. The SelectedBone setter does not switch characters again, because
					// the index already matches.
					Bone3D bone = Character3D.Root;
					int boneIndex;
					if (selectedBoneIndices.TryGetValue(value, out boneIndex))
						bone = Character3D.Bones[boneIndex];
					SelectedBone = bone;
				}
			}
		}
	}

	/// <summary>
	/// Outside edit mode every character is fully opaque. In edit mode only the selected one is, so
	/// with three characters and index 1 the alphas become 0.2, 1 and 0.2.
	/// </summary>
	void UpdateCharacterOpacities()
	{
		for (int i = 0; i < CharacterArrayVisualizer.Count; i++)
		{
			bool isCurrent = !IsInEditMode || i == SelectedCharacterIndex;
			CharacterArrayVisualizer[i].StrobeAlpha = isCurrent ? 1f : 0.2f;
		}
	}

	public ActorAppearance DefaultAppearance { get { return defaultAppearance; } }
	public Texture2DBase[] PrimaryForeground { get { return primaryForeground; } set { primaryForeground = value; } }
	public TextureBuffer[] PrimaryBackground { get { return primaryBackground; } set { primaryBackground = value; } }
	public Texture2DBase[] SecondaryForeground { get { return secondaryForeground; } set { secondaryForeground = value; } }
	public TextureBuffer[] SecondaryBackground { get { return secondaryBackground; } set { secondaryBackground = value; } }
	/// <summary>
	/// Returns any GPUs being used by any Content Manager
	/// </summary>
	public IReadOnlyCollection<GpuInfo> GpusInUse
	{
		get
		{
			// Maps each active content manager, the chosen subset if any, to the GpuInfo service
			// of its provider. It returns null when none exist.
			var contentManagers = ContentManagers;
			if (contentManagers == null)
				return null;
			return contentManagers.Select(GetGpuInfo).ToArray();
		}
		set
		{
			// The filter runs over the full manager list and keeps its order. The subset must pass
			// GpuCatalog.IsValidCount and must contain the active Content manager, or the setter
			// throws and nothing changes.
			if (contentManagers == null)
				throw new InvalidOperationException(nameof(contentManagers) + " is null");
			var contentManagersToUse = contentManagers.Where(a => value.Contains(GetGpuInfo(a))).ToArray();
			if (!GpuCatalog.IsValidCount(contentManagersToUse.Length))
				throw new ArgumentOutOfRangeException("Collection of values cannot be empty.");
			if (!contentManagersToUse.Contains(Content))
				throw new ArgumentOutOfRangeException("Collection does not contain the currently active Gpu");
			SetContentManagers(contentManagersToUse);
		}
	}
	private void SetContentManagers(ContentManager[] value)
	{
		// Stores the subset and invalidates the cost function, so the next EnsureCostFunction
		// builds one against the new managers.
		contentManagersDual = value;
		RaisePropertyChanged(nameof(GpusInUse));
		RaisePropertyChanged(nameof(ContentManagers));
		InvalidateCostFunction();
	}

	private static GpuInfo GetGpuInfo(ContentManager a)
	{
		// Cast of the provider's GpuInfo service. Equality of these objects decides which managers
		// the GpusInUse setter keeps.
		return (GpuInfo)a.ServiceProvider.GetService(typeof(GpuInfo));
	}

	public ContentManager[] ContentManagers => contentManagersDual ?? contentManagers;
	public float VideoOpacity
	{
		get { return requestedVideoOpacity; }
		set
		{
			// Pushes to the renderer only on a real change. UpdateX4ForegroundOpacity applies the
			// ShowPoseMismatch override.
			if (value != requestedVideoOpacity)
			{
				requestedVideoOpacity = value;
				UpdateX4ForegroundOpacity();
			}
		}
	}

	public float DepthOpacity
	{
		get { return depthRenderer.GetOpacity(); }
		set { depthRenderer.SetOpacity(value); }
	}

	public float SkinOpacity
	{
		get { return CharacterArrayVisualizer.GetSplatScale(); }
		set
		{
			// One value drives two renderers: the splat scale of the characters and the opacity of
			// the target skeletons. The scene is then redrawn at once.
			CharacterArrayVisualizer.SetSplatScale(value);
			targetCharacterArrayVisualizer.SetOpacity2(value);
			DrawAndPresent();
		}
	}

	public ThumbnailStrip Thumbnails { get; protected set; }
	public bool ShowPoseMismatch
	{
		get { return showPoseMismatch; }
		set { if (showPoseMismatch != value) { showPoseMismatch = value; UpdateX4ForegroundOpacity(); } }
	}
	public double? CurrentPoseMismatch { get; set; }
	public bool ShowViewportDimensions { get; set; }
	/// <summary>
	/// When alignment is on, MarkerLayer receives the current depth-to-color approximations; when
	/// it is off, it receives null. SetCalibrationTables applies the same rule when the tables
	/// change.
	/// </summary>
	public bool AlignColorVideoToDepth { get { return videoRenderer.IsEnabled(); } set { videoRenderer.SetEnabled(value); MarkerLayer.SetDepthApproximations(value ? depthToColorApproximations : null); DrawAndPresent(); } }
	public bool ShowColoredPointCloudForDepth { get { return depthRenderer.IsBlendEnabled(); } set { depthRenderer.SetBlendEnabled(value); DrawAndPresent(); } }
	public bool ShowThumbnails { get { return Thumbnails.IsVisible; } set { Thumbnails.IsVisible = value; DrawAndPresent(); } }
	public bool ShowGround { get { return GroundPlaneVisualizer.Enabled; } set { GroundPlaneVisualizer.Enabled = value;  DrawAndPresent(); } }
	public bool ShowCameras { get { return CameraArrayVisualizer.IsActive(); } set { CameraArrayVisualizer.SetActive(value); DrawAndPresent(); } }
	/// <summary>
	/// The light visualizer may be null. The getter then reports false and the setter does nothing,
	/// not even a redraw.
	/// </summary>
	public bool ShowSourceOfLight { get { return LightVisualizer != null && LightVisualizer.IsEnabled(); } set { if (LightVisualizer != null) { LightVisualizer.SetEnabled(value); DrawAndPresent(); } } }
	public bool ShowTrajectoryTargets { get { return BoneDirectionsLayer.ShowDirections; } set { BoneDirectionsLayer.ShowDirections = value; DrawAndPresent(); } }
	public SkeletonDisplayMode ShowSkeletons { get { return showSkeletons; } set { showSkeletons = value; DrawAndPresent(); } }
	public SkeletonColorScheme SkeletonColor { get { return skeletonColor; } set { skeletonColor = value; DrawAndPresent(); } }
	public DnnSkeletonMode DnnSkeleton { get { return dnnSkeleton; } set { dnnSkeleton = value; DrawAndPresent(); } }
	public bool ShowMarkers { get { return showMarkers; } set { showMarkers = value; DrawAndPresent(); } }
	public bool ShowAllMarkers { get { return showAllMarkers; } set { showAllMarkers = value; DrawAndPresent(); } }
	public ResidualsDisplayMode ShowResiduals { get { return showResiduals; } set { showResiduals = value; DrawAndPresent(); } }
	public double ResidualsScale { get { return residualsScale; } set { residualsScale = value; DrawAndPresent(); } }
	public bool ShowBackground
	{
		get { return depthRenderer.IsDepthEnabled(); }
		set { depthRenderer.SetDepthEnabled(value); DrawAndPresent(); }
	}
	public bool ShowClusteredDepthObjects
	{
		get { return showClusteredDepthObjects; }
		// Only stores the flag, with no redraw. Draw reads it on the next frame to choose what the
		// clustered depth visualizer renders.
		set
		{
			if (showClusteredDepthObjects != value)
				showClusteredDepthObjects = value;
		}
	}
	public CameraFusionRenderer ClusteredDepthObjectsVisualizer { get { return clusteredDepthObjectsVisualizer; } }

	public bool IsInEditMode
	{
		get { return editMode; }
		set
		{
			// Leaving edit mode clears every bone highlight and LastHighlightedBone through
			// HighlightBone(null, false) before the opacities are recomputed.
			editMode = value;
			if (!editMode)
				HighlightBone(null, false);
			UpdateCharacterOpacities();
			DrawAndPresent();
		}
	}

	public CameraOverlayRenderer CameraArrayVisualizer { get { return cameraArray; } }
	public LightIndicator LightVisualizer { get; protected set; }
	public InfoOverlay HeadUpDisplay {get; private set;}
	public Skeleton TargetCharacter3D
	{
		// Null when no target skeleton has been set for the selected character.
		get { return targetCharacters[SelectedCharacterIndex]; }
	}
	public ModelInstanceList TargetCharacterArrayVisualizer { get { return targetCharacterArrayVisualizer; } }
	public ModelPart TargetCharacter3DVisualizer { get { return targetCharacterArrayVisualizer[SelectedCharacterIndex]; } }
	/// <summary>
	/// Replacing the list also hands it to the camera overlay, clears the floor-point poses and
	/// raises a state change. The depth-sensor visualizer keeps the list it was built with in
	/// Update.
	/// </summary>
	public List<Camera> Cameras { get { return cameras; } set { cameras = value; cameraArray.Cameras = value; KinectFloorPointsVisualizer.ClearPoses(); NotifyStateChanged(); } }
	public IList<Camera> SecondaryCameras { get { return secondaryCaptureCameras; } set { secondaryCaptureCameras = value; } }
	/// <summary>
	/// Rejects null and passes a copied array to the sensor visualizer, then notifies under this
	/// property's name.
	/// </summary>
	public IReadOnlyList<GyroSensor> GyroSensors { get { return gyroSensors.GetSensors(); } set { if (value == null) throw new ArgumentNullException("GyroSensors"); this.gyroSensors.SetSensors(value.ToArray()); RaisePropertyChanged(); } }
	internal PropVisualizer GyroVisualizer { get { return gyroSensors; } }

	public int CurrentCameraIndex
	{
		get { return currentCameraIndex; }
		protected set { currentCameraIndex = value; RaisePropertyChanged(); }
	}
	/// <summary>
	/// Each tracking property below forwards to the trackingOptions field its accessor names; the
	/// property and field names differ, so check the accessor before relying on a property's name.
	/// </summary>
	public bool FootTrackingEnabled
	{
		get { return trackingOptions.UseDepth; }
		set { trackingOptions.UseDepth = value; }
	}
	public bool GroundCollisionsEnabled
	{
		get { return trackingOptions.UseColor; }
		set { trackingOptions.UseColor = value; }
	}
	public bool ShoulderTrackingEnabled
	{
		get { return trackingOptions.SmoothTrajectory; }
		set { trackingOptions.SmoothTrajectory = value; }
	}
	public bool HeadTrackingEnabled
	{
		get { return trackingOptions.TrackHands; }
		set { trackingOptions.TrackHands = value; }
	}
	public bool UseOldTrackingAlgorithm
	{
		get{return trackingOptions.PredictPose;}
		set{trackingOptions.PredictPose = value;}
	}
	public bool UseGaussianCostForTracking
	{
		get{return trackingOptions.LimitJoints;}
		set{trackingOptions.LimitJoints = value;}
	}
	public JointLimits.JointLimitsType JointLimitsType
	{
		get { return trackingOptions.JointLimitsMode; }
		set { trackingOptions.JointLimitsMode = value; }
	}

	public PredictionType PredictionType
	{
		get { return trackingOptions.PredictionMode; }
		set { trackingOptions.PredictionMode = value; }
	}

	public SpineTrackingOptions SpineFlexibility
	{
		get{ return trackingOptions.SpineOptions; }
		set{ trackingOptions.SpineOptions = value; }
	}

	/// <summary>
	/// These six flags live in trackingOptions.Calibration, which the constructor initialises.
	/// </summary>
	public bool TrackTorso
	{
		get { return trackingOptions.Calibration.Torso; }
		set { trackingOptions.Calibration.Torso = value; }
	}

	public bool TrackHead
	{
		get { return trackingOptions.Calibration.Head; }
		set { trackingOptions.Calibration.Head = value; }
	}
	
	public bool TrackLeftArm
	{
		get { return trackingOptions.Calibration.LeftArm; }
		set { trackingOptions.Calibration.LeftArm = value; }
	}

	public bool TrackRightArm
	{
		get { return trackingOptions.Calibration.RightArm; }
		set { trackingOptions.Calibration.RightArm = value; }
	}

	public bool TrackLeftLeg
	{
		get { return trackingOptions.Calibration.LeftLeg; }
		set { trackingOptions.Calibration.LeftLeg = value; }
	}

	public bool TrackRightLeg
	{
		get { return trackingOptions.Calibration.RightLeg; }
		set { trackingOptions.Calibration.RightLeg = value; }
	}

	public TrackingOptions TrackingOptions { get { return trackingOptions; } }
	public bool HideBackground
	{
		get { return hideBackground; }
		set { hideBackground = value; DrawAndPresent(); }
	}
	/// <summary>
	/// Toggles all-camera display on the 3D board visualizer and on MarkerLayer together, so depth
	/// and markers show the same set of cameras.
	/// </summary>
	public bool ShowDepthFromAllSensors
	{
		get { return Kinect3DBoardVisualizer.GetShowAllCameras(); }
		set
		{
			Kinect3DBoardVisualizer.SetShowAllCameras(value);
			MarkerLayer.SetShowingAllFrames(value);
			DrawAndPresent();
		}
	}

	public SharpDX.Color ViewportBackgroundColor
	{
		get { return viewportBackgroundColor; }
		// Routed through PickViewportBackgroundColor, so the camera tint is updated together with
		// the color.
		set { PickViewportBackgroundColor(value); }
	}

	public void LoadViewportState(IReadOnlyList<IServiceProvider> providers)
	{
		// The script receives this viewport and the providers as its two arguments. The engine and
		// its stream come from ResourceLoader, and the string names what is executed.
		object[] args = new object[] { this, providers };
		ScriptEngine engine = ResourceLoader.GetInvoker();
		Stream stream = ResourceLoader.GetResourceStream();
		engine.Execute(stream, "T!u/;Yd(KX", args);
	}

	/// <summary>
	/// Takes the SharpDX.Color and sets it as the ViewportBackgroundColor.
	/// Also sets the CameraArrayVisualizer Colors to match the ViewportBackgroundColor
	/// </summary>
	private void PickViewportBackgroundColor(SharpDX.Color backgroundColor)
	{
		viewportBackgroundColor = backgroundColor;
		// Exact equality with Color.Gray is the only case that gives the cameras a dark tint. Any
		// other color, including DefaultBackground, tints them white.
		if (backgroundColor == Color.Gray)
		{
			CameraArrayVisualizer.Tint = new Color(64, 64, 64);
		}
		else
		{
			CameraArrayVisualizer.Tint = Color.White;
		}
	}

	/// <summary>
	/// Recreates the render target used for color picking so that it matches the back buffer.
	/// </summary>
	public override void Resize(int width, int height)
	{
		// The old target is disposed first. The new one is created after base.Resize and sized
		// from the back buffer dimensions at that point.
		if (futureTransfer != null)
			futureTransfer.Dispose();
		base.Resize(width, height);
		futureTransfer = GraphicsExtensions.CreateRenderTarget(GraphicsDevice, GraphicsDevice.Presenter.BackBuffer.Width, GraphicsDevice.Presenter.BackBuffer.Height, PixelFormats2.Rgba8Unorm, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);
	}
	
	// Methods ---------------------------------------------------------------------------------

	public override void Update()
	{
		// The list starts with just DefaultCamera. The camera overlay and the clustered depth
		// visualizer are built from Cameras below, so this list must exist first.
		cameras = new List<Camera> { DefaultCamera };

		// Create ancillary stuff
		groundPlaneVisualizer = new GridOverlay { Tint = new Color(5592405) };
		videoRenderer = new DepthColorRenderer();
		// The video and depth overlays start fully transparent until the opacity properties are
		// set.
		videoRenderer.SetOpacity(0);
		depthRenderer = new TextureOverlayRenderer();
		depthRenderer.SetOpacity(0);
		characterArrayVisualizer = new CharacterCollection();
		characterArrayVisualizer.ShowSkin = true;
		characterArrayVisualizer.ShowLimits = false;
		characterArrayVisualizer.ShowBones = true;
		characterArrayVisualizer.ShowPredictedPose = false;
		// A single target slot matches the initial single character. SetCharacterAppearances
		// resizes both the array and its visualizer.
		targetCharacters = new Skeleton[1];
		targetCharacterArrayVisualizer = new ModelInstanceList(targetCharacters.Length);
		cameraArray = new CameraOverlayRenderer(Cameras);
		gyroSensors = new PropVisualizer();
		LightVisualizer = new LightIndicator();
		Thumbnails = new ThumbnailStrip();
		HeadUpDisplay = new InfoOverlay();

		// Display all ancillary stuff
		AddComponent(groundPlaneVisualizer);
		AddComponent(MarkerLayer);
		AddComponent(SkeletonLayer);
		AddComponent(cameraArray);
		AddComponent(gyroSensors);
		AddComponent(videoRenderer);
		AddComponent(characterArrayVisualizer);
		AddComponent(targetCharacterArrayVisualizer);
		AddComponent(depthRenderer);
		AddComponent(BoneDirectionsLayer);
		AddComponent(Thumbnails);
		AddComponent(HeadUpDisplay);
		AddComponent(LightVisualizer);
		KinectFloorPointsVisualizer = new CameraOverlay();
		clusteredDepthObjectsVisualizer = new CameraFusionRenderer(Cameras, GetDepthToCameraSpaceTable);
		AddComponent(clusteredDepthObjectsVisualizer);
		Kinect3DBoardVisualizer = new CalibrationOverlay();
		AddComponent(Kinect3DBoardVisualizer);
		// base.Update runs only after every component is registered.
		base.Update();

		// Clone of the selected character's active appearance, taken after base.Update. The clone
		// is exposed through DefaultAppearance.
		defaultAppearance = Character3DVisualizer.Skin.GetActiveAppearance().Clone();
		RaisePropertyChanged(nameof(Character3D));
		// contentLoaded must be true before EnsureCostFunction, which returns early otherwise.
		// InvalidateCostFunction first disposes any existing cost function.
		contentLoaded = true;
		InvalidateCostFunction();
		EnsureCostFunction();
		// Clear
		PrimaryBackground = null;
		PrimaryForeground = null;
	}

	/// <summary>
	/// Updates the projection matrices of the video and overlay renderers.
	/// </summary>
	private void UpdateVisualizers()
	{
		// Starts from the farthest character distance. For depth video it is replaced by
		// TextureShiftWriter.DefaultScale + 1, and depthRenderer gets its own projection.
		float depthSensorRelativeCameraLookAt = CalculateCameraLookAt();
		Matrix secondaryVideoScaleAndOffset = Matrix.Identity;

		var camera = DefaultCamera;
		if (IsDepthVideo)
		{
			depthSensorRelativeCameraLookAt = TextureShiftWriter.DefaultScale + 1;
			secondaryVideoScaleAndOffset = DepthColorRenderer.ComputeProjection(this, TextureShiftWriter.DefaultScale);
			// When a secondary camera exists and color is not aligned to depth, the secondary
			// camera for the current index is moved to the viewing pose and projects the video in
			// place of the default camera.
			if (SecondaryCameras != null && !AlignColorVideoToDepth)
			{
				var secondaryCamera = SecondaryCameras[CurrentCameraIndex];
				secondaryCamera.Position = camera.Position;
				secondaryCamera.Rotation = camera.Rotation;
				camera = secondaryCamera;
			}
		}

		videoRenderer.SetWorldMatrix(DepthColorRenderer.ComputeProjection(this, depthSensorRelativeCameraLookAt, camera));
		depthRenderer.SetWorldMatrix(secondaryVideoScaleAndOffset);
		// Markers and skeletons use the video's projection with a distance 0.0001 smaller, so they
		// share the video's placement at a slightly nearer depth.
		MarkerLayer.SetWorldMatrix(DepthColorRenderer.ComputeProjection(this, depthSensorRelativeCameraLookAt - 0.0001f, camera));
		SkeletonLayer.SetWorldMatrix(DepthColorRenderer.ComputeProjection(this, depthSensorRelativeCameraLookAt - 0.0001f, camera));
	}

	/// <summary>
	/// Returns the largest distance from DefaultCamera to any character or target pose translation,
	/// plus 1. Characters at distances 3 and 5 give 6, and no characters give 1; null targets are
	/// skipped.
	/// </summary>
	private float CalculateCameraLookAt()
	{
		float modelPosition = 0;
		for (var i = 0; i < characterArrayVisualizer.Count; i++)
		{
			var vector3 = characterArrayVisualizer[i].Character3D.CurrentPose.Translation - DefaultCamera.Position;
			var length = vector3.Length();
			modelPosition = Math.Max(modelPosition, length);
		}

		for (int i = 0; i < targetCharacterArrayVisualizer.Count; i++)
		{
			var targetCharacter = targetCharacterArrayVisualizer[i];
			if (targetCharacter == null)
				continue;
			var vector3 = targetCharacter.Character3D.CurrentPose.Translation - DefaultCamera.Position;
			var length = vector3.Length();
			modelPosition = Math.Max(modelPosition, length);
		}
		return modelPosition + 1.0f;
	}

	private void UpdateX4ForegroundOpacity()
	{
		// Pose-mismatch display always forces the video to opacity 1, whatever VideoOpacity holds.
		videoRenderer.SetOpacity(ShowPoseMismatch ? 1 : VideoOpacity);
	}

	public SessionViewPolicy ProjectDescriptor { get; private set; }

	/// <summary>
	/// Derived from the project descriptor each time it is read, so LoadProject switches it.
	/// </summary>
	public bool IsDepthVideo { get { return ProjectDescriptor.IsCalibrationAllowed(); } }

	public void LoadProject(int width, int height, int cameraCount, SessionViewPolicy projectDescription)
	{
		// The descriptor is stored first, because IsDepthVideo and ResetCameraPositions read it.
		ProjectDescriptor = projectDescription;
		PickViewportBackgroundColor(projectDescription.BackgroundColor());
		characterArrayVisualizer.SetDepthEnabled(projectDescription.IsCalibrationAllowed());
		LightVisualizer.SetOpacity(projectDescription.DefaultGain());

		DefaultCamera = Cameras[0];
		DefaultCamera.ResolutionWidth = width;
		DefaultCamera.ResolutionHeight = height;
		DefaultCamera.Position = GetCameraPosition(projectDescription.IsCalibrationAllowed());
		DefaultCamera.Rotation = Quaternion.Identity;
		DefaultCamera.Target = CameraUp;
		DefaultCamera.FieldOfViewInDegrees = projectDescription.DefaultSmoothingRatio();
		DefaultCamera.PixelAspectRatio = projectDescription.DefaultScale();
		// Camera 0 is reused as the default camera. The list is cleared and rebuilt, so the camera
		// count ends up equal to cameraCount, with at least the default camera.
		Cameras.Clear();
		Cameras.Add(DefaultCamera);
		for (int camIndex = 1; camIndex < cameraCount; camIndex++)
		{
			Camera newCamera = new Camera();
			newCamera.ResolutionWidth = DefaultCamera.ResolutionWidth;
			newCamera.ResolutionHeight = DefaultCamera.ResolutionHeight;
			newCamera.FieldOfViewInDegrees = projectDescription.DefaultSmoothingRatio();
			newCamera.PixelAspectRatio = projectDescription.DefaultScale();
			newCamera.Position = GetCameraPosition(projectDescription.IsCalibrationAllowed());
			// Each extra camera starts offset by its index along x; with 3 cameras they start at
			// +1 and +2. ResetCameraPositions then arranges them again.
			newCamera.Position += new Vector3(camIndex, 0, 0);
			Cameras.Add(newCamera);
		}
		ResetCameraPositions(ResetCameraPositionsMode.Default);
		InvalidateCostFunction();
	}

	/// <summary>
	/// Guards the calibration arrays against concurrent reads and swaps. C# lock is re-entrant, so
	/// GetDepthCorrectionShifts can call GetDepthToCameraSpaceTable while holding it.
	/// </summary>
	readonly object threadSafeProjectionDataSwapLock = new object();

	/// <summary>
	/// Replaces the characters with ones built from the given appearances.
	/// </summary>
	/// <param name="actorAppearances">actor appearances, one per character</param>
	public void SetCharacterAppearances(ActorAppearance[] actorAppearances)
	{
		// Rejects a null array, an empty array or any null entry before touching state.
		if (actorAppearances == null)
			throw new ArgumentNullException(ResourceStrings4.GetString(-194607946));
		if (actorAppearances.Length < 1)
			throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194607935));
		if (actorAppearances.Any(a => a == null))
			throw new ArgumentNullException(ResourceStrings4.GetString(-194607894));

		// Rejects re-entry. The finally block clears the flag even when loading throws, so Draw
		// resumes.
		if (initializingProject)
			throw new InvalidOperationException("InitializeProject is already executing.");
		initializingProject = true;
		try
		{
			// Selecting index 0 first keeps the selection in range for the new set, which has at
			// least one appearance.
			SelectedCharacterIndex = 0;
			characterArrayVisualizer.LoadAppearances(actorAppearances, this);
			characterArrayVisualizer.SetDepthEnabled(IsDepthVideo);
			targetCharacterArrayVisualizer.Resize(actorAppearances.Length);
			// Every previous target skeleton is dropped. The new array is all null, one slot per
			// appearance.
			targetCharacters = new Skeleton[actorAppearances.Length];

			InvalidateCostFunction();
			UpdateCharacterOpacities();

			RaisePropertyChanged(ResourceStrings4.GetString(-194623410));
			RaisePropertyChanged(nameof(Character3D));
			RaisePropertyChanged(ResourceStrings4.GetString(-194607632));
			RaisePropertyChanged(ResourceStrings4.GetString(-194567423));
			RaisePropertyChanged(ResourceStrings4.GetString(-194608100));
		}
		finally
		{
			initializingProject = false;
		}
	}

	public void ResetCameraPositions(ResetCameraPositionsMode mode)
	{
		// The default camera is always reset and the light recreated, even when only one camera
		// exists.
		var cameraTarget = CameraUp;

		Vector3 position = GetCameraPosition(IsDepthVideo);
		DefaultCamera.Position = position;
		DefaultCamera.Rotation = Quaternion.Identity;
		DefaultCamera.Target = cameraTarget;

		Light = CreateDefaultLight();

		if (Cameras.Count < 2)
			return;

		if (mode == ResetCameraPositionsMode.Default)
		{
			// Default resolves to a full circle for more than four cameras or depth video,
			// otherwise a half circle; three non-depth cameras get a half circle.
			if (Cameras.Count > 4 || IsDepthVideo)
				mode = ResetCameraPositionsMode.FullCircle;
			else
				mode = ResetCameraPositionsMode.HalfCircle;
		}

		float angle = 0;
		float direction = 0;
		bool doEvenArrangment = false;
		switch (mode)
		{
			// Camera 0 stays at the default pose. The others get random orientations and positions
			// in a cube of half-width avgCameraDist around the target; their Target is not set
			// here.
			case ResetCameraPositionsMode.Random:
				Cameras[0].Rotation = Quaternion.Identity;
				Cameras[0].Position = position;
				Cameras[0].Target = cameraTarget;
				Random random = new Random();
				float avgCameraDist = (position - cameraTarget).Length();
				for (int i = 1; i < Cameras.Count; i++)
				{
					Vector3 orientationAxis = new Vector3(
						RandomUtil.NextFloat(random, -1.0f, 1.0f),
						RandomUtil.NextFloat(random, -1.0f, 1.0f),
						RandomUtil.NextFloat(random, -1.0f, 1.0f));
					Quaternion camOrientation;
					if (orientationAxis.Length() == 0)
					{
						camOrientation = Quaternion.Identity;
					}
					else
					{
						float angleCos = RandomUtil.NextFloat(random, 0, 1.0f);
						float len = orientationAxis.Length();
						// The axis is scaled to length sqrt(1 - cos²) so that, with angleCos as w,
						// the quaternion has unit length before Normalize. A zero axis falls back
						// to identity to avoid dividing by zero.
						orientationAxis *= (float)Math.Sqrt(1.0f - angleCos * angleCos) / len;
						camOrientation = new Quaternion(orientationAxis, angleCos);
						camOrientation.Normalize();
					}
					Vector3 camPosition = new Vector3(
						RandomUtil.NextFloat(random, -1.0f, 1.0f),
						RandomUtil.NextFloat(random, -1.0f, 1.0f),
						RandomUtil.NextFloat(random, -1.0f, 1.0f)) * avgCameraDist + cameraTarget;
					Cameras[i].Rotation = camOrientation;
					Cameras[i].Position = camPosition;
				}

				return;
			case ResetCameraPositionsMode.HalfCircle:
				angle = 180;
				direction = 1;
				doEvenArrangment = true;
				break;
			case ResetCameraPositionsMode.HalfCircleReverse:
				angle = 180;
				direction = -1;
				doEvenArrangment = true;
				break;
			case ResetCameraPositionsMode.FullCircle:
				angle = 360;
				direction = 1;
				doEvenArrangment = true;
				break;
			case ResetCameraPositionsMode.FullCircleReverse:
				angle = 360;
				direction = -1;
				doEvenArrangment = true;
				break;
		}
		if (doEvenArrangment)
		{
			// The total angle is split evenly. For three non-depth cameras on a half circle the
			// step is 60 and the start is -60, so the cameras sit at -60, 0 and 60 degrees around
			// Y. Depth video starts at 0, so four cameras on a full circle sit at 0, 90, 180 and
			// 270.
			angle /= Cameras.Count;
			Vector3 orignOffset = position - cameraTarget;
			var angleStep = IsDepthVideo ? 0 : -direction * angle * (Cameras.Count - 1) / 2;
			for (int i = 0; i < Cameras.Count; i++)
			{
				var angleValue = angleStep + direction * angle * i;
				var cameraPosition = Vector3.TransformNormal(orignOffset, Matrix.RotationY(MathUtil.DegreesToRadians(angleValue)));
				Cameras[i].Rotation = Quaternion.Identity;
				Cameras[i].Position = cameraTarget + cameraPosition;
				Cameras[i].Target = cameraTarget;
			}
			return;
		}
		// Reached only for a mode value that no case handles.
		throw new NotSupportedException();
	}

	public IDepthToColorApproximation GetDepthToColorApproximation(int cameraIndex)
	{

		// Non-depth projects never have calibration data, so every calibration getter returns null
		// for them.
		if (!IsDepthVideo)
			return null;
		lock (threadSafeProjectionDataSwapLock)
		{
			// Reallocating on a camera-count mismatch discards all entries. A missing entry is
			// then filled with the identity approximation and stored.
			if (depthToColorApproximations == null || depthToColorApproximations.Length != cameras.Count)
				depthToColorApproximations = new IDepthToColorApproximation[cameras.Count];
			if (depthToColorApproximations[cameraIndex] == null)
				depthToColorApproximations[cameraIndex] = DepthToColorApproximation.Identity;
			return depthToColorApproximations[cameraIndex];
		}
	}

	public IDepthToCameraSpaceTable GetDepthToCameraSpaceTable(int cameraIndex)
	{
		if (!IsDepthVideo)
			return null;
		lock (threadSafeProjectionDataSwapLock)
		{
			if (depthToCameraSpaceTables == null || depthToCameraSpaceTables.Length != cameras.Count)
				depthToCameraSpaceTables = new IDepthToCameraSpaceTable[cameras.Count];
			// Built once per camera from its resolution and fields of view, and kept until
			// SetCalibrationTables or a camera-count change replaces the array.
			if (depthToCameraSpaceTables[cameraIndex] == null)
			{
				var camera = cameras[cameraIndex];
				depthToCameraSpaceTables[cameraIndex] = new DepthToCameraSpaceTable(
					camera.ResolutionWidth, camera.ResolutionHeight,
					camera.HorizontalFieldOfViewInDegrees, camera.VerticalFieldOfViewInDegrees);
			}
			return depthToCameraSpaceTables[cameraIndex];
		}
	}

	public IDepthSensorInfo GetCalibration(int cameraIndex)
	{
		if (!IsDepthVideo)
			return null;
		lock (threadSafeProjectionDataSwapLock)
		{
			// Unlike the other getters this never creates data. It returns null until
			// SetCalibrationTables supplies sensor infos that match the camera count.
			if (depthSensorInfos == null || depthSensorInfos.Length != cameras.Count)
				return null;
			return depthSensorInfos[cameraIndex];
		}
	}

	public IDepthCorrectionShiftsTable GetDepthCorrectionShifts(int cameraIndex)
	{
		if (!IsDepthVideo)
			return null;
		lock (threadSafeProjectionDataSwapLock)
		{
			if (depthCorrectionShifts == null || depthCorrectionShifts.Length != cameras.Count)
				depthCorrectionShifts = new IDepthCorrectionShiftsTable[cameras.Count];
			if (depthCorrectionShifts[cameraIndex] == null)
			{
				// Derived from the camera-space table and cached. SetCalibrationTables clears this
				// array, so the shifts are rebuilt from new tables.
				var depthToCameraSpaceTable = GetDepthToCameraSpaceTable(cameraIndex);
				if (depthToCameraSpaceTable == null)
					return null;
				var camera = cameras[cameraIndex];
				depthCorrectionShifts[cameraIndex] = new DepthCorrectionShiftsTable(depthToCameraSpaceTable, camera.HorizontalFieldOfViewInDegrees, camera.VerticalFieldOfViewInDegrees);
			}
			return depthCorrectionShifts[cameraIndex];
		}
	}

	private void RedoX4VideoScreen(int cameraIndex)
	{
		// Color input to the depth renderer is enabled for pose-mismatch or hidden-background
		// display, even when no depth sources are set below.
		depthRenderer.SetColorEnabled(ShowPoseMismatch || HideBackground);
		// Depth sources are set only for depth video, when the foreground array and the camera
		// list both reach cameraIndex. Otherwise the depth renderer is emptied.
		if (IsDepthVideo && PrimaryForeground != null && PrimaryForeground.Length > cameraIndex && cameras != null && cameras.Count > cameraIndex)
		{
			var foregroundDepthImage = PrimaryForeground == null ? null : PrimaryForeground[cameraIndex];
			var backgroundDepthImage = PrimaryBackground == null ? null : PrimaryBackground[cameraIndex];

			if (ProjectDescriptor.IsMarkerTrackingEnabled())
			{
				Texture2DBase displayImage;
				Texture2DBase colorImage;
				Texture2DBase colorBackgroundImage;

				// With ShowBackground, the background depth and background color are shown.
				// Otherwise the foreground is shown, and HideBackground adds the background color
				// image.
				if (ShowBackground)
				{
					displayImage = (Texture2D)backgroundDepthImage;
					colorImage = (Texture2D)(SecondaryBackground == null ? null : SecondaryBackground[cameraIndex]);
					colorBackgroundImage = null;
				}
				else
				{
					displayImage = foregroundDepthImage;
					colorImage = SecondaryForeground == null ? null : SecondaryForeground[cameraIndex];
					colorBackgroundImage = (Texture2D)(SecondaryBackground == null || !HideBackground ? null : SecondaryBackground[cameraIndex]);
				}
				var camera = cameras[cameraIndex];

				IDepthToColorApproximation depthToColorApproximation = depthToColorApproximations != null && depthToColorApproximations.Length > cameraIndex ? depthToColorApproximations[cameraIndex] : null;
				var depthToCameraSpaceTable = GetDepthToCameraSpaceTable(cameraIndex);
				var depthCorrectionShifts = GetDepthCorrectionShifts(cameraIndex);
				depthRenderer.SetSources(foregroundDepthImage, (Texture2D)backgroundDepthImage,
					camera, colorImage, depthToColorApproximation, depthToCameraSpaceTable);
				// Only the current camera updates the video renderer. DrawAdditionalPointClouds
				// calls this method for the other cameras to reconfigure just the depth renderer.
				if (cameraIndex == CurrentCameraIndex)
					videoRenderer.ApplyDepthCorrection(colorImage, colorBackgroundImage, displayImage, depthToColorApproximation, depthCorrectionShifts);
			}
			else
			{
				IDepthToCameraSpaceTable depthToCameraSpaceTable = GetDepthToCameraSpaceTable(cameraIndex);
				depthRenderer.SetSources(foregroundDepthImage, (Texture2D)backgroundDepthImage,
					cameras[cameraIndex], null, null, depthToCameraSpaceTable);
			}
		}
		else
		{
			depthRenderer.SetSources(null, null, null, null, null, null);
		}
		// Points the device back at the back buffer and the default viewport, so drawing after
		// this call goes to the screen.
		GraphicsDevice.SetRenderTargets(DepthStencilBuffer, GraphicsDevice.Presenter.BackBuffer);
		GraphicsDevice.Viewport = GraphicsDevice.Presenter.DefaultViewport;
	}

	public override void Draw()
	{
		// Nothing is drawn before Update has loaded content or while characters are being
		// replaced.
		if (!contentLoaded)
			return;
		if (initializingProject)
			return;
		if (clusteredDepthObjectsVisualizer != null)
		{
			// Live sessions only prepare the clustered visualizer. Otherwise it renders the
			// clustered depth objects when they are enabled and depth video is present, and
			// renders with empty inputs when not.
			if (ProjectDescriptor.IsLiveSession)
				clusteredDepthObjectsVisualizer.Prepare(this);
			else if (ShowClusteredDepthObjects && IsDepthVideo && PrimaryForeground != null)
				clusteredDepthObjectsVisualizer.Render(PrimaryForeground != null ? PrimaryForeground : SecondaryForeground, PrimaryBackground != null ? PrimaryBackground : SecondaryBackground, Cameras, Character3D, CameraFusionRenderer.RenderMode.SinglePass);
			else
				clusteredDepthObjectsVisualizer.Render(null, null, null, null, CameraFusionRenderer.RenderMode.SinglePass);
			clusteredDepthObjectsVisualizer.Prepare(this);
		}


		GraphicsDevice.SetDepthStencilState(GraphicsDevice.DepthStencilStates.None);

		// Thumbnail tiles come from the secondary foreground in marker-tracking projects and from
		// the primary foreground otherwise.
		Thumbnails.Tiles = ProjectDescriptor.IsMarkerTrackingEnabled() ? SecondaryForeground : PrimaryForeground;

		UpdateVisualizers();

		RedoX4VideoScreen(CurrentCameraIndex);

		if (PrimaryForeground != null)
		{
			// Non-depth video is fed to the video renderer here. Depth video was already handled
			// in RedoX4VideoScreen.
			if (!IsDepthVideo)
			{
				if (ShowBackground)
					videoRenderer.UpdateSourceTexture((Texture2D)PrimaryBackground[CurrentCameraIndex], null);
				else
					videoRenderer.UpdateSourceTexture(PrimaryForeground[CurrentCameraIndex], (Texture2D)(HideBackground ? PrimaryBackground[CurrentCameraIndex] : null));
			}
		}
		else
		{
			videoRenderer.UpdateSourceTexture(null, null);
		}

		if (ShowPoseMismatch)
		{
			HeadUpDisplay.GetTopLabel().SetVisible(true);
			// The bounding rectangle uses the farthest character distance, 0.01 nearer than the
			// camera look-at distance.
			float disp = CalculateCameraLookAt() - 0.01f /*adjustments so that the skin is not tooo tight */;
			characterArrayVisualizer.ConfigureBoundingRect(true, disp);
			EnsureCostFunction();
			var costFunction = costFunctionPose;
			if (costFunction != null)
			{
				costFunction.SetActive(true);
				costFunction.Assign(Character3DVisualizer.GaussianModel, 128);
				costFunction.SetScene(this);
				// SuppressCostFunctionGenerationSizeChange skips the SetFrame call.
				if (!SuppressCostFunctionGenerationSizeChange)
					costFunction.SetFrame(1);
				// The locked state is saved, cleared for evaluation and restored, so computing the
				// mismatch leaves the user's setting unchanged. The result replaces the video
				// texture with the cost output.
				bool wasLocked = costFunction.IsLocked();
				costFunction.SetLocked(false);
				CurrentPoseMismatch = costFunction.ProcessSamples(this);
				SharpDX.Toolkit.Graphics.Texture2DBase maskLayer = costFunction.GetOutputTexture();
				videoRenderer.UpdateSourceTexture(maskLayer, null);
				// The format groups thousands and keeps three decimals, so 1234.5 shows as "Pose
				// Miss: 1,234.500".
				HeadUpDisplay.GetTopLabel().SetText(string.Format("Pose Miss: {0:#,##0.##0}", CurrentPoseMismatch));
				costFunction.SetLocked(wasLocked);
			}
		}
		else
		{
			HeadUpDisplay.GetTopLabel().SetVisible(false);
			characterArrayVisualizer.ConfigureBoundingRect(false, 1.0f);
			// With mismatch off the label is hidden and the value cleared, so CurrentPoseMismatch
			// is non-null only while the mismatch is displayed.
			CurrentPoseMismatch = null;
		}

		Texture2D characterBackgroundImage = null;
		SharpDX.Toolkit.Graphics.Texture2DBase characterForegroundImage = null;
		// Characters receive the current camera's primary images, or null when the arrays are
		// absent.
		if (PrimaryBackground != null)
			characterBackgroundImage = (Texture2D)PrimaryBackground[CurrentCameraIndex];
		if (PrimaryForeground != null)
			characterForegroundImage = PrimaryForeground[CurrentCameraIndex];
		characterArrayVisualizer.Background = characterBackgroundImage;
		characterArrayVisualizer.Foreground = characterForegroundImage;

		// Bottom label priority: a highlighted bone in orange, then the selected bone, then the
		// selected imported bone, both in magenta, then the viewport size, otherwise hidden.
		if (LastHighlightedBone != null)
		{
			HeadUpDisplay.GetBottomLabel().SetVisible(true);
			if (LastHighlightedBone is Bone3D)
				HeadUpDisplay.GetBottomLabel().SetText((LastHighlightedBone as Bone3D).Name);
			else if (LastHighlightedBone is SkeletonJoint)
				HeadUpDisplay.GetBottomLabel().SetText((LastHighlightedBone as SkeletonJoint).Name);
			HeadUpDisplay.GetBottomLabel().SetColor(ColorPalettes.OrangeAccent);
		}
		else if (SelectedBone != null)
		{
			HeadUpDisplay.GetBottomLabel().SetVisible(true);
			HeadUpDisplay.GetBottomLabel().SetText(SelectedBone.Name);
			HeadUpDisplay.GetBottomLabel().SetColor(ColorPalettes.MagentaAccent);
		}
		else if(SelectedImportedBone != null)
		{
			HeadUpDisplay.GetBottomLabel().SetVisible(true);
			HeadUpDisplay.GetBottomLabel().SetText(SelectedImportedBone.Name);
			HeadUpDisplay.GetBottomLabel().SetColor(ColorPalettes.MagentaAccent);
		}
		else if (ShowViewportDimensions)
		{
			HeadUpDisplay.GetBottomLabel().SetVisible(true);
			// No color is set here, so the label keeps whichever color it last had.
			HeadUpDisplay.GetBottomLabel().SetText("Viewport W: " + DefaultViewport.Width + " H: " + DefaultViewport.Height);
		}
		else
		{
			HeadUpDisplay.GetBottomLabel().SetVisible(false);
		}

		// Resets target, viewport, blending and depth testing, then clears to the background,
		// because RedoX4VideoScreen and the cost function may have changed device state.
		GraphicsDevice.SetRenderTargets(DepthStencilBuffer, GraphicsDevice.Presenter.BackBuffer);
		GraphicsDevice.SetViewport(GraphicsDevice.Presenter.DefaultViewport);
		GraphicsDevice.SetBlendState(GraphicsDevice.BlendStates.AlphaBlend);
		GraphicsDevice.SetDepthStencilState(GraphicsDevice.DepthStencilStates.Default);
		GraphicsDevice.Clear(viewportBackgroundColor);

		// First pass - draw everything except the depth layer markers.
		foreach (var visualizer in pieces.Where(a => !(a is DepthLayerMarker)))
			visualizer.Prepare(this);
		DrawAdditionalPointClouds();
		videoRenderer.DrawFront(this);
		// Clearing only the depth buffer after the scene pass keeps the edit-mode overlays from
		// being depth-tested against the scene.
		GraphicsDevice.Clear(ClearOptions.DepthBuffer, Vector4.Zero, 1, 0);

		// Outside edit mode the result sinks and the depth-layer markers are not drawn.
		if (IsInEditMode)
		{
			foreach (var edit in pieces.OfType<IResultSink>())
				edit.Consume(this);
			foreach (var layer in pieces.Where(a => a is DepthLayerMarker))
				layer.Prepare(this);
		}
	}

	public bool SuppressCostFunctionGenerationSizeChange { get { return suppressCostFunctionGenerationSizeChange; } set { suppressCostFunctionGenerationSizeChange = value; } }

	/// <summary>
	/// Draws the depth images of the cameras other than the current one.
	/// </summary>
	private void DrawAdditionalPointClouds()
	{
		// Runs only with more than one camera and all-sensor display on. Each other camera
		// reconfigures the shared depth renderer and draws it once.
		if (Cameras.Count > 1 && ShowDepthFromAllSensors)
		{
			for (int cameraIndex = 0; cameraIndex < Cameras.Count; cameraIndex++)
			{
				if (cameraIndex == CurrentCameraIndex)
					continue;

				RedoX4VideoScreen(cameraIndex);

				depthRenderer.Prepare(this);
			}
		}
	}

	/// <summary>
	/// Reads the video color under the given viewport position.
	/// </summary>
	/// <param name="screenScale">Position in viewport pixels</param>
	/// <returns>The color, or null when the video is not hit or the pixel is not opaque</returns>
	public SharpDX.Color? PickColorAt(SharpDX.Vector2 screenScale)
	{
		// Positions outside the viewport return null without picking. Width and height are
		// exclusive bounds.
		if (0 > screenScale.X || screenScale.X >= DefaultViewport.Width || 0 > screenScale.Y|| screenScale.Y >= DefaultViewport.Height)
			return null;
		// The video is made double-sided only for the pick, then restored. Any hit other than the
		// video renderer returns null.
		videoRenderer.SetDoubleSided(true);
		RenderableBase picked = Pick(screenScale);
		videoRenderer.SetDoubleSided(false);
		if (!(picked is DepthColorRenderer))
			return null;

		GraphicsDevice.SetDepthStencilState(GraphicsDevice.DepthStencilStates.None);
		GraphicsDevice.SetRenderTargets(GetDepthBuffer(), futureTransfer);
		GraphicsDevice.SetViewport(GraphicsDevice.Presenter.DefaultViewport);
		GraphicsDevice.Clear(Color.Transparent);

		SharpDX.Color color;
		try
		{
			float oldO = videoRenderer.GetOpacity();
			// The video is drawn alone, at full opacity, into the transparent offscreen target,
			// and the previous opacity is put back.
			videoRenderer.SetOpacity(1);
			videoRenderer.Prepare(this);
			videoRenderer.SetOpacity(oldO);

			GraphicsDevice.ResetTargets();

			var sizefuture = new Vector2(futureTransfer.Width, futureTransfer.Height);
			// Sampling uses normalized coordinates: point (320, 240) on a 640×480 target gives
			// (0.5, 0.5).
			var scaleN = screenScale / sizefuture;

			color = new SharpDX.Color(colorPicker.SamplePixel(futureTransfer, scaleN));
		}
		finally
		{
			// Depth testing and the back buffer target are restored even when drawing or sampling
			// throws.
			GraphicsDevice.SetDepthStencilState(GraphicsDevice.DepthStencilStates.Default);
			GraphicsDevice.SetRenderTargets(GraphicsDevice.BackBuffer);
		}
		// Only fully opaque pixels count as a hit. Any alpha below 255 means the video did not
		// cover that pixel, and null is returned.
		return color.A != 255 ? default(Color?) : new Color?(color);
	}

	/// <summary>
	/// Provides access to the cost gradient to the UI objects
	/// </summary>
	public IPlaybackController CostFunction
	{
		get
		{
			// Creates the cost function on demand. It stays null until content is loaded.
			EnsureCostFunction();
			return costFunctionPose;
		}
	}

	internal IToggleState CostFunctionOptions
	{
		get
		{
			// Options go to the live cost function when one exists, otherwise to the cache, which
			// EnsureCostFunction copies into the next one.
			IToggleState cfp = costFunctionPose;
			if (cfp != null)
				return cfp;
			return costFunctionOptionCache;
		}
	}

	public void AddCostFunctionChangedHandler(EventHandler handler)
	{
		costFunctionGenerated += handler;
	}

	public void RemoveCostFunctionChangedHandler(EventHandler handler)
	{
		costFunctionGenerated -= handler;
	}

	private void InvalidateCostFunction()
	{
		// With no cost function there is nothing to snapshot and no event is raised.
		if (costFunctionPose == null)
			return;
		// Options are snapshotted before disposal, so the rebuilt cost function keeps them.
		// Subscribers are then told it changed.
		costFunctionOptionCache = new CostFunctionOptionsState(costFunctionPose);
		costFunctionPose.Dispose();
		costFunctionPose = null;
		DelegateHelper.RaiseEvent(this, costFunctionGenerated);
	}

	/// <summary>
	/// Creates the cost function once the content is loaded, restoring the cached options.
	/// </summary>
	private void EnsureCostFunction()
	{
		if (!contentLoaded)
			return;
		if (costFunctionPose == null)
		{
			costFunctionPose = new SwitchableBuffer(this);
			costFunctionOptionCache.CopyTo(costFunctionPose);
			// The clustered visualizer's smoothing follows the selected state of the new cost
			// function.
			clusteredDepthObjectsVisualizer.SetSmoothingEnabled(costFunctionPose.IsSelected());
		}
	}

	public void SetCurrentCameraIndex(int cameraIndex)
	{
		// Also switches DefaultCamera and the view to that camera. The index is not range-checked.
		CurrentCameraIndex = cameraIndex;
		DefaultCamera = Cameras[cameraIndex];
		View = DefaultCamera.View;
		characterArrayVisualizer.CurrentCameraIndex = cameraIndex;
		NotifyStateChanged();
	}

	public void SetTargetCharacter(Skeleton targetCharacter)
	{
		Skeleton previous = TargetCharacter3D;
		// An imported-bone selection that belongs to the outgoing skeleton is cleared, so it does
		// not outlive its skeleton.
		if (SelectedImportedBone != null && ReferenceEquals(SelectedImportedBone.Character, previous))
			SelectedImportedBone = null;
		if (previous != null)
		{
			// A disposable Tag on the previous skeleton is disposed before the slot is replaced.
			var disposable = previous.Tag as IDisposable;
			if (disposable != null)
				disposable.Dispose();
		}
		targetCharacters[SelectedCharacterIndex] = targetCharacter;
		RaisePropertyChanged(ResourceStrings4.GetString(-194567423));
		targetCharacterArrayVisualizer.SetItem(SelectedCharacterIndex, targetCharacter, this);
		RaisePropertyChanged(ResourceStrings4.GetString(-194608100));
	}

	internal void SetCalibrationTables(IDepthToColorApproximation[] approximations, IDepthToCameraSpaceTable[] cameraSpaceTables, IDepthSensorInfo[] sensorInfos)
	{
		// Tables and approximations are cloned under the lock. Sensor infos are stored as given,
		// and correction shifts are cleared because they are derived from the camera-space tables.
		lock (threadSafeProjectionDataSwapLock)
		{
			depthToColorApproximations = CloneTables(approximations);
			depthToCameraSpaceTables = CloneTables(cameraSpaceTables);
			depthSensorInfos = sensorInfos;
			depthCorrectionShifts = null;
		}
		// MarkerLayer receives the arrays as passed in, not the clones, and only while color is
		// aligned to depth.
		MarkerLayer.SetDepthApproximations(AlignColorVideoToDepth ? approximations : null);
	}

	/// <summary>
	/// Element-wise clone that keeps nulls and the array length. A null array stays null.
	/// </summary>
	private static IDepthToCameraSpaceTable[] CloneTables(IDepthToCameraSpaceTable[] tables)
	{
		if (tables == null)
			return null;
		var result = new IDepthToCameraSpaceTable[tables.Length];
		for (int i = 0; i < result.Length; i++)
			result[i] = tables[i] != null ? tables[i].Clone() : null;
		return result;
	}

	private static IDepthToColorApproximation[] CloneTables(IDepthToColorApproximation[] tables)
	{
		if (tables == null)
			return null;
		var result = new IDepthToColorApproximation[tables.Length];
		for (int i = 0; i < result.Length; i++)
			result[i] = tables[i] != null ? tables[i].Clone() : null;
		return result;
	}

	#region Character3DSelection

	internal void ResetSelection()
	{
		// Fields are assigned directly, bypassing the setters, so the character selection does not
		// move. The remembered per-character bones are forgotten too.
		selectedBone = null;
		selectedBoneIndices.Clear();
		selectedImportedBone = null;
		RaisePropertyChanged(nameof(SelectedBone));
		RaisePropertyChanged(nameof(SelectedBoneData));
		RaisePropertyChanged(nameof(SelectedBoneSwingTwist));
		RaisePropertyChanged(nameof(SelectedBoneJointLimitsCost));
		RaisePropertyChanged(nameof(SelectedImportedBone));
		LastHighlightedBone = null;
	}

	// Setting SelectedBone to a non-null value also changes SelectedCharacterIndex to the owner character's index.
	public Bone3D SelectedBone
	{
		get { return selectedBone; }
		set
		{
			if (value != selectedBone)
			{
				selectedBone = value;
				if (value != null)
				{
					Character3D character = value.Character;
					int characterArrayIndex = IndexOfCharacter3D(character);
					// Falls back to the target skeletons. When the bone belongs to neither,
					// nothing is remembered and the character selection stays.
					if (characterArrayIndex < 0)
						characterArrayIndex = IndexOfTargetCharacter(character);
					if (characterArrayIndex >= 0)
					{
						// Records GetDepth as the remembered index. The SelectedCharacterIndex
						// setter later uses it as an index into Bones.
						selectedBoneIndices[characterArrayIndex] = value.GetDepth();
						if (characterArrayIndex != SelectedCharacterIndex)
							SelectedCharacterIndex = characterArrayIndex; // automatic detection of selected character
					}
				}
				RaisePropertyChanged(nameof(SelectedBone));
				RaisePropertyChanged(nameof(SelectedBoneData));
				RaisePropertyChanged(nameof(SelectedBoneSwingTwist));
				RaisePropertyChanged(nameof(SelectedBoneJointLimitsCost));
			}
		}
	}
	public SkeletonJoint SelectedImportedBone
	{
		get { return selectedImportedBone; }
		set
		{
			if (value != selectedImportedBone)
			{
				selectedImportedBone = value;
				RaisePropertyChanged(nameof(SelectedImportedBone));
				RaisePropertyChanged(nameof(SelectedBoneData));
				RaisePropertyChanged(nameof(SelectedBoneSwingTwist));
				RaisePropertyChanged(nameof(SelectedBoneJointLimitsCost));
			}
		}
	}

	public JointNode SelectedBoneData
	{
		get
		{
			// The character's own bone takes precedence over an imported bone when both are
			// selected.
			if (selectedBone != null)
				return selectedBone;
			if (selectedImportedBone != null)
				return selectedImportedBone;
			return null;
		}
	}

	public SwingTwist SelectedBoneSwingTwist
	{
		get
		{
			if (SelectedBoneData != null)
				return SelectedBoneData.GetSwingTwist(JointLimitsType);
			// With nothing selected the default value is returned instead of throwing.
			return default(SwingTwist);
		}
	}

	public double SelectedBoneJointLimitsCost
	{
		get
		{
			if (SelectedBoneData != null)
				return SelectedBoneData.GetJointLimitsCost(JointLimitsType);
			return default(double);
		}
	}

	private void ResetHighlight()
	{
		// Re-raises the selection notifications so views refresh values that depend on the current
		// pose. It is called when the character's CurrentPose changes.
		RaisePropertyChanged(nameof(SelectedBone));
		RaisePropertyChanged(nameof(SelectedImportedBone));
		RaisePropertyChanged(nameof(SelectedBoneData));
		RaisePropertyChanged(nameof(SelectedBoneSwingTwist));
		RaisePropertyChanged(nameof(SelectedBoneJointLimitsCost));
	}

	// The following functions change the currently selected bone by navigating the bone hierarchy.
	public void SelectParentBone()
	{
		// With nothing selected, each navigation starts at the selected character's root.
		if (SelectedBone == null)
		{
			if (Character3D != null)
				SelectedBone = Character3D.Root;
		}
		else
		{
			if (SelectedBone.Parent != null)
				SelectedBone = SelectedBone.Parent;
		}
	}

	public void SelectNextBone()
	{
		if (SelectedBone == null)
		{
			if(Character3D != null)
				SelectedBone = Character3D.Root;
		}
		else
		{
			// Steps in depth-first pre-order: first to the first child, otherwise to the next
			// sibling found by NextClosest.
			if (SelectedBone.Children.Any())
				SelectedBone = SelectedBone.Children.First();
			else
				SelectedBone = NextClosest(SelectedBone);
		}
	}

	/// <summary>
	/// Climbs the parents until one has a next sibling. A last leaf under the last branches climbs
	/// to the root, which has no parent and is returned, so stepping wraps back to the root.
	/// </summary>
	private static Bone3D NextClosest(Bone3D child)
	{
		var parent = child.Parent;
		if (parent == null)
			return child;
		var siblings = parent.Children;
		int index = -1;
		// Reference search. If the child is not among its parent's children, the index stays -1
		// and the first sibling is returned.
		for (int i = 0; i < siblings.Count; i++)
		{
			if (siblings[i] == child)
			{
				index = i;
				break;
			}
		}
		if (index + 1 >= siblings.Count)
			return NextClosest(parent);
		else
			return siblings[index + 1];
	}

	public void SelectNextSibling()
	{
		if (SelectedBone == null)
		{
			if (Character3D != null)
			{
				SelectedBone = Character3D.Root;
			}
		}
		else
		{
			KeyboardChildNavigation(1);
		}
	}

	public void SelectPreviousSibling()
	{
		if (SelectedBone == null)
		{
			if (Character3D != null)
				SelectedBone = Character3D.Root;
		}
		else
		{
			KeyboardChildNavigation(-1);
		}
	}

	private void KeyboardChildNavigation(int i)
	{
		if (SelectedBone == null)
			return;
		var level = SelectedBone.GetAncestorCount();
		// Candidates are all bones of the character at the same ancestor count, in Bones order,
		// not only true siblings.
		var valid = SelectedBone.Character.Bones.Where(a => a.GetAncestorCount() == level).ToList();
		var index = valid.IndexOf(SelectedBone);
		// Wraps around: with 4 bones at the level, index 0 and a step of -1 give (0 - 1 + 4) % 4 =
		// 3.
		SelectedBone = valid[(index + i + valid.Count) % valid.Count];
	}

	object lastHighlightedBone;
	public object LastHighlightedBone
	{
		get { return lastHighlightedBone; }
		protected set
		{
			if (value != lastHighlightedBone)
			{
				lastHighlightedBone = value;
				RaisePropertyChanged(nameof(LastHighlightedBone));
			}
		}
	}

	public void HighlightBone(Bone3D bone, bool highlightOnly)
	{
		// With highlightOnly, other highlights are left alone and a null bone does nothing.
		// Without it, the highlight is exclusive, and a null bone clears every highlight.
		if(bone == null & highlightOnly)//Nothing to highlight.
			return;
		bool wasHit = false;
		foreach (CharacterVisualizer character in characterArrayVisualizer)
			foreach (BoneVisual boneVisualizer in character.BoneVisualizers)
			{
				if (boneVisualizer.GetBone() == bone)
				{
					boneVisualizer.IsHighlighted = true;
					wasHit = true;
				}
				else if (!highlightOnly)
				{
					boneVisualizer.IsHighlighted = false;
				}
			}
		// LastHighlightedBone is kept when highlightOnly finds no match, and cleared when an
		// exclusive call finds none.
		if (wasHit)
			LastHighlightedBone = bone;
		else if(!highlightOnly)
			LastHighlightedBone = null;
	}

	public void HighlightImportedBone(SkeletonJoint bone, bool highlightOnly)
	{
		if (bone == null & highlightOnly)//Nothing to highlight.
			return;
		bool wasHit = false;
		// Same rules as HighlightBone, applied to the target skeletons. Empty slots are skipped.
		foreach (var character in targetCharacterArrayVisualizer.Where(a => a != null))
			foreach (BoneRenderer boneVisualizer in character.BoneVisualizers)
			{
				if (boneVisualizer.GetRootBone() == bone)
				{
					boneVisualizer.IsHighlighted = true;
					wasHit = true;
				}
				else if (!highlightOnly)
				{
					boneVisualizer.IsHighlighted = false;
				}
			}
		if (wasHit)
			LastHighlightedBone = bone;
		else if (!highlightOnly)
			LastHighlightedBone = null;
	}

	protected override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
	{
		base.RaisePropertyChanged(propertyName);
		// Each Character3D notification subscribes the current character.
		// Character3DPropertyChanged later drops the subscription of any character that is no
		// longer current.
		if (propertyName == nameof(Character3D))
		{
			if (Character3D != null)
				Character3D.PropertyChanged += Character3DPropertyChanged;
		}
		else if (propertyName == ResourceStrings4.GetString(-194607195))
		{
			// A notification under this other property name points the floor-point visualizer at
			// the current DefaultCamera.
			KinectFloorPointsVisualizer.SetCamera(DefaultCamera);
		}
	}

	void Character3DPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		var character3D = (Character3D)sender;
		// The handler is detached lazily the first time a stale character raises a change.
		if (character3D != Character3D)
		{
			if (character3D != null)
				character3D.PropertyChanged -= Character3DPropertyChanged;
			return;
		}
		if (e.PropertyName == nameof(Character3D.CurrentPose))
		{
			ResetHighlight();
		}
	}

	public void RaisePoseChanged(Vector3 translation, Quaternion rotation)
	{
		// The delegate is copied to a local before the null check and the call.
		var handler = PoseChanged;
		if (handler == null)
			return;
		handler(this, new PoseEventArgs { Translation = translation, Rotation = rotation });
	}
	#endregion

	/// <summary>
	/// Plain holder for the five IToggleState values while no cost function exists. By default it
	/// is active, visible, unlocked, of the default kind and not selected.
	/// </summary>
	private sealed class CostFunctionOptionsState : IToggleState
	{
		private bool EnableDataTerm;
		private bool EnableJointLimits;
		private bool EnableSmoothing;
		private CostFunctionKind CostModel;
		private bool EnableGaussian;

		public CostFunctionOptionsState()
		{
			SetActive(true);
			SetVisible(true);
			SetLocked(false);
			SetToggleValue(default(CostFunctionKind));
			SetSelected(false);
		}

		public CostFunctionOptionsState(IToggleState source)
		{
			SetActive(source.IsActive());
			SetVisible(source.IsVisible());
			SetLocked(source.IsLocked());
			SetToggleValue(source.GetToggleValue());
			SetSelected(source.IsSelected());
		}

		public bool IsActive() { return EnableDataTerm; }
		public void SetActive(bool value) { EnableDataTerm = value; }
		public bool IsVisible() { return EnableJointLimits; }
		public void SetVisible(bool value) { EnableJointLimits = value; }
		public bool IsLocked() { return EnableSmoothing; }
		public void SetLocked(bool value) { EnableSmoothing = value; }
		public CostFunctionKind GetToggleValue() { return CostModel; }
		public void SetToggleValue(CostFunctionKind value) { CostModel = value; }
		public bool IsSelected() { return EnableGaussian; }
		public void SetSelected(bool value) { EnableGaussian = value; }

		/// <summary>
		/// Calls a setter only where the target's value differs, so the target sees no redundant
		/// set calls.
		/// </summary>
		public void CopyTo(IToggleState target)
		{
			if (target.IsActive() != IsActive())
				target.SetActive(IsActive());
			if (target.IsVisible() != IsVisible())
				target.SetVisible(IsVisible());
			if (target.IsLocked() != IsLocked())
				target.SetLocked(IsLocked());
			if (target.GetToggleValue() != GetToggleValue())
				target.SetToggleValue(GetToggleValue());
			if (target.IsSelected() != IsSelected())
				target.SetSelected(IsSelected());
		}
	}

	/// <summary>   Which skeletons the viewport draws: none, the sensors' skeletons, or (the third
	/// state, which the toggle reaches only in calibration projects) the fused skeleton. The
	/// toggle, the menu and the renderer name the same three states differently. </summary>
	public enum SkeletonDisplayMode
	{
		None,
		CurrentFrame,
		PointsFromZones,
		/// <summary>
		/// Aliases share values: Skeleton is 1, and SkeletonAndJoints and FusedBody are both 2, so
		/// they compare equal to PointsFromZones.
		/// </summary>
		Skeleton = CurrentFrame,
		SkeletonAndJoints = PointsFromZones,
		FusedBody = PointsFromZones
	}

	/// <summary>   How drawn skeletons are coloured. The menu offers two schemes; the skeleton
	/// renderer names them JointClasses (a colour per body, its scheme when it has no viewport,
	/// so the default) and JointCamera (a colour per camera), in its case order. </summary>
	public enum SkeletonColorScheme
	{
		Default,
		BySide,
		JointClasses = Default,
		JointCamera = BySide
	}

	/// <summary>   Which network body estimate the viewport draws. The display menu and the
	/// drawer (CharacterVisualizer) name the same modes differently: in the drawer's case order,
	/// one for every project, three that only depth projects hold (the menu's depth entries, which
	/// it lists between its first and second), then two more for every project. </summary>
	public enum DnnSkeletonMode
	{
		None,
		BodyNet,
		BodyNvar34,
		BodyNetNvar34,
		BodyFusion,
		PoseFusion,
		MocapCharacter,
		Pose2D = BodyNet,
		Depth3D = BodyNvar34,
		Depth2D = BodyNetNvar34,
		DepthFused = BodyFusion,
		Pose3D = PoseFusion,
		Combined = MocapCharacter,
		/// <summary>
		/// A member without an initializer takes the previous value plus one. After Combined (6),
		/// these two become 7 and 8.
		/// </summary>
		RawAISkeleton,
		RawAISkeletonOff
	}

	/// <summary>   How fitting residuals are drawn. </summary>
	public enum ResidualsDisplayMode
	{
		None,
		Shown,
		Colored
	}
}
