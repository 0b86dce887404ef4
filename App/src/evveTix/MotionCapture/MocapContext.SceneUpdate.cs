/*
 * Exposes motion-capture settings for MocapContext as change-notifying properties and pushes a
 * loaded project and its opened video resource into the 3D scene. LoadProjectFile and the
 * project-loaded handler lead into camera, light and scene setup. ApplyProjectToScene2 wires
 * backgrounds, depth mappings, cameras, gyro sensors, tracking options and per-character frames
 * into the scene. Take ranges from the resource become timeline clips, and SyncSkeletonPoses
 * replaces frames still in T-pose with poses solved from recorded bodies. characterSlots holds a
 * descriptor and optional motion-transfer profile per character index, and UpdateCharacterPose
 * converts tracked poses into each target model through that profile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SharpDX;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using evveTix.MotionCapture.Persistence;
using zalleLixSkeletonModels;
using Camera = evveTix.Optics.Camera;

namespace evveTix.MotionCapture
{
	public sealed partial class MocapContext : ContextBase, IDisposable
	{
		#region Additional Parameters

		public double EvaluationsPerSecond
		{
			get { return evaluationRate; }
			// The setter has no equality check, so every assignment raises the change
			// notification, even when the value is unchanged.
			set
			{
				evaluationRate = value;
				OnPropertyChanged(StringLookup.Get(-2113656297));
			}
		}

		public evveTix.CharacterAnimation.TimelineTrack MainTimelineTrack
		{
			get
			{
				return Project.MainTimelineTrack;
			}
		}
		public evveTix.CharacterAnimation.TimelineTrack Takes
		{
			get
			{
				return Project.Takes;
			}
		}
		public evveTix.CharacterAnimation.TimelineTrack RHandKeyFrames
		{
			get
			{
				// Reads the track of the currently selected character, so the result changes
				// whenever SelectedCharacterIndex changes.
				return project.CharacterMocaps[SelectedCharacterIndex].RHandTrack;
			}
		}
		public FrameHandler RHandKeyFrameHandler
		{
			get { return leftGyroSensor; }
			private set
			{
				leftGyroSensor = value;
				OnPropertyChanged("RHandKeyFrameHandler");
			}
		}
		public evveTix.CharacterAnimation.TimelineTrack LHandKeyFrames
		{
			get
			{
				return project.CharacterMocaps[SelectedCharacterIndex].LHandTrack;
			}
		}
		public FrameHandler LHandKeyFrameHandler
		{
			get { return lHandFrameHandler; }
			private set
			{
				lHandFrameHandler = value;
				OnPropertyChanged("LHandKeyFrameHandler");
			}
		}
		public MotionProfile GetTransferProfile(int characterIndex)
		{
			// Returns null before any character slots exist; otherwise the index is used directly
			// on the slot collection.
			if (characterSlots == null)
				return null;
			return characterSlots[characterIndex].Profile;
		}
		#endregion

		public ActorProperties ActorProperties
		{
			get { return scene.Character3DVisualizer.ActorProperties; }
		}
		public void ApplyActorSizes(float? scale, float? torsoSkeletonWidth, float? torsoSkeletonDepth, float? height, float? distanceToGround, float? waistLeftRightOffset, float? waistUpDownOffset, float? waistFrontBackOffset)
		{
			// Note that the scale argument is written to ActorProperties.Height.
			if (scale.HasValue)
				ActorProperties.Height = scale.Value;
			// The width and waist offsets are solved in one optimization pass and the legs, depth
			// and ground distance in a second one, in that order. Each pass starts from a zero
			// vector sized to its cost function's variable count, and ImplementVariablePertubation
			// is called once TryToReduceCost returns.
			if (torsoSkeletonWidth.HasValue || waistLeftRightOffset.HasValue || waistUpDownOffset.HasValue || waistFrontBackOffset.HasValue)
			{
				var actorCostFunction = CharacterSolver.CreateActorSizeAndTransitionCostFunction(Character3D, ActorProperties, torsoSkeletonWidth, waistLeftRightOffset, waistUpDownOffset, waistFrontBackOffset);
				var actorModelOptimizationHistory = new OptimizationRun(actorCostFunction, 25);
				var optimizationVariables = new evveTix.Optimization.DoubleVector(actorCostFunction.GetVariableCount(), 0);
				actorModelOptimizationHistory.TryToReduceCost(optimizationVariables);
				actorCostFunction.ImplementVariablePertubation();
			}
			if (height != null || torsoSkeletonDepth != null || distanceToGround != null)
			{
				var actorCostFunction = CharacterSolver.CreateActorLegsAndTorsoDepthCostFunction(Character3D, ActorProperties, torsoSkeletonDepth, height, distanceToGround);
				var actorModelOptimizationHistory = new OptimizationRun(actorCostFunction, 15);
				var optimizationVariables = new evveTix.Optimization.DoubleVector(actorCostFunction.GetVariableCount(), 0);
				actorModelOptimizationHistory.TryToReduceCost(optimizationVariables);
				actorCostFunction.ImplementVariablePertubation();
			}
		}
		public bool RequireActorColorsSetting
		{
			get
			{
				// A project with no character mocaps never asks for colors.
				if (Project == null || Project.CharacterMocaps == null || Project.CharacterMocaps.Length == 0)
					return false;
				// Returns true as soon as any character's colors equal the default appearance for
				// its index, meaning at least one actor still has default colors.
				for (int i = 0; i < scene.CharacterArrayVisualizer.Count; i++)
					if (scene.CharacterArrayVisualizer[i].ActorProperties.Appearance.ColorsAreEqualTo(ActorProperties.GetDefaultAppearance(scene.DefaultAppearance, i)))
						return true;
				return false;
			}
		}

		public int LevelOfDetail
		{
			get { return Project.Configuration.LevelOfDetail; }
			set
			{
				// Assigning the current value does nothing; otherwise running jobs are cancelled
				// before the detail level changes in both the configuration and the visualizer.
				if (value != LevelOfDetail)
				{
					CancelJobs();
					Project.Configuration.LevelOfDetail = value;
					scene.CharacterArrayVisualizer.LevelOfDetail = value;
					// The view cost function is enabled only for detail levels above zero.
					scene.CostFunctionOptions.EnableViewCostFunction(value > 0);
					scene.InvokeRender();
					OnPropertyChanged("LevelOfDetail");
				}
			}
		}
		public bool IsNotReleaseLogic
		{
			get
			{
				// Always false.
				return false;
			}
		}
		public CharacterDescriptor TargetCharacterDescriptor
		{
			get { return characterSlots == null ? null : characterSlots[SelectedCharacterIndex].Descriptor; }
		}
		public EulerAngles123 TargetCharacterOrientation
		{
			// Without a profile the getter returns a default-constructed EulerAngles123, and the
			// setter ignores the assignment.
			get { return HasMotionTransferProfile ? characterSlots[SelectedCharacterIndex].Profile.TargetOrientation : new EulerAngles123(); }
			set
			{
				if (HasMotionTransferProfile)
				{
					characterSlots[SelectedCharacterIndex].Profile.TargetOrientation = value;
					animationEditorView.Invalidate();
					OnPropertyChanged("TargetCharacterOrientation");
				}
			}
		}
		public EditableBoneMap EditableBoneMap
		{
			get
			{
				return HasMotionTransferProfile ? characterSlots[SelectedCharacterIndex].Profile.EditableBoneMap : null;
			}
		}
		public bool HasMotionTransferProfile
		{
			// False while no character slots exist; otherwise it reflects the selected character's
			// slot.
			get { return characterSlots == null ? false : characterSlots[SelectedCharacterIndex].HasProfile; }
		}

		public bool AdvancedMotionTransferEnabled
		{
			get { return advancedTransferEnabled; }
			set
			{
				advancedTransferEnabled = value;
				// The flag is stored even before slots exist; it is pushed to the slots and the
				// transfer is recomputed only once they do.
				if (characterSlots != null)
				{
					characterSlots.SetAdvancedTransferEnabled(value);
					characterSlots.UpdateTransfer();
					RefreshAllViews2();
				}
				OnPropertyChanged("AdvancedMotionTransferEnabled");
			}
		}
		public bool SideBySideEnabled
		{
			get { return showSkeleton; }
			set
			{
				// Only a real change moves the target characters and notifies.
				if (showSkeleton != value)
				{
					showSkeleton = value;
					UpdateSideBySideTransform();
					OnPropertyChanged("SideBySideEnabled");
				}
			}
		}
		public bool IsBetaVersion
		{
			get
			{
				return false;
			}
		}
		public void InitializeHost()
		{
			// Delegates to the object returned by ResourceLoader.GetLogger, passing this context
			// as the only argument.
			ResourceLoader.GetLogger().Execute(ResourceLoader.GetStream(), "Vj*mMUnsrd", new object[] { this });
		}

		private void OnProjectLoaded(object sender, EventArgs args)
		{
			if (Project != null)
				ApplyProjectToScene();
		}
		public bool IsDisposed
		{
			get { return disposed; }
			private set { disposed = value; }
		}
		public void Dispose()
		{
			// Disposes the opened resource, the action recorder and the body tracker when present,
			// then runs Cleanup; a second call finds IsDisposed set and does nothing.
			if (!IsDisposed)
			{
				if (GetResource() != null)
					GetResource().Dispose();
				if (actionRecorder != null)
					actionRecorder.Dispose();
				if (bodyTracker != null)
					bodyTracker.Dispose();
				Cleanup.Run();
			}
			IsDisposed = true;
		}

		#region Setting steps
		protected override void ReleaseBackgrounds()
		{
			// Clears all four background and foreground slots of the scene.
			scene.PrimaryBackground = null;
			scene.PrimaryForeground = null;
			scene.SecondaryBackground = null;
			scene.SecondaryForeground = null;
		}
		protected override ResourceBase CreateResource(string path)
		{
			// Paths CameraHelpers cannot open produce no resource.
			if (!CameraHelpers.CanOpen(path))
				return null;
			return new CameraHelpers(path, afgg, Dispatcher, resourceOptions);
		}
		#endregion

		Pose3D CreateSpacedTPose(int characterIndex)
		{
			var resultPose = scene.GetCharacterVisualizer(characterIndex).TPose.Clone();
			// Spreads characters 0.5 units apart along X, centred on zero. With three characters
			// the offset base is (3 - 1) / 2 = 1, so indices 0, 1, 2 shift by -0.5, 0 and +0.5;
			// with two they shift by -0.25 and +0.25.
			resultPose.Translation = resultPose.Translation + new Vector3(0.5f * (characterIndex - (Project.CharacterMocaps.Length - 1) / 2f), 0, 0);
			return resultPose;
		}
		bool ResetInvalidPoses(CharacterMocap characterMocap)
		{
			// True when any frame was changed, so the caller can tell whether the mocap data was
			// altered.
			bool result = false;
			int bonesCount = characterMocap.Character3D.Bones.Count;
			foreach (var f in characterMocap.Frames)
			{
				// A missing or short Pose2D3 is replaced by a copy of the T-pose, while short
				// Pose3D2 and Pose3D3 poses are dropped to null. A pose counts as short when it
				// has fewer rotations than the skeleton has bones.
				if ((f.Pose2D3 == null) || (f.Pose2D3.Rotations.Length < bonesCount))
				{
					f.Pose2D3 = characterMocap.Character3D.TPose.Clone();
					result = true;
				}
				if (f.Pose3D2 != null && f.Pose3D2.Rotations.Length < bonesCount)
				{
					f.Pose3D2 = null;
					result = true;
				}
				if (f.Pose3D3 != null && f.Pose3D3.Rotations.Length < bonesCount)
				{
					f.Pose3D3 = null;
					result = true;
				}
			}
			return result;
		}
		void UpdateFixedFrameRange()
		{
			// With no take data, or no takes for index 0, the current frame is reset to 0 and no
			// clips are created.
			if (GetResource().ActorAndTakeData == null)
			{
				FixedCurrentFrame = 0;
				return;
			}
			var actorTakeData = GetResource().ActorAndTakeData.GetTakes(0);
			if (actorTakeData == null || actorTakeData.Count == 0)
			{
				FixedCurrentFrame = 0;
				return;
			}
			int takeIndex = 0;
			// takeIndex counts only the takes AddTakeTrack accepts.
			foreach (var td in actorTakeData)
				AddTakeTrack(td, ref takeIndex);
			// The region of interest follows the first take as it stands after AddTakeTrack has
			// called Clip on it, whether or not that take was long enough to get a clip.
			Project.RegionOfInterest.SetBeginFrame(actorTakeData[0].BeginFrameIndex);
			Project.RegionOfInterest.SetEndFrame(actorTakeData[0].EndFrameIndex);
			FixedCurrentFrame = Project.RegionOfInterest.BeginFrame;
		}

		void AddTakeTrack(TakeData takeData, ref int takeIndex)
		{
			// The take is clipped to the project's frame count first; takes spanning fewer than 10
			// frames are skipped and do not consume an index.
			takeData.Clip(0, Project.FramesCount);
			if (takeData.EndFrameIndex - takeData.BeginFrameIndex < 10)
				return;
			// Existing clips are reused in order and new ones are named from a 1-based index. For
			// takes of 5 and 40 frames, the first is skipped and the second fills clip 0, named
			// "Take1" if created here.
			if (takeIndex >= Project.Takes.Count)
				Project.Takes.Add(new evveTix.CharacterAnimation.TimelineClip("Take" + (takeIndex + 1)));
			Project.Takes[takeIndex].SetBeginFrame(takeData.BeginFrameIndex);
			Project.Takes[takeIndex].SetEndFrame(takeData.EndFrameIndex);
			SyncSkeletonPoses(takeData.BeginFrameIndex);
			++takeIndex;
		}

		public void SyncSkeletonPoses(int frameIndex)
		{
			// The current frame is switched to frameIndex for the solve and restored at the end,
			// so callers keep their position.
			int currentFrame = FixedCurrentFrame;
			FixedCurrentFrame = frameIndex;
			var skeletonsMulti = GetResource()?.Skeletons;
			// Only the first skeleton set is used, and body i is matched to character i; the loop
			// stops when there are fewer bodies than characters.
			if (skeletonsMulti != null && skeletonsMulti.Length > 0 && skeletonsMulti[0] != null && skeletonsMulti[0].Bodies != null)
			{
				for (int index = 0; index < Project.CharacterMocaps.Length; ++index)
				{
					if (skeletonsMulti[0].Bodies.Length <= index)
						break;
					// A frame is replaced only while its Pose2D3 still equals the character's
					// T-pose apart from translation, so poses already tracked or edited are kept.
					if (Pose3D.IsSamePoseExcludingTranslation(scene.GetCharacterVisualizer(index).TPose, Project.CharacterMocaps[index].Frames[frameIndex].Pose2D3))
					{
						var newPoses = PoseSolver.CreateCharacterPosesFrom(skeletonsMulti[0].Bodies[index], false, GetCharacter3D(index), Project.WideHardware[0], Scene.JointLimitsType, false);
						// Pose2D3 and Pose3D2 each receive their own clone of the solved pose.
						Project.CharacterMocaps[index].Frames[frameIndex].Pose2D3 = newPoses.Clone();
						Project.CharacterMocaps[index].Frames[frameIndex].Pose3D2 = newPoses.Clone();
					}
				}
			}
			FixedCurrentFrame = currentFrame;
		}

		void ApplyProjectToScene2()
		{
			// Without an open video all backgrounds and depth mappings are null; with one,
			// calibration projects use the calibration texture sets instead of the regular ones.
			var bg = IsVideoOpen ? (Project.ProjectSubKind == ProjectSubKind.Calibration ? GetResource().PrimaryCalibrationBackgroundTextures : GetResource().PrimaryBackgroundTextures) : null;

			scene.PrimaryBackground = bg;
			scene.SecondaryBackground = IsVideoOpen ? (Project.ProjectSubKind == ProjectSubKind.Calibration ? GetResource().SecondaryCalibrationBackgroundTextures : GetResource().SecondaryBackgroundTextures) : null;
			var lookupTables = IsVideoOpen ? GetResource().DepthToColorApproximations : null;
			var calibrationToolkits = IsVideoOpen ? GetResource().DepthToCameraSpaceTables : null;
			scene.SetDepthMappings(lookupTables, calibrationToolkits);

			ApplyCameras();
			ApplyGyroSensors();

			scene.Light = Project.Light;
			scene.InvokeRenderCore();

			scene.FootTrackingEnabled = Project.Configuration.FootTrackingEnabled;
			scene.GroundCollisionsEnabled = !Project.Configuration.GroundCollisionsDisabled;
			scene.ShoulderTrackingEnabled = Project.Configuration.ShoulderTrackingEnabled;
			scene.SpineFlexibility = Project.Configuration.SpineFlexibility;
			scene.HeadTrackingEnabled = Project.Configuration.HeadTrackingEnabled;
			scene.UseOldTrackingAlgorithm = Project.Configuration.UseOldTrackingAlgorithm;
			scene.UseGaussianCostForTracking = Project.Configuration.UseGaussianCostForTracking;
			scene.JointLimitsType = Project.Configuration.JointLimitsType;
			scene.PredictionType = Project.Configuration.PredictionType;
			// All six body parts are switched on for tracking regardless of configuration.
			scene.TrackTorso = true;
			scene.TrackHead = true;
			scene.TrackLeftArm = true;
			scene.TrackRightArm = true;
			scene.TrackLeftLeg = true;
			scene.TrackRightLeg = true;
			scene.GroundVisualizer.Project = Project;
			scene.WallVisualizer.Project = Project;
			scene.CameraArrayVisualizer.CameraFrames = Project.CameraFrames;
			scene.MotionCaptureObject.Project = Project;
			scene.MotionCaptureObject.MotionCaptureCore = Character3D;
			scene.MotionCaptureObject.Target = scene.CharacterArrayVisualizer.TimelineTrack;
			scene.CharacterArrayVisualizer.TimelineTrack.Parent = MainTimelineTrack;
			scene.CharacterArrayVisualizer.TimelineTrack.Duration = TimeSpan.Zero;
			scene.CharacterArrayVisualizer.SetRegionOfInterest(Project.RegionOfInterest);
			// Handlers are added on every call of this method.
			scene.CharacterArrayVisualizer.ActorTransition.PropertyChanged += OnCharacterArrayChanged;
			for (int i = 0; i < project.CharacterMocaps.Length; i++)
			{
				scene.CharacterArrayVisualizer[i].Frames = Project.CharacterMocaps[i].Frames;
				scene.CharacterArrayVisualizer[i].ActorProperties.PropertyChanged += new PropertyChangedEventHandler((sender, e) =>
				{
					OnPropertyChanged("ActorProperties");
				});
			}
			scene.Kinect3DBoardVisualizer.Project = Project;
			scene.SetPercentsOfRelativeOffsetMarkerPosition();
			// Selection is reset to the first character after the scene is rebuilt.
			SelectedCharacterIndex = 0;
		}
		void ApplyCameras()
		{
			if (IsVideoOpen && GetResource().CameraModelNames != null)
			{
				// Camera model names are copied by index from the resource into the project's
				// hardware list.
				for (int i = 0; i < Project.WideHardware.Count; i++)
					Project.WideHardware[i].ModelName = GetResource().CameraModelNames[i];
			}

			scene.Cameras = Project.WideHardware;
			scene.SetActiveCameraIndex(0);
			// Calibrations are rebuilt after the primary cameras are set and again after the
			// secondary ones.
			RebuildCameraCalibrations(true);

			// Secondary cameras are built from the resource's secondary video headers through
			// CreateCamera, or left null when no video or headers are present.
			Camera[] cameras2 = IsVideoOpen && GetResource().SecondaryVideoHeaders != null ? GetResource().SecondaryVideoHeaders.Select<CameraInfo, Camera>(CreateCamera).ToArray() : null;
			IList<Camera> cameras = cameras2;

			scene.SecondaryCameras = cameras2;
			project.SetSecondaryCameras(cameras);
			RebuildCameraCalibrations(true);
		}

		void ApplyGyroSensors()
		{
			if (ProjectDescriptor.IsModelLicensed())
			{
				var sensorContext = new SensorContext();
				sensorContext.Characters = CharacterMocaps.Select(c => c.Character3D).ToArray();
				sensorContext.GyroHeaders = Project.GyroHeaders;
				// Sensor numbers are 1-based: with a gyro count of 3, CreateSensor is called with
				// 1, 2 and 3.
				scene.GyroSensors = Enumerable.Range(1, Project.DeviceSetup.GyroCount).Select<int, GyroSensor>(sensorContext.CreateSensor).ToArray();
			}
			else
			{
				// Without a licensed model the scene gets an empty sensor array instead of null.
				scene.GyroSensors = new GyroSensor[0];
			}
			scene.GyroVisualizer.SetGyroRecognition(IsVideoOpen);
		}

		private void OnCharacterArrayChanged(object sender, PropertyChangedEventArgs e)
		{
			scene.InvokeRender();
		}

		public bool RequireLightSetting
		{
			get
			{
				if (Project == null)
					return false;
				if (Project.DeviceSetup == null)
					return false;
				// Projects whose device setup has depth never ask for light.
				if (Project.DeviceSetup.HasDepth)
					return false;
				if (lastLight == null)
					return true;
				// With no remembered light the answer is true; otherwise it is true only while the
				// project light still has the remembered position and ambient intensity.
				return Project.Light.Position == lastLight.Position && Project.Light.AmbientLightIntensity == lastLight.AmbientLightIntensity;
			}
		}
		public void CenterLight()
		{
			// Places the light at the world point under the viewport centre, one pixel up and
			// left; a 1920×1080 viewport gives screen point (959, 539, 0).
			Scene.Light.Position = Scene.GetWorldPosition(new Vector3(Scene.DefaultViewport.Width / 2f - 1f, Scene.DefaultViewport.Height / 2f - 1f, 0));
			Scene.InvokeRenderCore();
			Scene.InvokeRender();
		}
		public void LoadProjectFile(string path)
		{
			// The archive loader is chosen only by file extension.
			if (FileTypeRegistry.ArchiveFiles.IsMatchExtension(path))
				Project.LoadFromArchive(path);
			else
				Project.LoadFromFile(path);
			ApplyCameras();
			scene.Light = Project.Light;
			scene.InvokeRenderCore();
			// Calibration projects get a camera system scale of 1 before the project is applied to
			// the scene.
			if (Project.ProjectSubKind == ProjectSubKind.Calibration)
				SetCameraSystemScale(1f);
			ApplyProjectToScene();
		}

		ModelAsset CreateTransferProfileAsset(string absolutePath1, string absolutePath2)
		{
			return (ModelAsset)ResourceLoader.GetLogger().Evaluate(ResourceLoader.GetStream(), "d4_2gUnsrd", new object[] { this, absolutePath1, absolutePath2 });
		}

		public void SetTargetCharacter(CharacterDescriptor desc)
		{
			if (characterSlots == null)
				return;
			// The profile may be null; the slot is still replaced, and the scene is updated with a
			// null model.
			var profile = desc.CreateProfile(scene.Character3D, LoadModel);
			var model = profile == null ? null : profile.Model;
			characterSlots[SelectedCharacterIndex] = new CharacterState(desc, profile);
			scene.UpdateCharacter(model);
			if (profile != null)
			{
				// Going through the property setter also pushes the flag to all slots, recomputes
				// the transfer and refreshes the views.
				AdvancedMotionTransferEnabled = profile.EnableEditing;
			}
			if (model != null)
			{
				UpdateSideBySideTransform();
			}
			// Clears Pose2D4 on every camera frame after the target character changes.
			for (int i = 0; i < Project.CameraFrames.Count; i++)
				Project.CameraFrames[i].Pose2D4 = null;
			RefreshAllViews2();
		}
		private void RefreshAllViews2()
		{
			OnPropertyChanged(StringLookup.Get(-2113656565));
			OnPropertyChanged("TargetCharacterOrientation");
			OnPropertyChanged(StringLookup.Get(-2113656469));
			OnPropertyChanged(StringLookup.Get(-2113656511));
			OnPropertyChanged("AdvancedMotionTransferEnabled");
			// Raises change notifications for the motion-transfer properties, then publishes a
			// reset request.
			PublishResetRequest();
		}
		private void UpdateCharacterPose(int characterIndex)
		{
			// The null-conditional check treats a null slot as having no profile.
			bool hasProfile = characterSlots != null && characterSlots[characterIndex]?.HasProfile == true;
			if (hasProfile)
			{
				var targetModel = scene.GetTargetCharacterModel(characterIndex);
				// With camera frames, a stored Pose2D4 for the current frame is used as is, and
				// only when it is absent is the tracked Pose2D3 converted through the profile.
				// Without camera frames, the live pose of Character3D is converted instead.
				if (Project.CameraFrames.Count > 0)
				{
					var targetPose = characterMocaps[characterIndex].Frames[CurrentFrame].Pose2D4;
					if (targetPose == null)
					{
						var trackedPose = characterMocaps[characterIndex].Frames[CurrentFrame].Pose2D3;
						targetModel.CurrentPose = characterSlots[characterIndex].Profile.ConvertPose(trackedPose);
					}
					else
					{
						targetModel.CurrentPose = targetPose;
					}
				}
				else
				{
					var curPose = Character3D.CurrentPose;
					targetModel.CurrentPose = characterSlots[characterIndex].Profile.ConvertPose(curPose);
				}
			}
			// A save request is published for the selected character even when it has no profile.
			if (characterIndex == SelectedCharacterIndex)
				PublishSaveRequest();
		}
		private void UpdateAllCharacterPoses()
		{
			for (int i = 0; i < scene.CharacterCount; i++)
				UpdateCharacterPose(i);
		}

		private void UpdateCurrentFramePoses()
		{
			// A negative current frame updates nothing, and characters with fewer frames than the
			// current index are skipped.
			if (CurrentFrame < 0)
				return;
			for (int i = 0; i < characterMocaps.Length; i++)
			{
				if (CurrentFrame < characterMocaps[i].Frames.Count)
				{
					characterMocaps[i].Character3D.CurrentPose = characterMocaps[i].Frames[CurrentFrame].Pose2D3;
					UpdateCharacterPose(i);
				}
			}
		}
		private void UpdateSideBySideTransform()
		{
			var p = scene.TargetCharacterArrayVisualizer;
			// When side-by-side is on, the target characters are shifted one unit along X;
			// otherwise the identity transform puts them back.
			p.SetTransform(showSkeleton ? Matrix.Translation(Vector3.UnitX) : Matrix.Identity);
		}

	}
}
