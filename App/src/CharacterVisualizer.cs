/*
 * Draws an animated character in a 3D scene as bones, skin, strobed poses, trajectory, center of
 * mass, per-camera skeletons, network skeletons and a Gaussian model. A second class is a pose
 * solver that also fits four appearance measurements. ApplyDefaults must run first: it builds
 * every character-bound child from the skin preview's primary character and allocates the bone
 * matrix arrays. Each frame, Prepare refreshes cached bone world matrices, then hands the current
 * strobe range, frame index and camera index to the children before preparing them; Render and
 * Consume touch only the bone visuals. Bone matrices and the Gaussian model are rebuilt lazily
 * through dirty flags that the character's property-change events and ShowPredictedPose set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using brideRo;
using cytaRia;
using evveTix.CharacterAnimation;
using SharpDX;

public sealed class CharacterVisualizer : RenderableBase, IResultSink {

	public CharacterVisualizer() : base() {

		// The strobe range starts as a clip built from a resource string; callers may replace it
		// or set it to null, and Prepare skips strobing when it is null or empty.
		this.StrobeRange = new TimelineClip(ResourceStrings4.GetString(-194607438));
		this.characterSkinArray = new CharacterPreview();

		// Default colours come from the first triple palette; changing them only matters before
		// ApplyDefaults, because each BoneVisual receives them only when it is constructed.
		this.BoneBaseColor = ColorPalettes.TriplePalettes[0].GetPrimary();
		this.BoneTopColor = ColorPalettes.TriplePalettes[0].GetSecondary();
		this.JointColor = ColorPalettes.TriplePalettes[0].GetTertiary();
	}

	public bool ShowPredictedPose {
		get => showPredictedCharacter;
		set {
			showPredictedCharacter = value;
			// Marks the cached bone matrices stale so the next UpdateGlobalTransform recomputes
			// them.
			this.boneMatricesNeedUpdate = true;
		}
	}

	public ExpansionLevels GaussianModel {
		get {
			if (this.gaussianModelVisualizer == null)
				return null;
			// Rebuilds the model first if it is flagged stale or the factory preset changed, so
			// the returned levels match the current model.
			this.CreateNewGaussianModelIfNeeded();
			return this.gaussianModelVisualizer.GetExpansionLevels();
		}
	}

	internal GaussianModelFactory GaussianModelFactory { get => gaussianModelFactory; set => gaussianModelFactory = value; }

	public int GaussianLevelCount {
		get {
			if (this.gaussianModelVisualizer == null)
				return 0;
			this.CreateNewGaussianModelIfNeeded();
			if (this.gaussianModelVisualizer.GetExpansionLevels() != null)
				return this.gaussianModelVisualizer.GetExpansionLevels().GetLevelCount();
			return 0;
		}
	}

	public HashSet<int> VisibleGaussianLevels {
		get {
			if (this.gaussianModelVisualizer == null)
				return null;
			return this.gaussianModelVisualizer.GetVisibleLevels();
		}
	}

	public bool HideGaussianObjectsBasedOnNormals {
		get {
			if (this.gaussianModelVisualizer == null)
				return false;
			return this.gaussianModelVisualizer.HideGaussianObjectsBasedOnNormals;
		}
		set {
			if (this.gaussianModelVisualizer != null)
				this.gaussianModelVisualizer.HideGaussianObjectsBasedOnNormals = value;
		}
	}

	public evveTix.CharacterAnimation.Character3D Character3D {
		get => this.characterSkinArray.GetPrimaryCharacter();
	}

	public BoundingRectVisualizer BoundingRectVisualizer { get => boundingRectVisualizer; protected set => boundingRectVisualizer = value; }

	public CharacterPreview Skin {
		get => this.characterSkinArray;
	}

	public SkeletonOverlay2 Trajectory { get => trajectoryVisualizer; protected set => trajectoryVisualizer = value; }

	public SkeletonOverlayRenderer2 SkeletonStrobeVisualizer { get => strobeVis; protected set => strobeVis = value; }

	public TimelineClip StrobeRange {
		get => this.strobeRange;
		set {
			strobeRange = value;
		}
	}

	public IReadOnlyList<BoneVisual> BoneVisualizers {
		get => this.boneVisualizers;
	}

	public evveTix.MotionCapture.ActorProperties ActorProperties {
		get => this.actorProperties;
	}

	public bool DepthEnabled {
		get => this.characterSkinArray.GetFlagThree();
		set => this.characterSkinArray.SetFlagThree(value);
	}

	public IReadOnlyList<PoseStore> Frames {
		get => this.SkeletonStrobeVisualizer.Frames;
		set {
			// Both the strobe renderer and the trajectory overlay read this frame list; the getter
			// and setter work only after ApplyDefaults has created both children.
			this.SkeletonStrobeVisualizer.Frames = value;
			this.Trajectory.PoseList = value;
		}
	}

	public int LevelOfDetail {
		get {
			if (this.characterSkinArray == null)
				return 0;
			return this.characterSkinArray.LevelOfDetail;
		}
		set {
			if (this.characterSkinArray != null)
				this.characterSkinArray.LevelOfDetail = value;
		}
	}

	public Color BoneBaseColor { get => baseBoneColor; set => baseBoneColor = value; }
	public Color BoneTopColor { get => topBoneColor; set => topBoneColor = value; }
	public Color JointColor { get => jointColor; set => this.jointColor = value; }
	public int FrameIndex { get => frameIndex; set => frameIndex = value; }
	public int CurrentCameraIndex { get => currentCameraIndex; set => currentCameraIndex = value; }

	/// <summary>
	/// Order matters here: the skin preview is initialised before its primary character is passed
	/// to the foot-support, strobe, bounding and trajectory children, and the bone matrices exist
	/// before the Gaussian model receives them.
	/// </summary>
	public override void ApplyDefaults(Scene2 context) {
		base.ApplyDefaults(context);
		this.characterSkinArray.ApplyDefaults(context);
		this.centerOfMassMarker = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, context);
		this.centerOfMassMarker.Tint = Color.OrangeRed;
		this.footSupportVisualizer = new FootSupportVisualizer(this.Character3D);
		this.footSupportVisualizer.ApplyDefaults(context);
		this.SkeletonStrobeVisualizer = new SkeletonOverlayRenderer2(this.Character3D);
		this.SkeletonStrobeVisualizer.ApplyDefaults(context);
		this.BoundingRectVisualizer = new BoundingRectVisualizer(this.Character3D);
		this.BoundingRectVisualizer.ApplyDefaults(context);
		// Both matrix arrays hold one entry per bone in the character's bone order, so bone visual
		// j, matrix j and the Gaussian model's bone positions all refer to the same bone.
		this.boneMatrices = new Matrix[this.Character3D.Bones.Count];
		this.predictedBoneMatrices = new Matrix[this.boneMatrices.Length];
		int j;
		for (j = 0; j < this.Character3D.Bones.Count; j++) {
			BoneVisual bv = new BoneVisual(this.Character3D.Bones[j], BoneBaseColor, BoneTopColor, JointColor);
			this.boneVisualizers.Add(bv);
			bv.ApplyDefaults(context);
		}
		this.Trajectory = new SkeletonOverlay2();
		this.Trajectory.ApplyDefaults(context);
		this.Trajectory.Character = this.Character3D;
		this.actorProperties = new evveTix.MotionCapture.ActorProperties(context, this.characterSkinArray);
		this.bodyNetSkeletonVisualizers = new List<SkeletonOverlay>();
		this.nvarSkeletonVisualizers = new List<SkeletonOverlay>();
		// Five colours give five Kinect2 overlays; Prepare uses overlay 0 for the current camera
		// and cycles the other four for the remaining cameras. The first colour is reused for the
		// single nvar overlay and for the observer overlay.
		Color[] colorArray = new Color[] { Color.Yellow, Color.Blue, Color.Red, Color.Orange, Color.Magenta };
		for (j = 0; j < colorArray.Length; j++) {
			SkeletonOverlay v = new SkeletonOverlay(PoseModels.Kinect2);
			v.SetColor(colorArray[j]);
			v.ApplyDefaults(context);
			bodyNetSkeletonVisualizers.Add(v);
		}
		SkeletonOverlay v1 = new SkeletonOverlay(PoseModels.BodyNvar34);
		v1.SetColor(colorArray[0]);
		v1.ApplyDefaults(context);
		nvarSkeletonVisualizers.Add(v1);
		this.observerCharSkeletonVis = new SkeletonOverlay(PoseModels.MocapCharacter);
		this.observerCharSkeletonVis.SetColor(colorArray[0]);
		this.observerCharSkeletonVis.ApplyDefaults(context);
		GaussianModel gaussianModel = new GaussianModel();
		gaussianModel.SetOpacity(0.8f);
		gaussianModel.SetPointSize(0.4f);
		this.gaussianModelVisualizer = gaussianModel;
		this.gaussianModelVisualizer.ApplyDefaults(context);
		// The Gaussian model is handed boneMatrices, the array that UpdateGlobalTransform fills
		// whenever the pose is flagged stale.
		this.gaussianModelVisualizer.SetBoneMatrices(this.boneMatrices);
		// From here on, changes to the primary character only raise dirty flags; the handler never
		// rebuilds anything directly.
		this.characterSkinArray.GetPrimaryCharacter().PropertyChanged += this.SkinCharacter3DPropertyChanged;
	}

	/// <summary>
	/// Disposes the skin preview, the child visuals and the overlay lists. The list and observer
	/// fields are null-checked because they are created only in ApplyDefaults.
	/// </summary>
	protected override void ReleaseResources() {
		this.characterSkinArray.Dispose();

		object[] disposableArray = new object[] {
			centerOfMassMarker, footSupportVisualizer, this.SkeletonStrobeVisualizer, this.BoundingRectVisualizer,
			this.Trajectory
		};
		DisposableHelper.SafeDispose(disposableArray);
		DisposableHelper.SafeDispose(gaussianModelVisualizer);
		this.boneVisualizers.ForEach((a => { a.Dispose(); }));
		this.boneVisualizers.Clear();
		this.boneVisualizersPredicted.ForEach((a => { if (a != null) a.Dispose(); }));
		this.boneVisualizersPredicted.Clear();
		if (this.bodyNetSkeletonVisualizers != null) {
			this.bodyNetSkeletonVisualizers.ForEach((a => { a.Dispose(); }));
			this.bodyNetSkeletonVisualizers.Clear();
		}
		if (this.nvarSkeletonVisualizers != null) {
			this.nvarSkeletonVisualizers.ForEach(a => { a.Dispose(); });
			this.nvarSkeletonVisualizers.Clear();
		}
		if (this.observerCharSkeletonVis != null)
			this.observerCharSkeletonVis.Dispose();
		base.ReleaseResources();
	}

	public override void Render(Scene2 context) {
		// Both flags must be set; bone world matrices are refreshed first so each bone renders at
		// the current pose.
		if (this.RenderBones && this.ShowBones) {
			this.UpdateGlobalTransform();
			for (int i = 0; i < this.boneVisualizers.Count; i++) {
				this.boneVisualizers[i].Render(context);
			}
		}
	}

	public override void Prepare(Scene2 context) {
		// Runs first because the center of mass, bone visuals and Gaussian model below read the
		// bone matrices.
		this.UpdateGlobalTransform();
		if (this.BoundingRectVisualizer != null) {
			this.BoundingRectVisualizer.Prepare(context);
		}

		//If the center of mass is enabled and the character we are drawing actually has mass, use its data
		//to draw the center of mass.
		if (Character3D.Mass > 0 && ShowCenterOfMass) {
			Vector3 COM = Character3D.GetCenterOfMass(boneMatrices);
			// The same marker node is prepared twice: once flattened to 0.07 by 0.01 by 0.07 at
			// the COM projected onto Y = 0, and once scaled 0.05 evenly at the COM itself.
			Vector3 COMOnGround = COM;
			COMOnGround.Y = 0;
			centerOfMassMarker.SetWorldMatrix(SharpDX.Matrix.Scaling(0.07f, 0.01f, 0.07f) * SharpDX.Matrix.Translation(COMOnGround));
			centerOfMassMarker.Prepare(context);
			centerOfMassMarker.SetWorldMatrix(SharpDX.Matrix.Scaling(0.05f, 0.05f, 0.05f) * SharpDX.Matrix.Translation(COM));
			centerOfMassMarker.Prepare(context);
			this.footSupportVisualizer.Prepare(context);
		}

		if (ShowBones) {
			// Bones are prepared only when the skin cannot cover them: there is no skin, the skin
			// is hidden, or StrobeAlpha is below 1 (the default 0.7), which makes the skin
			// translucent.
			if (this.characterSkinArray == null || this.StrobeAlpha < 1 || !ShowSkin) {
				foreach (BoneVisual bV in this.boneVisualizers) {
					bV.ShowLimits = this.ShowBoneLimits;
					bV.ShowCollisions = this.ShowCollisions; //make sure all bones have same setting
					bV.ShowMass = this.ShowCenterOfMass;
					bV.SetLimitScale(this.BoneAlphaCoefficient);

					bV.Prepare(context);
				}
			}
		}

		if (ShowSkin && this.StrobeAlpha > 0 && this.characterSkinArray != null) {
			// The skin's own opacity and intensity are swapped for StrobeAlpha and
			// BoneAlphaCoefficient for this one prepare and then restored, so other draws of the
			// skin keep their settings.
			float oldBoneAlpha = this.characterSkinArray.GetOpacity();
			float oldBoneAlphaCoeff = this.characterSkinArray.GetIntensity();
			this.characterSkinArray.SetOpacity(this.StrobeAlpha);
			this.characterSkinArray.SetIntensity(this.BoneAlphaCoefficient);
			this.characterSkinArray.Prepare(context);
			this.characterSkinArray.SetOpacity(oldBoneAlpha);
			this.characterSkinArray.SetIntensity(oldBoneAlphaCoeff);
		}

		// Strobing needs a non-empty range (EndFrame above BeginFrame), a frame list, and the
		// strobe renderer's primary flag.
		if (this.StrobeRange != null && this.StrobeRange.EndFrame > this.StrobeRange.BeginFrame && this.Frames != null && this.SkeletonStrobeVisualizer.showPrimary) {

			this.characterSkinArray.SetOpacity(0.2f);
			int frameStep = this.SkeletonStrobeVisualizer.frameStep;
			// EndFrame is clamped to the last frame. For example, a range of 10 to 50 with 40
			// frames and a step of 5 draws frames 10, 15 and so on up to 35, each at opacity 0.2
			// when it has a KeyPose1.
			int endFrame = System.Math.Min(this.StrobeRange.EndFrame, Frames.Count - 1);
			for (int newFrameIndex = this.StrobeRange.BeginFrame; newFrameIndex <= endFrame; newFrameIndex += frameStep) {
				if (this.Frames[newFrameIndex].KeyPose1 != null && this.ShowSkin) {
					this.characterSkinArray.DrawPose(context, this.Frames[newFrameIndex].KeyPose1);
				}
			}
			this.characterSkinArray.SetOpacity(1);
			for (int j = 0; j < this.boneVisualizers.Count; j++) {
				this.boneVisualizers[j].SetOpacity(1.0f);
			}
		}

		if (this.Trajectory.Show) {
			// The trajectory gets the primary clip and the secondary clip from
			// SecondaryStrobeRange.
			this.Trajectory.ActiveClip = this.StrobeRange;
			this.Trajectory.HighlightClip = this.SecondaryStrobeRange;
			this.Trajectory.Prepare(context);
		}

		if (this.SkeletonStrobeVisualizer != null && ShowBones) {
			this.SkeletonStrobeVisualizer.primaryClip = this.StrobeRange;
			this.SkeletonStrobeVisualizer.secondaryClip = this.SecondaryStrobeRange;
			this.SkeletonStrobeVisualizer.Prepare(context);
		}

		CharacterViewport gwp = context as CharacterViewport;
		// Per-camera joints come from the frame at FrameIndex, and only when that index is inside
		// the list.
		var currentFrame = (Frames != null && Frames.Count > FrameIndex) ? Frames[FrameIndex] : null;
		var allCameraPoseData = (currentFrame != null) ? currentFrame.GetJointCache() : null;
		if (allCameraPoseData != null) {
			int startCamera;
			int endCamera;
			// With ShowDepthFromAllSensors set, every camera in the cache is drawn; otherwise only
			// the current camera is drawn.
			if (gwp?.ShowDepthFromAllSensors == true) {
				startCamera = 0;
				endCamera = allCameraPoseData.Count;
			} else {
				startCamera = CurrentCameraIndex;
				endCamera = CurrentCameraIndex + 1;
			}
			for (int cameraIndex = startCamera; cameraIndex < endCamera; cameraIndex++) {
				// The current camera uses overlay 0, and the others map to overlays 1 through
				// Count-1 by cameraIndex % (Count-1) + 1. With five overlays, camera 2 gets 2 % 4
				// + 1 = 3, and camera 5 wraps to 5 % 4 + 1 = 2.
				SkeletonOverlay sv = (cameraIndex == CurrentCameraIndex) ? this.bodyNetSkeletonVisualizers[0] : this.bodyNetSkeletonVisualizers[cameraIndex % (this.bodyNetSkeletonVisualizers.Count - 1) + 1];
				Vector3?[] v3 = allCameraPoseData[cameraIndex];
				// A null entry means the camera has no joints for this frame, so it is skipped.
				if (v3 != null) {
					sv.SetJointPositions(v3);
					sv.Prepare(context);
				}
			}
		}
		if (gwp != null)
			DrawDnnSkeleton(gwp.DnnSkeleton, context);

		// The Gaussian model is prepared only when at least one level is visible, and it is
		// rebuilt first if stale.
		if (this.gaussianModelVisualizer != null && this.gaussianModelVisualizer.GetVisibleLevels().Any()) {
			this.CreateNewGaussianModelIfNeeded();
			this.gaussianModelVisualizer.Prepare(context);
		}

	} //end draw

	/// <summary>
	/// Draws one network skeleton for the current frame and camera, chosen by the viewport mode; it
	/// returns early for None, missing frames or a null frame.
	/// </summary>
	void DrawDnnSkeleton(CharacterViewport.DnnSkeletonMode poseKind, Scene2 context) {
		if (poseKind == CharacterViewport.DnnSkeletonMode.None || Frames == null || Frames.Count <= FrameIndex || Frames[FrameIndex] == null)
			return;
		PoseData3 points = null;
		var dPDTuple = Frames[FrameIndex];
		// Only BodyNet mode reads the Raw pose entry; every other mode reads the Filtered entry.
		PoseStore.DnnPoseKind poseKindVar = (poseKind == CharacterViewport.DnnSkeletonMode.BodyNet) ? PoseStore.DnnPoseKind.Raw : PoseStore.DnnPoseKind.Filtered;
		if (dPDTuple.GetPoseEntries().ContainsKey(poseKindVar)) {
			var dPD = dPDTuple.GetPoseEntries()[poseKindVar];
			switch (poseKind) {
				case CharacterViewport.DnnSkeletonMode.BodyNet:
				case CharacterViewport.DnnSkeletonMode.BodyNvar34:
				case CharacterViewport.DnnSkeletonMode.BodyNetNvar34:
				case CharacterViewport.DnnSkeletonMode.BodyFusion:
					PoseStore.BodyPose poseDataArray;
					// If the current camera has no body pose or the pose is invalid, points stays
					// null and nothing is drawn.
					if (!dPD.TryGetBodyPose(CurrentCameraIndex, out poseDataArray) || !poseDataArray.IsValid) {
						break;
					}
					if (poseKind == CharacterViewport.DnnSkeletonMode.BodyNet) {
						points = poseDataArray.GetWorldPose();
					} else if (poseKind == CharacterViewport.DnnSkeletonMode.BodyNvar34) {
						points = poseDataArray.GetRawPose();
					} else if (poseKind == CharacterViewport.DnnSkeletonMode.BodyNetNvar34) {
						points = poseDataArray.GetFilteredPose();
					} else if (poseKind == CharacterViewport.DnnSkeletonMode.BodyFusion) {
						points = poseDataArray.GetPredictedPose();
					}
					break;
				case CharacterViewport.DnnSkeletonMode.PoseFusion:
					points = dPD.GetPoseData();
					break;
				case CharacterViewport.DnnSkeletonMode.MocapCharacter:
					if (dPD.GetPose3D() != null) {
						// MocapCharacter mode draws the stored 3D pose through the observer
						// overlay from each bone's absolute translation. It reuses
						// predictedBoneMatrices as scratch and returns so the nvar overlay is not
						// drawn.
						Character3D.CopyAbsoluteBoneTransformsTo(dPD.GetPose3D(), predictedBoneMatrices);
						observerCharSkeletonVis.SetJointPositions(predictedBoneMatrices.Select<Matrix, Vector3?>((t) => t.TranslationVector).ToArray());
						observerCharSkeletonVis.Prepare(context);
					}
					return;
			}//end inner switch
		}

		if (points != null) {
			var v = nvarSkeletonVisualizers[0];
			// Joint positions are converted from System.Numerics vectors to SharpDX vectors for
			// the overlay.
			v.SetJointPositions(points.JointPositionsM.Select<System.Numerics.Vector3, Vector3?>((t) => VectorConversions.ToSharpDXVector3(t)).ToArray());
			v.Prepare(context);
		}
	} //end DrawDnnSkeleton

	public void Consume(Scene2 context) {
		if (this.ShowBones) {
			foreach (BoneVisual boneVisualizer in boneVisualizers) {
				boneVisualizer.Consume(context);
			}
		}
	}

	/// <summary>
	/// Recomputes absolute bone transforms only when they are flagged stale. Each bone visual then
	/// gets its bone matrix times this visualizer's world matrix, so the bone-local transform
	/// applies first and the world transform second, in SharpDX row-vector order.
	/// </summary>
	private void UpdateGlobalTransform() {
		if (this.boneMatricesNeedUpdate) {
			this.Character3D.CopyAbsoluteBoneTransformsTo(this.boneMatrices);
			for (int i = 0; i < this.boneVisualizers.Count; ++i) {
				this.boneVisualizers[i].SetWorldMatrix(this.boneMatrices[i] * this.GetWorldMatrix());
			}
			this.boneMatricesNeedUpdate = false;
		}
	}

	/// <summary>
	/// One resource-named property marks both the Gaussian model and the bone matrices stale, and
	/// two others mark only the bone matrices; any other property is ignored.
	/// </summary>
	void SkinCharacter3DPropertyChanged(object sender, PropertyChangedEventArgs e) {
		string propertyName = e.PropertyName;
		if (propertyName == ResourceStrings4.GetString(-194547951)) {
			this.gaussianModelNeedsUpdate = true;
			this.boneMatricesNeedUpdate = true;
		} else if (propertyName == ResourceStrings4.GetString(-194547953) || propertyName == ResourceStrings4.GetString(-194548482)) {
			this.boneMatricesNeedUpdate = true;
		}
	}

	/// <summary>
	/// Needs both a factory and a visualizer. It rebuilds when flagged or when the factory preset
	/// differs from the one last built. selectedGaussianModelCategory starts at -1, so the first
	/// call rebuilds unless the preset reports that same value.
	/// </summary>
	private void CreateNewGaussianModelIfNeeded() {
		if (GaussianModelFactory != null && this.gaussianModelVisualizer != null) {
			if (this.gaussianModelNeedsUpdate ||
				this.selectedGaussianModelCategory != GaussianModelFactory.GetPreset()) {
				this.CreateNewGaussianModel();
				this.gaussianModelNeedsUpdate = false;
				this.selectedGaussianModelCategory = GaussianModelFactory.GetPreset();
			}
		}
	}

	private void CreateNewGaussianModel() {
		// The model is built from the character and the skin's active appearance, and then
		// receives each bone's T-pose position in bone order.
		this.gaussianModelVisualizer.SetModel(GaussianModelFactory.BuildCharacter(Character3D, characterSkinArray.GetActiveAppearance()));
		this.gaussianModelVisualizer.SetInitialBonePositions(Character3D.Bones.Select(GetInitialBonePosition).ToArray());
	}

	Vector3 GetInitialBonePosition(evveTix.CharacterAnimation.Bone3D bone) {
		return bone.GetAbsoluteTransform(Character3D.TPose).TranslationVector;
	}

	public bool ShowBoneLimits;
	public bool ShowCollisions;
	public bool ShowCenterOfMass;
	public TimelineClip SecondaryStrobeRange;
	public bool ShowBones = true;
	public bool ShowSkin = true;
	/// <summary>
	/// Skin opacity during Prepare: at 0 the skin is not prepared, and below 1 the bones are
	/// prepared as well.
	/// </summary>
	public float StrobeAlpha = 0.7f;
	/// <summary>
	/// Passed to every bone as its limit scale and to the skin as its intensity during Prepare.
	/// </summary>
	public float BoneAlphaCoefficient = 1f;
	public bool RenderBones = true;

	private readonly CharacterPreview characterSkinArray;
	private Matrix[] boneMatrices;
	private Matrix[] predictedBoneMatrices;
	private ModelNode centerOfMassMarker;
	private FootSupportVisualizer footSupportVisualizer;
	private GaussianModel gaussianModelVisualizer;
	private bool showPredictedCharacter;
	private GaussianModelFactory gaussianModelFactory;
	private BoundingRectVisualizer boundingRectVisualizer;
	private SkeletonOverlay2 trajectoryVisualizer;
	private SkeletonOverlayRenderer2 strobeVis;
	private TimelineClip strobeRange;
	private evveTix.MotionCapture.ActorProperties actorProperties;
	private Color baseBoneColor;
	private Color topBoneColor;
	private Color jointColor;
	private List<SkeletonOverlay> bodyNetSkeletonVisualizers;
	private List<SkeletonOverlay> nvarSkeletonVisualizers;
	private SkeletonOverlay observerCharSkeletonVis;
	private int frameIndex;
	private int currentCameraIndex;
	private readonly List<BoneVisual> boneVisualizers = new List<BoneVisual>();
	private readonly List<BoneVisual> boneVisualizersPredicted = new List<BoneVisual>();
	/// <summary>
	/// Starts true so the first Prepare or Render computes bone matrices from scratch.
	/// </summary>
	private bool boneMatricesNeedUpdate = true;
	/// <summary>
	/// Starts true so the first Gaussian access or Prepare builds the model.
	/// </summary>
	private bool gaussianModelNeedsUpdate = true;
	private App.Views.ReconstructionMode selectedGaussianModelCategory = (App.Views.ReconstructionMode)(-1);
} //end of class 

/// <summary>
/// Extends the base pose solver with four appearance features appended after the base ones, and
/// keeps them near zero through the cost function.
/// </summary>
public sealed class BodyShapeModel : PoseSolverBase {
	public override int GetFeatureCount() {
		// Four extra slots hold shirt length, hips, bust and waist, in the order FillSample reads
		// them.
		return base.GetFeatureCount() + 4;
	}

	public override int GetMaxIterations() {
		return 200;
	}

	protected override void ApplyOptions(CharacterViewport dnc) {
		// The applier is built from the selected character and pose with three arguments of 0.1,
		// and the selected character's skin gets flag one set.
		this.Solver = new CharacterPoseApplier(setup.GetSelectedCharacter(), setup.GetSelectedPose(), 0.1, 0.1, 0.1);
		dnc.CharacterArrayVisualizer[setup.SelectedCharacterIndex].Skin.SetFlagOne(true);
	}

	public override void FillSample(double[] initialGuess, PoseStore f) {
		// With a base count of N, slots N to N+3 become ShirtLength, HipsSize, BustSize and
		// WaistSize, written to a clone of the selected appearance rather than to the appearance
		// itself.
		base.FillSample(initialGuess, f);
		f.Appearance = setup.GetSelectedAppearance().Clone();
		f.Appearance.ShirtLength = (float)initialGuess[base.GetFeatureCount()];
		f.Appearance.HipsSize = (float)initialGuess[base.GetFeatureCount() + 1];
		f.Appearance.BustSize = (float)initialGuess[base.GetFeatureCount() + 2];
		f.Appearance.WaistSize = (float)initialGuess[base.GetFeatureCount() + 3];
	}

	protected override double EvaluateCost(double[] vars) {
		double error = base.EvaluateCost(vars);

		// vars[3] is penalised outside [0, 1]: 1.5 adds 1.5, and -0.2 adds 0.2 + 1 = 1.2, so any
		// value below zero costs more than 1.
		double v = vars[3];
		if (v > 1)
			error += v;
		if (v < 0)
			error += -v + 1;

		// Every variable from index 4 up to the overridden feature count, including the four
		// appearance slots, is penalised outside [-0.1, 0.1]: 0.3 adds 3, and -0.3 adds 3 + 1 = 4.
		for (int i = 4; i < this.GetFeatureCount(); ++i) {
			//penalize model for wrong estimations
			double d = vars[i];
			if (d > 0.1)
				error += d * 10;
			if (d < -0.1)
				error += -d * 10 + 1;
		}
		return error;
	}
} //end of class
