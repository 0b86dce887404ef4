/*
 * Loads a motion project into the session, rebuilds the session around it, and provides
 * calibration helpers for it. Reload drives the main path: it stops tracking, clears every scene,
 * video and actor reference to the old project, binds the new project from ResolveProjectHost with
 * its frames and characters, and hands off to CompleteProjectLoad. CompleteProjectLoad computes
 * calibration statistics, display options and hand keyframe handlers, then either queues box
 * tracking or calls FinishLoading. LoadProject turns an animation clip into per-frame PoseStore
 * keyframes for the selected character. The remaining members edit calibration data: ground-plane
 * marks per frame and marker, and a camera system scale that camera view model edits rescale.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using SharpDX;
using cytaRia;
using evveTix.Optics;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using evveTix.CharacterAnimation;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
	/// <summary>
	/// Does nothing without an open video. For a live project that still needs video sync, it runs
	/// TryRunOnDispatcher first and throws if that fails, clearing the sync flag only on success.
	/// It then compares project and player in a fixed order: frame count, frame rate, camera count,
	/// first camera resolution and video layout. Only the first mismatch is reported, as an
	/// InvalidOperationException with a suffix string appended.
	/// </summary>
	private void ValidateProjectMatchesVideo(bool loadFromDevice)
	{
		if (!IsVideoOpen)
			return;
		string error = null;
		if (Project.GetIsLive())
		{
			if (Project.GetNeedToSyncVideo())
			{
				if (!TryRunOnDispatcher(loadFromDevice))
				{
					error = ResourceStrings4.GetString(-194624328);
					throw new InvalidOperationException(error + ResourceStrings4.GetString(-194624271));
				}
				Project.SetNeedToSyncVideo(false);
			}
		}
		if (Project.FramesCount != GetVideoPlayer().FramesCount)
			error = ResourceStrings4.GetString(-194623698);
		else if (Math.Abs(Project.FrameRate - GetVideoPlayer().FrameRate) > 0.1f)
			error = ResourceStrings4.GetString(-194623636);
		else if (Project.GetCameras().Count != GetVideoPlayer().VideoLayout.CamerasCount)
			error = ResourceStrings4.GetString(-194623594);
		else if (Project.GetCameras()[0].ResolutionWidth != GetVideoPlayer().PrimaryVideoWidth
			|| Project.GetCameras()[0].ResolutionHeight != GetVideoPlayer().PrimaryVideoHeight)
			error = ResourceStrings4.GetString(-194623516);
		else if (!Project.GetVideoLayout().EqualTo(GetVideoPlayer().VideoLayout))
			error = ResourceStrings4.GetString(-194623948);

		if (error != null)
			throw new InvalidOperationException(error + ResourceStrings4.GetString(-194624271));
	}
	/// <summary>
	/// Calls TryOpenFile with no actor factory and false, and ignores its result.
	/// </summary>
	public void OpenAnimationFile(string name)
	{
		TryOpenFile(name, null, false);
	}
	/// <summary>
	/// Forwards this session, the name, the factory and the flag to the invoker from ResourceLoader
	/// and returns its result cast to bool.
	/// </summary>
	public bool TryOpenFile(string name, IActorFactory actorFactory, bool flag)
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "_m[\"_Yd(Ld", new object[] { this, name, actorFactory, flag });
	}
	/// <summary>
	/// Copies the imported and looping flags into CalibrationSettings and, when a file path is
	/// given, loads that file through LoadProjectFile2. A load failure is unwrapped one level for
	/// its message. If loading is required, the failure becomes an ApplicationException; otherwise
	/// it is shown in an error dialog and the method returns normally.
	/// </summary>
	private void ApplyCalibrationSettings(ProjectSettings data, bool isRequiredToLoad)
	{
		CalibrationSettings.AutoDetectInitialCamera = data.IsImported;

		if (data.FrameRate.HasValue)
			foreach (var camera in scene.Cameras)
				camera.FieldOfViewInDegrees = (float)data.FrameRate.Value;

		CalibrationSettings.AutoAdjustFOV = data.IsLooping;

		if (!String.IsNullOrEmpty(data.FilePath))
			try
			{
				LoadProjectFile2(data.FilePath);
			}
			catch (Exception tex)
			{
				string error_message = tex.UnwrapOne().Message;
				if (isRequiredToLoad)
					throw new ApplicationException(String.Format(ResourceStrings4.GetString(-194623863), error_message));
				MessageDialog.ShowError(ownerWindow, ResourceStrings4.GetString(-194623827), error_message);
			}
	}

	/// <summary>
	/// Only this class sets it, and ClearProjectState resets it to null.
	/// </summary>
	public string OpenedAnimationFilePathName { get; private set; }
	/// <summary>
	/// Forwards this session and both arguments to the invoker and returns nothing, as
	/// DispatchFlag, DispatchAnimationSource and DispatchInitialize do with their own arguments.
	/// </summary>
	public void DispatchStateChange(string selectedProjectFileName, bool useSubjectCalibration)
	{
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "Lpjb$Yd(Jr", new object[] { this, selectedProjectFileName, useSubjectCalibration });
	}
	/// <summary>
	/// Replaces the selected character's animation with the clip data and rewrites the project
	/// frames from it. The path is made absolute first because it is stored as ProjectPath and, for
	/// a built clip, used to read the export profile. When BuildClip returns null, the raw poses
	/// drive the character and its height is rescaled from the rig. When it returns a clip, the
	/// actor slot holds the clip and side-by-side display is turned on.
	/// </summary>
	private void LoadProject(AnimationClipBase data, string selectedProjectFileName)
	{
		selectedProjectFileName = Path.GetFullPath(selectedProjectFileName);

		var animation = data.BuildClip(scene.Character3D);
		if (animation != null)
			AdvancedMotionTransferEnabled = animation.enableLegIk;

		if (animation == null)
		{
			actorCollection[SelectedCharacterIndex] = CharacterSlot.Empty;
			scene.SetTargetCharacter(null);
			if (data.GetRig().RefPose.Translation.Y == 0.0f)
				// Some projects were saved with wrong TPose. Fix it.
				data.GetRig().RefPose.Translation = data.GetPoses()[0].Translation;
			// The height becomes this rig-to-character scale times the character's default height;
			// a scale of 1.1 on a default of 1.7 gives 1.87.
			var skeletonHeight = SkeletonHelper.ComputeScale(scene.Character3D, data.GetRig());
			Project.GetCharacters()[Project.activeCharacterIndex].Appearance.Height = skeletonHeight * scene.Character3D.DefaultHeight;
		}
		else
		{
			actorCollection[SelectedCharacterIndex] = new CharacterSlot(ExportProfile.FromFile(selectedProjectFileName), animation);
			scene.SetTargetCharacter(data.GetRig());
			SideBySideEnabled = true; // Just animated actor has a skeleton placed in (0,0,0) so it is inside other actor. Let's show all other actors side by side.
			ActorProperties.Height = scene.Character3D.DefaultHeight;
		}
		RefreshAllPanels();

		Project.ProjectPath = selectedProjectFileName;
		Project.SetTimePerFrame(data.GetFrameDuration());
		// The frame count follows the clip's pose count, and the loop below builds one PoseStore
		// per pose, so the two stay equal.
		Project.FramesCount = data.GetPoses().Length;
		var keyframes = new List<PoseStore>(data.GetPoses().Length);
		for (int i = 0; i < data.GetPoses().Length; ++i)
		{
			var keyframe = new PoseStore();
			if (animation == null)
			{
				keyframe.KeyPose1 = data.GetPoses()[i].Clone();
				keyframe.KeyPose2 = data.GetPoses()[i].Clone();
				// For every bone without children, KeyPose1 takes the T-pose rotation, while
				// KeyPose2 keeps the clip rotation for all bones. Bone indices are used directly
				// as rotation indices.
				for (int j = 0; j < scene.Character3D.Bones.Count; ++j)
				{
					if (scene.Character3D.Bones[j].Children.Count == 0)  // It is an end site 
						keyframe.KeyPose1.Rotations[j] = scene.Character3D.TPose.Rotations[j];
				}
			}
			else
			{
				// With a clip, the raw clip pose goes to KeyPose4 and both key poses start
				// from the T-pose, so tracking edits begin from a neutral pose.
				keyframe.KeyPose4 = data.GetPoses()[i].Clone();
				keyframe.KeyPose1 = scene.Character3D.TPose.Clone();
				keyframe.KeyPose2 = scene.Character3D.TPose.Clone();
			}
			keyframes.Add(keyframe);
		}
		Project.SetCharacterFrames(keyframes);
	}

	public void DispatchFlag(bool isOn)
	{
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "C:CX\\Yd(JE", new object[] { this, isOn });
	}
	public void DispatchAnimationSource(SessionInfo isOn)
	{
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "KsnG!Yd(J_", new object[] { this, isOn });
	}
	/// <summary>
	/// Pushes the project's current frames and frame time into the default animation player.
	/// </summary>
	public void UpdateStatistics()
	{
		AnimationPlayer player = GetDefaultSource();
		IReadOnlyList<PoseStore> frames = Project.GetFrames();
		player.SetFrames(frames, Project.GetTimePerFrame());
	}
	/// <summary>
	/// The order matters: tracking stops before the project is cleared, and the new project is
	/// bound before CompleteProjectLoad reads Project. Null settings select CompleteProjectLoad's
	/// no-settings branch, which turns the scale and floor prompts off and skips
	/// ApplyCalibrationSettings.
	/// </summary>
	public void Reload(bool isRequiredToLoad)
	{
		StopTracking();
		ClearProjectState();
		BindProject();
		CompleteProjectLoad(null, isRequiredToLoad);
		ResetCurrentFrame();
	}
	/// <summary>
	/// Detaches every consumer from the old project before Project is replaced: scene layers,
	/// target character, actors, opened file name and video. The scene is reset to a 640 by 480
	/// single-camera layout. Video visibility and panels are reset synchronously on the dispatcher,
	/// while memory release is only queued.
	/// </summary>
	private void ClearProjectState()
	{
		ClearProjectsCache();
		Project = null;
		FixedCurrentFrame = 0;
		scene.ShowPoseMismatch = false;
		scene.LoadProject(640, 480, 1, SessionViewPolicy.CorrectProportions);
		scene.SetCurrentCameraIndex(0);
		OnVideoClosed();
		scene.MarkerLayer.Project = null;
		scene.SkeletonLayer.Project = null;
		scene.Kinect3DBoardVisualizer.Project = null;
		scene.SetTargetCharacter(null);
		ActorProperties.Height = Character3D.DefaultHeight;
		actorCollection = null;
		OpenedAnimationFilePathName = null;
		Close();
		Dispatcher.Invoke(() =>
		{
			VideoOpacity = 0f;
			ShowVideo = false;
			RefreshAllPanels();
		});
		Dispatcher.BeginInvoke(new Action(DelegateCache.Instance.ReleaseMemory));
	}
	/// <summary>
	/// The default animation source lets go of the old project's frames.
	/// </summary>
	private void ClearProjectsCache()
	{
		GetDefaultSource().SetFrames(new PoseStore[0], GetDefaultSource().TimePerFrame);
	}
	/// <summary>
	/// Project is assigned first because the frame binding and BindCharacters both read it.
	/// </summary>
	private void BindProject()
	{
		Project = ResolveProjectHost();
		GetDefaultSource().SetFrames(Project.GetFrames(), Project.GetTimePerFrame());
		BindCharacters();
	}
	private void DispatchInitialize()
	{
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "FgnfgYd(KJ", new object[] { this });
	}
	/// <summary>
	/// Brings the scene and UI in line with the Project that is already bound. Calibration
	/// statistics are reset to empty values and recomputed only for calibration projects: depth
	/// layouts get marker, skeleton and board statistics, and other layouts get RGB camera
	/// statistics. Settings are null on Reload; when present, they are applied after the display
	/// options and before the scene sync.
	/// </summary>
	private void CompleteProjectLoad(ProjectSettings settings, bool isRequiredToLoad)
	{
		var context = new ProjectLoadContext();
		context.viewer = this;
		context.source = settings;
		GetDefaultSource().SetFrames(Project.GetFrames(), Project.GetTimePerFrame());
		KinectBoardCalibrationStatistics = CalibrationSummary.Empty;
		KinectMarkerCalibrationStatistics = CalibrationResult.Empty;
		KinectSkeletonCalibrationStatistics = CalibrationReport.Instance;
		if (Project.GetSubKind() == ProjectSubKind.Calibration)
		{
			if (Project.GetVideoLayout().HasDepth)
			{
				KinectMarkerCalibrationStatistics = CalibrationResult.CreateFromData(Project);
				KinectSkeletonCalibrationStatistics = CalibrationReport.FromCalibration(Project);
				KinectBoardCalibrationStatistics = CalibrationSummary.Compute(Project);
			}
			else
				RGBCameraCalibrationStatistics = CalibrationReport2.ComputeStatistics(Project);
		}
		// Only action projects show time per frame in the progress display.
		ProcessingProgress.HasTimePerFrame = Project.GetSubKind() == ProjectSubKind.Action;
		RaisePropertyChanged(ResourceStrings4.GetString(-194623818));
		RaisePropertyChanged(ResourceStrings4.GetString(-194623792));
		if (context.source == null)
		{
			RequireScaleSetting = false;
			RequireFloorSetting = false;
			if (Project.GetSubKind() == ProjectSubKind.Calibration && !ProjectDescriptor.IsCalibrationAllowed())
				scene.GroundHeightCorrectionOn = true;
		}
		keyLight = Scene2.CreateDefaultLight();
		// Hand keyframe handlers exist only when other tracks are enabled; otherwise both are set
		// to null.
		if (ProjectDescriptor.EnableOtherTracks)
		{
			RHandKeyFrameHandler = new KeyFrameHandler(this, new Func<CharacterHeader, TimelineTrack>(DelegateCache.Instance.GetRightHandTrack), Character3D.RHand.Name,
				new Func<PoseStore, bool>(DelegateCache.Instance.GetFrameFlag), new Action<PoseStore, bool>(DelegateCache.Instance.SetFrameFlag));
			LHandKeyFrameHandler = new KeyFrameHandler(this, new Func<CharacterHeader, TimelineTrack>(header => header.LHandTrack), Character3D.LHand.Name,
				new Func<PoseStore, bool>(DelegateCache.Instance.GetFrameState), new Action<PoseStore, bool>(DelegateCache.Instance.SetFrameState));
			RHandKeyFrameHandler.RefreshAllCharacters();
			LHandKeyFrameHandler.RefreshAllCharacters();
		}
		else
		{
			RHandKeyFrameHandler = null;
			LHandKeyFrameHandler = null;
		}
		UpdateSceneFromProject();
		ActorProperties.OnChanged();
		RaisePropertyChanged(ResourceStrings4.GetString(-194623757));
		ApplyDisplayOptions();
		// FinishLoading queues CloseSafely only while this flag is false, and the flag is set to
		// true here before FinishLoading can run.
		SupressAutoPlay = true;
		if (context.source != null)
			ApplyCalibrationSettings(context.source, isRequiredToLoad);
		SyncSceneFromProject();
		RefreshAllPanels();
		DelegateHelper.RaiseEvent(this, changeHandlers);
		// The frame index is restored from the project in both the session and the default source.
		FixedCurrentFrame = Project.CurrentFrame;
		GetDefaultSource().CurrentFrame = Project.CurrentFrame;
		// Either box tracking is queued and the context's OnSceneChanged runs later, or
		// FinishLoading runs at once with ProjectOpened telling whether settings were supplied.
		if (Project.ProjectDescriptor.AllowsPlaybackRate(context.source != null))
			QueueBoxTrackingWithHandler(new EventHandler(context.OnSceneChanged));
		else
			FinishLoading(this, new ChangeEventArgs() { ProjectOpened = context.source != null });
		contentLoader.Initialize2();
		frameTimer.Initialize2();
	}
	/// <summary>
	/// Video, depth and scene overlay flags turn on only when a video is open and the descriptor
	/// allows them. Bones and skin follow the same descriptor value. Trajectories, strobes, limits,
	/// collision objects and pose overlays all start off.
	/// </summary>
	private void ApplyDisplayOptions()
	{
		VideoOpacity = ProjectDescriptor.MinConfidence();
		ShowVideo = IsVideoOpen && ProjectDescriptor.ShowsMotionTimeline();
		DepthOpacity = ProjectDescriptor.DefaultTimeOffset();
		ShowDepth = IsVideoOpen && ProjectDescriptor.UsesGyroFiltering();
		Scene.ShowThumbnails = IsVideoOpen && ProjectDescriptor.CanExportBvh();
		Scene.AlignColorVideoToDepth = IsVideoOpen && ProjectDescriptor.IsWireframeMode();
		Scene.ShowColoredPointCloudForDepth = IsVideoOpen && ProjectDescriptor.IsExportLocked();
		Scene.HideBackground = IsVideoOpen && ProjectDescriptor.IsGridVisible();
		ShowBones = ProjectDescriptor.IsAutoRefreshEnabled();
		ShowSkin = ProjectDescriptor.IsAutoRefreshEnabled();
		ShowTrajectories = false;
		ShowStrobe = false;
		ShowExtraStrobe = false;
		ShowLimits = false;
		ShowCollisionObjects = false;
		ShowPoseMismatch = false;
		ShowPredictedPose = false;
	}
	/// <summary>
	/// Clears undo history so no undo step reaches back into the previous project. Takes are
	/// initialized only for a project opened with settings. The region-of-interest handler is
	/// attached to the current project on each call.
	/// </summary>
	private void FinishLoading(object sender, ChangeEventArgs e)
	{
		ResetUndoHistory();
		if (e.ProjectOpened)
		{
			InitializeTakes();
			Character3D.OnCurrentPoseChanged();
		}
		Project.RegionOfInterest.EditingFinished += OnRegionChanged;
		if (!SupressAutoPlay)
			Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(CloseSafely));
	}
	/// <summary>
	/// Both resolvers pass this session to the invoker and cast the result to MotionProject.
	/// </summary>
	private MotionProject ResolveProjectHost()
	{
		return (MotionProject)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "Lpjb$Yd(Ko", new object[] { this });
	}
	private MotionProject ResolveCalibrationHost()
	{
		return (MotionProject)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "B=>7XYd(M)", new object[] { this });
	}
	/// <summary>
	/// Builds per-character state sized by the project's character count: scene appearances, an
	/// actor collection, and one pose controller per index from CreateTakeController. It then
	/// subscribes to property changes of every scene character.
	/// </summary>
	private void BindCharacters()
	{
		var headers = Project.GetCharacters();
		var appearances = headers.Select(h => h.Appearance).ToArray();
		scene.SetCharacterAppearances(appearances);
		actorCollection = new ActorCollection(Project.GetCharacters().Length);
		characterMocaps = Enumerable.Range(0, Project.GetCharacters().Length).Select(new Func<int, CharacterPoseController>(CreateTakeController)).ToArray();
		for (int ix = 0; ix < scene.CharacterCount; ++ix)
			scene.GetCharacter3D(ix).PropertyChanged += OnCharacterPropertyChanged;
	}
	/// <summary>
	/// A character the scene no longer knows, with an index below zero, loses this handler and is
	/// ignored. For one property name, an actor with a filter gets the filter rebuilt, and panels
	/// refresh only when that actor is the selected one. Nothing happens while actorCollection is
	/// null, as it is after ClearProjectState.
	/// </summary>
	private void OnCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		Character3D source = (Character3D)sender;
		int index = scene.IndexOfCharacter3D(source);
		if (index < 0)
		{
			source.PropertyChanged -= OnCharacterPropertyChanged;
			return;
		}
		if (e.PropertyName == ResourceStrings4.GetString(-194547951) && actorCollection != null)
		{
			var handler = actorCollection[index];
			if (handler.HasFilter())
			{
				handler.GetFilter().Rebuild();
				if (index == SelectedCharacterIndex)
					RefreshAllPanels();
			}
		}
	}
	public ObservableCollection<CameraViewModel> CameraCalibrations => trackingTargets;
	/// <summary>
	/// The selection source is the current scene camera, or the default camera when the scene has
	/// no camera list. With fireResetEvent, the view models are rebuilt, one per scene camera.
	/// Otherwise, existing view models get their selection updated with the change handler
	/// detached, so property changes raised during the update are not handled.
	/// </summary>
	private void SyncCameraCalibrations(bool fireResetEvent)
	{
		Camera source = (Scene.Cameras?[Scene.CurrentCameraIndex]) ?? Scene.DefaultCamera;
		if (fireResetEvent)
		{
			CameraCalibrations.Clear();
			if (Scene.Cameras?.Count > 0)
				foreach (var camera in Scene.Cameras)
				{
					var cc = new CameraViewModel(camera);
					cc.UpdateSelection(source);
					cc.PropertyChanged += OnCameraCalibrationChanged;
					CameraCalibrations.Add(cc);
				}
		}
		else
			for (int i = 0; i < CameraCalibrations.Count; i++)
			{
				var cc = CameraCalibrations[i];
				cc.PropertyChanged -= OnCameraCalibrationChanged;
				cc.UpdateSelection(source);
				cc.PropertyChanged += OnCameraCalibrationChanged;
			}
	}

	/// <summary>
	/// Edits to a camera view model rescale the whole camera system by the ratio of the new value
	/// to the old one. For height over ground, entering 3 for a camera at 2 multiplies
	/// CameraSystemScale by 1.5. A zero or negative old or new value leaves the scale unchanged.
	/// </summary>
	private void OnCameraCalibrationChanged(object sender, PropertyChangedEventArgs e)
	{
		CameraViewModel cc = (CameraViewModel)sender;
		string propertyName = e.PropertyName;
		if (propertyName == ResourceStrings4.GetString(-194639610))
		{
			if (cc.Camera.HeightOverGround > 0
				&& cc.HeightOverGround > 0)
				CameraSystemScale *= cc.HeightOverGround / cc.Camera.HeightOverGround;
		}
		else if (propertyName == ResourceStrings4.GetString(-194639571))
		{
			// The old distance is measured between the camera positions. For the selected camera
			// itself this is zero, so its edits change nothing.
			Camera selected = (Scene.Cameras?[Scene.CurrentCameraIndex]) ?? Scene.DefaultCamera;
			float originalDistance = Vector3.Distance(
				cc.Camera.Position,
				selected.Position);
			if (originalDistance > 0
				&& cc.DistanceToSelectedCamera > 0)
				CameraSystemScale *= cc.DistanceToSelectedCamera / originalDistance;
		}
	}

	/// <summary>
	/// Setting a different height stores it and, when the height-to-scale factor is positive, sets
	/// CameraSystemScale to height times factor; 1.8 with a factor of 0.5 gives 0.9. An equal value
	/// changes nothing and raises no notification.
	/// </summary>
	public float SkeletonHeight
	{
		get
		{
			return Project.GetCalibrationHeader().CalibrationSettings.SkeletonHeight;
		}
		set
		{
			var calibrationSettings = Project.GetCalibrationHeader().CalibrationSettings;
			if (value != calibrationSettings.SkeletonHeight)
			{
				calibrationSettings.SkeletonHeight = value;
				float factor = calibrationSettings.SkeletonHeightToScaleFactor;
				if (factor > 0)
					CameraSystemScale = value * factor;
				RaisePropertyChanged(ResourceStrings4.GetString(-194630344));
			}
		}
	}
	/// <summary>
	/// True only when a positive factor lets SkeletonHeight drive the scale.
	/// </summary>
	public bool ShowSkeletonHeight
	{
		get
		{
			return Project.GetCalibrationHeader().CalibrationSettings.SkeletonHeightToScaleFactor > 0;
		}
	}
	/// <summary>
	/// Requires calibration frames, a selected marker, and, in the current frame, a valid 3D
	/// position for that marker that is also an inlier. MarkGroundAt checks the same conditions.
	/// </summary>
	public bool CanMarkGroundInCurrentFrame
	{
		get
		{
			if (Project != null && Project.GetCalibrationFrames() != null && Project.GetCalibrationFrames().Length != 0)
			{
				if (CurrentMarkerIndex >= 0 && Project.GetCalibrationFrames()[CurrentFrame].MarkerPosition3DValid[CurrentMarkerIndex])
					return Project.GetCalibrationFrames()[CurrentFrame].IsInlier[CurrentMarkerIndex];
			}
			return false;
		}
	}
	public bool IsGroundMarkedInCurrentFrame
	{
		get
		{
			if (Project != null && Project.GetCalibrationFrames() != null && Project.GetCalibrationFrames().Length != 0)
				return Project.GetCalibrationFrames()[CurrentFrame].IsGroundPlane.Any(v => v);
			return false;
		}
	}
	/// <summary>
	/// True when HasGroundPlaneAfterFrame, which receives each frame and its index, matches no
	/// calibration frame. False when there is no project or no frame list.
	/// </summary>
	public bool IsLastGroundPoint
	{
		get
		{
			if (Project != null && Project.GetCalibrationFrames() != null)
				return Project.GetCalibrationFrames().Where(new Func<CalibrationFrame, int, bool>(HasGroundPlaneAfterFrame)).Count() == 0;
			return false;
		}
	}
	/// <summary>
	/// True when no frame before the current one has a ground marker, so an empty list or current
	/// frame 0 gives true.
	/// </summary>
	public bool IsFirstGroundPoint
	{
		get
		{
			if (Project != null && Project.GetCalibrationFrames() != null)
				return Project.GetCalibrationFrames().Where((a, i) => i < CurrentFrame
					&& a.IsGroundPlane.Any(v => v)).Count() == 0;
			return false;
		}
	}
	public void MarkGroundAtCurrentMarker()
	{
		MarkGroundAt(CurrentFrame, CurrentMarkerIndex);
	}
	/// <summary>
	/// Does nothing unless the marker is valid and an inlier in that frame. Otherwise it clears
	/// undo history, flags the marker as ground and starts a calibration pass with false.
	/// </summary>
	public void MarkGroundAt(int ix, int markerIx)
	{
		if (Project.GetCalibrationFrames() != null
			&& Project.GetCalibrationFrames().Length > 0
			&& markerIx >= 0
			&& Project.GetCalibrationFrames()[ix].MarkerPosition3DValid[markerIx]
			&& Project.GetCalibrationFrames()[ix].IsInlier[markerIx])
		{
			ResetUndoHistory();
			Project.GetCalibrationFrames()[ix].IsGroundPlane[markerIx] = true;
			BeginCalibrationPass(false);
		}
	}
	public void ClearGroundInCurrentFrame()
	{
		ClearGroundInFrame(CurrentFrame);
	}
	/// <summary>
	/// Clears undo history and records an undo point for frame ix, unflags every marker of that
	/// frame, then starts a calibration pass.
	/// </summary>
	public void ClearGroundInFrame(int ix)
	{
		if (Project.GetCalibrationFrames() != null && Project.GetCalibrationFrames().Length > 0)
		{
			ResetUndoHistory();
			RecordUndoPoint(ix);
			for (int i = 0; i < Project.GetMarkersPerFrame(); i++)
				Project.GetCalibrationFrames()[ix].IsGroundPlane[i] = false;
			BeginCalibrationPass(false);
		}
	}
	/// <summary>
	/// Selects the lowest-index ground marker in frame ix, and leaves CurrentMarkerIndex unchanged
	/// when the frame has none.
	/// </summary>
	public void SelectFirstGroundMarker(int ix)
	{
		CalibrationFrame frame = Project.GetCalibrationFrames()[ix];
		for (int m = 0; m < Project.GetMarkersPerFrame(); m++)
			if (frame.IsGroundPlane[m])
			{
				CurrentMarkerIndex = m;
				return;
			}
	}
}
