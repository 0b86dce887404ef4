/*
 * Drives per-frame view refresh, tracking runs, background jobs, video export and pose editing for
 * a motion capture project. RefreshView pushes the current frame's video, sensor, skeleton and
 * camera data into the scene, then lets any active job record an undo point and react. Tracking
 * entry points first stop everything, then queue an EditorState of ordered steps or run a
 * CaptureSession. At most one job and one editor state are held at a time, and their finish
 * handlers clear them again. Pose helpers read and write the current frame or the region of
 * interest, then keep Character3D's displayed pose in step.
 */
using ActorWardrobe;
using cytaRia;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Optics;
using evveTix.SharpDXIntegration;
using evveTix.Video;
using zalleLixSkeletonModels.Kinect2;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using K2SkeletonBody = zalleLixSkeletonModels.Kinect2.K2SkeletonBody;

namespace evveTix.MotionCapture
{
	public sealed partial class MocapContext : ContextBase, IDisposable
	{
		/// <summary>
		/// The setter does nothing when the mode is unchanged; otherwise it raises PropertyChanged
		/// and redraws. A mode of None makes RefreshView clear actor skeletons instead of setting
		/// them.
		/// </summary>
		public MocapScene.SkeletonDisplayMode ShowSkeletonData { get { return scene.ShowSkeletons; } set { if (ShowSkeletonData != value) { scene.ShowSkeletons = value; OnPropertyChanged(StringLookup.Get(-2113656608)); RefreshView(); } } }
		/// <summary>
		/// Same pattern as ShowSkeletonData: it notifies and redraws only when the colour actually
		/// changes.
		/// </summary>
		public MocapScene.SkeletonColorKind SkeletonColor { get { return scene.SkeletonColor; } set { if (SkeletonColor != value) { scene.SkeletonColor = value; OnPropertyChanged(StringLookup.Get(-2113656583)); RefreshView(); } } }

		/// <summary>
		/// Runs on every frame change. The order is: video textures, gyro values, per-actor
		/// skeletons, cameras, hand keyframe rendering around the base refresh, and finally
		/// notification of the active job.
		/// </summary>
		protected override void RefreshView()
		{
			scene.PrimaryForeground = VideoTexture;
			// Secondary textures are taken only for stereo projects with open video, so a mono
			// project keeps whatever SecondaryForeground already holds.
			if(ProjectDescriptor.IsAnyVideoStereo() && IsVideoOpen )
				scene.SecondaryForeground = GetCurrentReadOnlyProject().SecondaryVideoTextures;
			
			if(VideoLayout.HasGyros && IsVideoOpen)//Update values from sensors.
			{
				// GyroOrientations is read in the same order as scene.GyroSensors, so it must hold
				// at least one entry per sensor.
				int i = 0;
				foreach(GyroSensor gz in scene.GyroSensors)
					gz.RawOrientation = GetCurrentReadOnlyProject().GyroOrientations[i++];
			}
			
			// The character timeline starts at the current playback position, so the visualizers
			// show the frame being viewed.
			scene.CharacterArrayVisualizer.GetTimeline().BeginTime = Position;

			if (Project != null)
			{
				Project.CurrentFrame = CurrentFrame;
				Project.CurrentCameraIndex = scene.CurrentCameraIndex;

				if (GetCurrentReadOnlyProject() != null)
				{
					// Skeleton overlays are written only for Action projects. Other sub-kinds just
					// get the project's frame and camera indices updated.
					if (Project.GetSubKind() == ProjectSubKind.Action)
					{
						for (int bi = 0; bi < Project.GetActors().Length; bi++)
							scene.CharacterArrayVisualizer[bi].FrameIndex = CurrentFrame;
	
						K2SkeletonFrame[] skeletons = GetCurrentReadOnlyProject().Skeletons;
						// Skipped while SuppressPropertyChangedForTracking is set, and when there
						// is no skeleton frame at all.
						if(!SuppressPropertyChangedForTracking && skeletons != null && skeletons.Length > 0)
						{
							for(int actorIdx = 0; actorIdx < Project.GetActors().Length; actorIdx++)
							{
								scene.CharacterArrayVisualizer[actorIdx].CurrentCameraIndex = scene.CurrentCameraIndex;
								//update visualizers in other views as well.
								for (int cami = 0; cami < scene.Cameras.Count; ++cami)
								{
									// Skeleton frames are indexed by camera. A camera with no
									// entry, for example camera 2 when only two frames exist, gets
									// null and so no body.
									K2SkeletonFrame skeletonFrame = (cami < skeletons.Length) ? skeletons[cami] : null;
									if (ShowSkeletonData != MocapScene.SkeletonDisplayMode.None)
									{
										// Bodies are indexed by actor. If camera 0 saw one body
										// and actorIdx is 1, bodyData is null and the actor's
										// frame receives a null skeleton for that camera.
										K2SkeletonBody bodyData = (skeletonFrame != null && skeletonFrame.BodyCount > actorIdx) ? skeletonFrame.Bodies[actorIdx] : null;
										Project.GetActors()[actorIdx].Frames[CurrentFrame].SetSkeleton(bodyData, cami, scene.Cameras[cami]);
									}
									else
									{
										Project.GetActors()[actorIdx].Frames[CurrentFrame].ClearSkeleton();
									}
								}
							}
						}
					}
				}
			}

			// Update the position of the camera
			bool isDefaultCameraActive = scene.DefaultCamera.View == scene.View;

			// Cameras come from the last read-only project, not the current one, and only when the
			// current frame has camera data.
			if (GetLastReadOnlyProject().Frames.Count > 0 && GetLastReadOnlyProject().Frames[CurrentFrame].Cameras != null)
			{
				//Update all cameras.
				for (int cami = 0; cami < scene.Cameras.Count; ++cami)
				{
					Camera cam = GetLastReadOnlyProject().Frames[CurrentFrame].Cameras[cami];
					scene.Cameras[cami] = cam;
				}
	
				// After the copy, the default camera becomes the selected camera of this frame.
				// The view follows it only if the user was looking through the default camera
				// before.
				scene.DefaultCamera = scene.Cameras[scene.CurrentCameraIndex];
				if (isDefaultCameraActive)
				{
					scene.View = scene.DefaultCamera.View;
				}
			}

			if (ProjectDescriptor.EnableOtherTracks)
			{
				// The hand handlers render the current frame only during base.RefreshView; the
				// matching Remove calls below undo this afterwards.
				if (RHandKeyFrameHandler != null)
					RHandKeyFrameHandler.SetCurrentFrameIndexForRendering(CurrentFrame);

				if (LHandKeyFrameHandler != null)
					LHandKeyFrameHandler.SetCurrentFrameIndexForRendering(CurrentFrame);
			}

			if (Project != null)
			{
				UpdateCurrentFramePoses();
			}
			
			base.RefreshView();
			AnimationEditor.OnCurrentFrameChanged();
			
			if (ProjectDescriptor.EnableOtherTracks)
			{
				if (RHandKeyFrameHandler != null)
					RHandKeyFrameHandler.RemoveCurrentFrameIndexForRendering();

				if (LHandKeyFrameHandler != null)
					LHandKeyFrameHandler.RemoveCurrentFrameIndexForRendering();
			}

			// An undo point is recorded for every non-batch job at the job's own frame, which is
			// CurrentFrame shifted by GetFrameOffset. Frame 12 with offset 3, for example, records
			// frame 15.
			if (GetCurrentJob() != null && GetCurrentJob().IsActive())
			{
				if (!(GetCurrentJob() is BatchTrackingJob))
				{
					RecordUndoPoint(CurrentFrame + GetCurrentJob().GetFrameOffset());
				}

				GetCurrentJob().OnAnimationFrameChanged();
			}
		}

		/// <summary>
		/// Keeps the scene's selection and the project's stored camera index in agreement.
		/// </summary>
		public void SetCameraIndex(int cameraIndex)
		{
			Scene.SelectCamera(cameraIndex);
			project.CurrentCameraIndex = cameraIndex;
		}
		/// <summary>
		/// Runs only when the clothing model is visible and video is open. StopAllTracking clears
		/// any previous editor state, so the new one is normally built.
		/// </summary>
		public void StartClothingPass()
		{
			if(ProjectDescriptor.ActorClothingModelVisibility != Visibility.Visible)
				return;
			
			if(!IsVideoOpen)
				return;
			
			StopAllTracking();
			if(GetEditorState() == null)
			{
				ProcessingProgress.SecondsPerFrame = 0;
				Evaluations = 0;
				EvaluationsPerSecond = 0;
				// The editor state works on the selected character. OnTrackingCompleted copies its
				// results back into the project and then clears it.
				SetEditorState(new EditorState(this, SelectedCharacterIndex, Dispatcher));
				GetEditorState().TrackingFinished += OnTrackingCompleted;
				GetEditorState().AddStep(ClothingModelFactory.CreateStep(this.ActorProperties.ClothingModel, this.ActorProperties.HandsColorSameAsFace, true));
				// afhe is subscribed after OnTrackingCompleted, on the same event.
				GetEditorState().TrackingFinished += afhe;
				TaskScheduler.AddJob(GetEditorState(), StringLookup.Get(-2113656482));
			}
		}
		/// <summary>
		/// Builds the full body fitting sequence: body shape, joints, optional long-sleeve and
		/// hand-colour passes, hands, face and feet.
		/// </summary>
		public void StartFullBodyTracking()
		{
			if(ProjectDescriptor.ActorClothingModelVisibility != Visibility.Visible)
				return;
			
			if(!IsVideoOpen)
				return;
			
			StopAllTracking();
			if(GetEditorState() == null)
			{
				ProcessingProgress.SecondsPerFrame = 0;
				Evaluations = 0;
				EvaluationsPerSecond = 0;
				SetEditorState(new EditorState(this, SelectedCharacterIndex, Dispatcher));
				GetEditorState().TrackingFinished += OnTrackingCompleted;
				
				// With a single camera, a preliminary shape, joint and camera-alignment pass comes
				// before the main steps, and one more camera alignment is appended at the end.
				if (scene.Cameras.Count == 1)
				{
					GetEditorState().AddStep(new BodyShapeStep());
					GetEditorState().AddStep(new JointFitStep());
					GetEditorState().AddStep(new CameraAlignStep());
				}
				
				GetEditorState().AddStep(new BodyShapeStep());
				GetEditorState().AddStep(new JointFitStep());
				
				if(this.ActorProperties.ClothingModel == ClothingModel.TShirtOverLongSleeveShirt)
				{
					GetEditorState().AddStep(new LongSleeveStep());
				}
				
				if (!this.ActorProperties.HandsColorSameAsFace)
				{
					GetEditorState().AddStep(new HandColorStep());
				}
				
				GetEditorState().AddStep(new HandsStep(this.ActorProperties.HandsColorSameAsFace, false));
				
				GetEditorState().AddStep(new FaceFitStep());
				GetEditorState().AddStep(new FootFitStep());
				
				if (scene.Cameras.Count == 1)
				{
					GetEditorState().AddStep(new CameraAlignStep());
				}
				
				GetEditorState().TrackingFinished += afhe;
				TaskScheduler.AddJob(GetEditorState(), StringLookup.Get(-2113656704));
			}
		}
		
		/// <summary>
		/// Converts frame duration to a rate. 1/30 s per frame gives 30, which counts as slow; 1/60
		/// s gives 60, which does not. The threshold is 50.
		/// </summary>
		public bool IsSlowFrameRate()
		{
			var timePerFrame = TimePerFrame;
			return 1 / timePerFrame.TotalSeconds < 50;
		}

		/// <summary>
		/// Returns true, which cancels the run, when the batch editor check yields null or true, or
		/// when it throws. In the throwing case an error message is shown first.
		/// </summary>
		private bool ShouldAbortTracking(CatalogEntry entry)
		{
			try
			{
				bool? result = batchEditor.Check(entry);
				return result == null || result == true;
			}
			catch(Exception exc)
			{
				MessageService.ShowError(MainWindow, StringLookup.Get(-2113592007), exc.UnwrapOne().Message);
				return true;
			}
		}
		/// <summary>
		/// Chooses between retracking joints and adding tracking, based on whether the current
		/// frame and its neighbours hold tracked poses.
		/// </summary>
		public void TrackCurrentFrame()
		{
			if (!CanTrack())
				return;
			
			StopAllTracking();
			
			TrackingOptions trackOpts = Scene.TrackingOptions;
			
			if(!trackOpts.DoBodies.HasAny())
			{
				ShowTrackingUnavailable();
				return;
			}
			
			int framei = CurrentFrame;
			// Retracking is chosen when the current frame is tracked but at least one neighbour is
			// not. Frames 4, 5 and 6 with 5 tracked and 4 untracked retrack. If 5 is untracked, or
			// all three are tracked, additional tracking runs.
			if (!IsFrameTPose(framei) && (!IsFrameTPose(framei - 1) || !IsFrameTPose(framei + 1)))
			{
				StartJointRetracking();
				return;
			}
			StartAdditionalTracking();
		}

		public void ApplyCurrentSkeletons()
		{
			if (!IsVideoOpen)
				return;
			
			ApplySkeletons(GetCurrentReadOnlyProject().Skeletons, false);
		}

		public void ApplySkeletons(K2SkeletonFrame[] skeletons, bool mirror)
		{
			// This guard lets PoseFromSkeletonArray index by the current camera without its own
			// bounds check.
			if (skeletons == null || skeletons.Length <= scene.CurrentCameraIndex)
				return;
			
			// The solved pose is cloned before it is assigned, so the character never shares an
			// instance with the solver result.
			Pose3D pose = PoseFromSkeletonArray(SelectedCharacterIndex, skeletons, mirror);
			if (pose != null)
				Character3D.CurrentPose = pose.Clone();
		}

		public Pose3D PoseFromSkeletonArray(int characterIndex, K2SkeletonFrame[] skeletons, bool mirror)
		{
			// Always uses the currently selected camera's skeleton frame, whatever cameras the
			// array covers.
			K2SkeletonFrame skeletonFrame = skeletons[scene.CurrentCameraIndex];
			return PoseFromSkeleton(characterIndex, skeletonFrame, mirror);
		}

		public Pose3D PoseFromSkeleton(int characterIndex, K2SkeletonFrame skeletonFrame, bool mirror)
		{
			// Returns null when the frame, its body list or the requested body is missing. The
			// index itself is not range-checked here.
			if (skeletonFrame == null || skeletonFrame.Bodies == null || skeletonFrame.Bodies[characterIndex] == null)
				return null;
			
			// Solves against the project track of the current camera, using the scene's joint
			// limits, with mirroring as requested.
			return PoseSolver.SolveFromBody(skeletonFrame.Bodies[characterIndex], false, Character3D, Project.GetTracks()[scene.CurrentCameraIndex], Scene.JointLimitsType, mirror);
		}

		/// <summary>
		/// Determines whether a frame holds no tracked pose.
		/// </summary>
		/// <param name="i">Frame index.</param>
		/// <returns>True if the frame is out of range, has no tracked pose or holds the T pose.</returns>
		private bool IsFrameTPose(int i){
			// Out-of-range neighbours, such as -1 or FramesCount, count as untracked. This lets
			// callers probe CurrentFrame ± 1 at either end of the clip.
			if (i<0||i>=FramesCount)
				return true;
			var frame = Project.GetFrames()[i];
			// A frame counts as untracked when ZeroPose is null, or when its pose equals the T
			// pose ignoring translation.
			return frame.ZeroPose == null || Pose3D.IsSamePoseExcludingTranslation(frame.Pose, Character3D.TPose);
		}
		
		public void StartAdditionalTracking()
		{
			if (!CanTrack())
				return;
			
			StopAllTracking();
			
			if(GetEditorState() == null)
			{
				ProcessingProgress.SecondsPerFrame = 0;
				Evaluations = 0;
				EvaluationsPerSecond = 0;
				SetEditorState(new EditorState(this, SelectedCharacterIndex, Dispatcher));
				GetEditorState().TrackingFinished += OnTrackingCompleted;
				GetEditorState().TrackingFinished += PlaybackStopped;
				
				// The factory's step sequence is materialized into a list before the steps are
				// added to the editor state.
				foreach (var bodytrack in System.Linq.Enumerable.ToList<TrackingStep>(TrackingStepFactory.CreateAdditionalSteps(this)))
				{
					GetEditorState().AddStep(bodytrack);
				}
				TaskScheduler.AddJob(GetEditorState(), StringLookup.Get(-2113656627));
			}
		}
		
		public void StartJointRetracking()
		{
			if (!CanTrack())
				return;
			
			StopAllTracking();
			// Unlike StartAdditionalTracking, trajectory filter passes are suspended before
			// retracking.
			SuspendTrajectoryFilterPasses();
			
			if(GetEditorState() == null)
			{
				ProcessingProgress.SecondsPerFrame = 0;
				Evaluations = 0;
				EvaluationsPerSecond = 0;
				SetEditorState(new EditorState(this, SelectedCharacterIndex, Dispatcher));
				GetEditorState().TrackingFinished += OnTrackingCompleted;
				GetEditorState().TrackingFinished += PlaybackStopped;
				
				foreach (var bodytrack in System.Linq.Enumerable.ToList<TrackingStep>(TrackingStepFactory.CreateRetrackingSteps(this)))
				{
					GetEditorState().AddStep(bodytrack);
				}
				TaskScheduler.AddJob(GetEditorState(), StringLookup.Get(-2113656627));
			}
		}

		private void OnTrackingCompleted(object sender, EventArgs e)
		{
			EditorState solver = (EditorState)sender;
			// Unsubscribed before the identity check, so a solver that has already been replaced
			// still drops this handler.
			solver.TrackingFinished -= OnTrackingCompleted;
			
			// Results from an editor state that is no longer current are ignored.
			if (sender != GetEditorState())
				return;

			CurrentPoseCost = GetEditorState().GetFinalCost();
			ProcessingProgress.SecondsPerFrame = GetEditorState().GetProcessingTime().TotalSeconds;
			Evaluations = GetEditorState().GetEvaluations();
			EvaluationsPerSecond = GetEditorState().GetEvaluationsPerSecond();

			if(Project.FramesCount > 0)
			{
				if(GetEditorState().GetSolvedFrame().Pose != null)
				{
					var pose = GetEditorState().GetSolvedFrame().Pose;
					
					// Trajectories are refitted only when both neighbouring frames are tracked.
					// The fit uses the solved pose before it is stored.
					if(FilterTrajectoriesAfterRefit && !IsFrameTPose(CurrentFrame-1)&&!IsFrameTPose(CurrentFrame+1))
					{
						var trajectory = new TrajectoryFilter(this, CurrentFrame, true);
						trajectory.FitTrajectories(pose, SelectedCharacterIndex, CurrentFrame);
					}

					// Pose and ZeroPose get separate clones. A non-null ZeroPose marks the frame
					// as tracked for IsFrameTPose. The absolute pose is recomputed from the solved
					// pose.
					CurrentMocapFrame.Pose = pose.Clone();
					CurrentMocapFrame.ZeroPose = pose.Clone();
					CurrentMocapFrame.PoseBeforeProcessing = null;
					CurrentMocapFrame.AbsolutePose = Character3D.ToAbsolutePose(pose);
						
				}
				if(GetEditorState().GetSolvedFrame().ActorProperties != null)
					this.ActorProperties.Load(GetEditorState().GetSolvedFrame().ActorProperties, false);
				
				if(GetEditorState().GetSolvedFrame().Cameras != null)
				{
					CurrentMocapFrame.Cameras = GetEditorState().GetSolvedFrame().Cameras;
					// The solved cameras replace the frame's cameras and also update the project's
					// tracks.
					Project.UpdateCurrentTracks(GetEditorState().GetSolvedFrame().Cameras);
				}
				
				if(FilterTrajectoriesAfterRefit)
				{
					RefreshAllCharacters();
				}
				
				if(CurrentMocapFrame.Pose != null)
					Character3D.CurrentPose = CurrentMocapFrame.Pose;
			}
			
			scene.ClearMotionCaptureExecutionResult();
			RebuildCameraCalibrations(true);
			UpdateAllCharacterPoses();
			
			// Clearing the editor state last lets IsProcessing report false, and lets a new
			// tracking run build its own state.
			SetEditorState(null);
		}
		
		public bool IsProcessing
		{
			get
			{
				// && binds tighter than ||, so this is true for an unfinished current job, or for
				// any calibration task, editor state or ground-plane solver that exists.
				return GetCurrentJob() != null && !GetCurrentJob().IsFinished() || GetCalibrationTask() != null || GetEditorState() != null || GetGroundPlaneSolver() != null;
			}
		}
		private CaptureSession GetCurrentJob()
		{
			// The current job is held in the commandHistory field.
			return commandHistory;
		}
		/// <summary>
		/// Both Finished and Cancelled route to OnJobFinished, so a job is released however it
		/// ends. The GPU hint follows the job, and is false when no job is set.
		/// </summary>
		private void SetCurrentJob(CaptureSession job)
		{
			this.commandHistory = job;
			if (job != null)
			{
				job.Finished += OnJobFinished;
				job.Cancelled += OnJobFinished;
			}

			this.OnPropertyChanged(StringLookup.Get(-2113654532));
			this.GpuHints.IsGpuInUseNow = job?.UsesGpu() ?? false;
		}
		public void RunJob(CaptureSession job)
		{
			StopAllTracking();
			
			SetCurrentJob(job);
			GetCurrentJob().Run();
		}
		private void OnJobFinished(object sender, EventArgs e)
		{
			var job = (CaptureSession)sender;
			job.Finished -= OnJobFinished;
			job.Cancelled -= OnJobFinished;
			// Clears the slot only if this job is still current, so a late event from a replaced
			// job leaves its successor alone.
			if (job == GetCurrentJob())
			{
				SetCurrentJob(null);
			}
		}

		/// <summary>
		/// Tracking needs both the tracking tab visible and video open.
		/// </summary>
		private bool CanTrack()
		{
			return ProjectDescriptor.TrackingTabVisibility == Visibility.Visible && IsVideoOpen;
		}
		public void TrackForward()
		{
			RunTracking(true, false);
		}
		public void TrackBackward()
		{
			RunTracking(false, false);
		}
		public void RefitForward()
		{
			RunTracking(true, true);
		}
		public void RefitBackward()
		{
			RunTracking(false, true);
		}
		/// <summary>
		/// forward is stored as IsCompact and refit as IsRealtime. These two flags pick the catalog
		/// entry and configure the tracker.
		/// </summary>
		private void RunTracking(bool forward, bool refit)
		{
			var factory = new SessionFactory();
			factory.IsCompact = forward;
			factory.IsRealtime = refit;
			factory.Owner = this;
			
			if (!CanTrack())
				return;
			
			StopAllTracking();

			CatalogEntry entry;
			// Refit with forward gives RefitForward; plain tracking backward gives TrackBackward.
			if (factory.IsRealtime)
				entry = factory.IsCompact ? Catalog.RefitForward : Catalog.RefitBackward;
			else
				entry = factory.IsCompact ? Catalog.TrackForward : Catalog.TrackBackward;
			
			if (ShouldAbortTracking(entry))
				return;
			
			TrackingOptions trackingOptions = Scene.TrackingOptions;
			if (!trackingOptions.DoBodies.HasAny())
			{
				ShowTrackingUnavailable();
				return;
			}
			
			int invalidFrame;
			// In refit mode every frame must validate first. Otherwise an ApplicationException
			// carrying the first invalid frame index is thrown.
			if (factory.IsRealtime && !FrameValidator.TryValidate(Project, out invalidFrame))
				throw new ApplicationException(string.Format(StringLookup.Get(-2113656795), invalidFrame));
			
			Func<CaptureSession> createSession = factory.CreateCaptureSession;
			
			if (!UseOldTrackingAlgorithm)
			{
				// The Gaussian cost flag is switched off permanently when Gaussian tracking is
				// unavailable. It is then used only for plain tracking, not refit.
				if (UseGaussianCostForTracking && !IsGaussianTrackingAvailable)
					UseGaussianCostForTracking = false;
				bool ptp = UseGaussianCostForTracking && !factory.IsRealtime;
				bodyTracker.Configure(factory.IsCompact, ptp, factory.IsRealtime);
				// The shared bodyTracker is reconfigured and becomes the current job, instead of a
				// new session being created.
				SetCurrentJob(bodyTracker);
			}
			else
			{
				SetCurrentJob(createSession());
			}
			
			GetCurrentJob().Run();
		}

		private void ShowTrackingUnavailable()
		{
			MessageService.ShowError(mainWindow, StringLookup.Get(-2113592007), StringLookup.Get(-2113654879));
		}

		public BitmapSource GetVideoFrameBitmap()
		{
			// Returns null unless the descriptor, scene and textures exist and the current camera
			// index falls inside VideoTexture.
			if (ProjectDescriptor == null || scene == null || this.VideoTexture == null || scene.CurrentCameraIndex < 0 || this.VideoTexture.Length <= scene.CurrentCameraIndex)
			{
				return null;
			}
			else
			{
				// Stereo projects export from the secondary foreground at the same camera index.
				return BitmapTextureConverter.Convert(ProjectDescriptor.IsAnyVideoStereo() ? scene.SecondaryForeground[scene.CurrentCameraIndex] : VideoTexture[scene.CurrentCameraIndex]);
			}
		}
		public void CancelJobs()
		{
			if (GetCurrentJob() != null)
			{
				GetCurrentJob().Cancel();
				SetCurrentJob(null);
			}
			
			// The editor state is cancelled and cleared here. The calibration task is only
			// cancelled, and stays set.
			if (GetEditorState() != null)
			{
				GetEditorState().Cancel();
				SetEditorState(null);
			}
			
			if (GetCalibrationTask() != null)
			{
				GetCalibrationTask().Cancel();
			}
		}
		public void StopAllTracking()
		{
			CancelJobs();
			CancelPendingOperations();
		}

		public void ExportVideo(string path, TimelineClip clip, AviEncodingSettings settings, Action<bool> onFinished)
		{
			// The onFinished callback is wired only when it is not null: Finished goes to
			// HandleConnected and Cancelled to HandleDisconnected.
			var callbacks = new ExportCallbackHolder();
			callbacks.StatusChanged = onFinished;
			
			if (!IsVideoOpen)
				return;
			
			StopAllTracking();
			RestoreTrajectoryFilterPasses();
			
			// This check runs after tracking has stopped and the filter passes are restored, so an
			// empty project throws with both already done.
			if (Project.FramesCount == 0)
				throw new ArgumentException(StringLookup.Get(-2113654797));
			
			SetCurrentJob(new AviExportJob(this, path, clip, settings, null));
			if (callbacks.StatusChanged != null)
			{
				GetCurrentJob().Finished += callbacks.HandleConnected;
				GetCurrentJob().Cancelled += callbacks.HandleDisconnected;
			}
			GetCurrentJob().Finished += ExportProgressed;
			GetCurrentJob().Cancelled += ExportProgressed;
			GetCurrentJob().Run();
		}

		public void ExportCleanVideo(string path, TimelineClip clip, AviEncodingSettings settings)
		{
			var state = new CleanExportState();
			state.Owner = this;
			
			if (!IsVideoOpen)
				return;
			
			StopAllTracking();
			RestoreTrajectoryFilterPasses();
			
			if (Project.FramesCount == 0)
				throw new ArgumentException(StringLookup.Get(-2113654797));
			
			// The view state and the dimensions flag are saved in state before the overlays are
			// turned off below. state.ApplyViewportSettings is passed down as the completion of
			// the last camera's part.
			state.ViewState = new ExportViewState(this);
			state.ShowDimensions = ShowViewportDimensions;
			ShowBones = false;
			ShowVideo = false;
			Scene.ShowGround = false;
			Scene.ShowThumbnails = false;
			ShowViewportDimensions = false;
			ShowDepth = false;
			ShowPoseMismatch = false;
			Scene.ShowCameras = false;
			Scene.ShowSourceOfLight = false;
			ExportVideoPart(0, path, clip, settings, state.ApplyViewportSettings);
		}

		/// <summary>
		/// Exports one file per camera, starting at cameraIndex. Each part selects its camera and
		/// names its file from the base path and the part number.
		/// </summary>
		private void ExportVideoPart(int cameraIndex, string path, TimelineClip clip, AviEncodingSettings settings, Action onComplete)
		{
			var part = new ExportPartState();
			part.Owner = this;
			part.FrameIndex = cameraIndex;
			part.Path = path;
			part.Clip = clip;
			part.EncodingSettings = settings;
			part.OnComplete = onComplete;
			
			SetCameraIndex(part.FrameIndex);
			
			// Drops the last four characters of the path. Camera 0 becomes part number 1, joined
			// by the looked-up separator and suffix.
			string baseName = part.Path.Substring(0, part.Path.Length - 4);
			string separator = StringLookup.Get(-2113577669);
			int partNumber = part.FrameIndex + 1;
			string partPath = baseName + separator + partNumber.ToString() + StringLookup.Get(-2113555729);
			
			SetCurrentJob(new AviExportJob(this, partPath, part.Clip, part.EncodingSettings, part.OnFrameReached));
			// Every part except the one for the last track chains to part.StartEncoding when it
			// finishes. Only the last part invokes the completion callback.
			if (part.FrameIndex < Project.GetTracks().Count - 1)
				GetCurrentJob().Finished += part.StartEncoding;
			else
				GetCurrentJob().Finished += part.InvokeCompletion;
			
			SkinOpacity = 0f;
			GetCurrentJob().Run();
		}

		public CaptureFrame CurrentMocapFrame
		{
			get
			{
				// Returns null when CurrentFrame is past the last frame. Callers that write
				// through it must check the frame count first.
				if (Project.GetFrames().Count > CurrentFrame)
					return Project.GetFrames()[CurrentFrame];
				return null;
			}
			private set
			{
				// Frames are replaced through Project.SetFrame, and null is rejected.
				if (value == null)
					throw new ArgumentNullException(StringLookup.Get(-2113654825));
				Project.SetFrame(CurrentFrame, value);
			}
		}

		/// <summary>
		/// Gets a copy of the current frame's pose, or the character's current pose when there is no such frame.
		/// </summary>
		public Pose3D CurrentPose3D
		{
			get
			{
				// A clone is returned only for a valid frame index. Otherwise
				// Character3D.CurrentPose is returned without a Clone call.
				if (Project != null && Project.GetFrames() != null && Project.FramesCount > CurrentFrame && CurrentFrame >= 0)
					return Project.GetFrames()[CurrentFrame].Pose.Clone();
				else
					return Character3D.CurrentPose;
			}
		}
		
		/// <summary>
		/// Saves current pose to PoseData variable.
		/// </summary>
		/// <returns>If succeedded returns the PoseData object otherwise null.</returns>
		public PoseData GetPoseData()
		{
			var curPose = CurrentPose3D;
			if (curPose == null)
			{
				return null;
			}

			var poseData = new PoseData();
			poseData.RootTranslation = curPose.Translation;
			// Fills from the root bone with both flags set, after storing the root translation
			// separately.
			poseData.FillFrom(curPose, Character3D.Root, true, true);
			return poseData;
		}
		/// <summary>
		/// Saves current bone to PoseData variable.
		/// </summary>
		/// <param name="pPos">if set to <c>true</c> positions will be saved.</param>
		/// <param name="pRot">if set to <c>true</c> orientations will be saved.</param>
		/// <returns>If succeedded returns the PoseData object otherwise null.</returns>
		public PoseData GetSelectedBonePoseData(bool pPos, bool pRot)
		{
			var curPose = CurrentPose3D;
			var bone = scene.SelectedBone;
			// Returns null when either flag is unset, or when the selected bone belongs to another
			// character.
			if (curPose == null || bone == null || bone.Character != Character3D || (!pPos && !pRot)) {
				return null;
			}

			var poseData = new PoseData();
			poseData.FillFrom(curPose, bone, pPos, pRot);
			return poseData;
		}
		/// <summary>
		/// Loads the PoseData to current frame pose.
		/// </summary>
		/// <param name="pPose">The pose.</param>
		/// <returns>Returns true if succeeded.</returns>
		public bool ApplyPoseData(PoseData pPose)
		{
			if (pPose == null)
				return false;
			// Edits a clone, so a failed ApplyTo leaves the frame and the character unchanged.
			var curPose = CurrentPose3D.Clone();
			if (!pPose.ApplyTo(curPose, this.Character3D))
				return false;
			if (Project != null)
			{
				if (Project.FramesCount > CurrentFrame && CurrentFrame >= 0)
				{
					CurrentMocapFrame.Pose = curPose;
					// AbsolutePose is cleared because it no longer matches the edited pose.
					// CommitPoseEdit follows the write.
					CurrentMocapFrame.AbsolutePose = null;
					CommitPoseEdit();
				}
			}
			// The character's pose updates even when there is no project or frame.
			Character3D.CurrentPose = curPose;
			return true;
		}
		/// <summary>
		/// Loads the PoseData to current ROI frames.
		/// </summary>
		/// <param name="pPose">The pose.</param>
		/// <returns>Returns true if succeeded.</returns>
		public bool ApplyPoseDataToRegion(PoseData pPose)
		{
			if (pPose == null)
				return false;
			// Data that affects the root is refused with an information message, because the same
			// data would be stamped onto many frames.
			if (PoseDataValidator.AffectsRoot(pPose, Character3D))
			{
				MessageService.ShowInfo(mainWindow, StringLookup.Get(-2113655008), StringLookup.Get(-2113654996));
				return false;
			}
			bool res = false;
			if (Project != null)
			{
				if (FramesCount > 1)
				{
					RecordUndoChange(Project.RegionOfInterest.BeginFrame, Project.RegionOfInterest.EndFrame);
					
					// The loop starts after BeginFrame. A region of 10 to 15 changes frames 11 to
					// 15, and res is true if any of them accepts the data.
					for (int fi = Project.RegionOfInterest.BeginFrame + 1; fi <= Project.RegionOfInterest.EndFrame; fi++)
					{
						var framePose = Project.GetFrames()[fi].Pose.Clone();
						if (pPose.ApplyTo(framePose, this.Character3D, true)) {
							Project.GetFrames()[fi].Pose = framePose;
							Project.GetFrames()[fi].PoseBeforeProcessing = null;
							Project.GetFrames()[fi].ZeroPose = framePose.Clone();
							Project.GetFrames()[fi].AbsolutePose = null;
							res = true;
						}
					}
					
					// The displayed pose is refreshed only when the current frame was among those
					// edited.
					if (Project.RegionOfInterest.BeginFrame < CurrentFrame && CurrentFrame <= Project.RegionOfInterest.EndFrame) {
						Character3D.CurrentPose = CurrentMocapFrame.Pose;
					}
				}
			}
			return res;
		}
		
		/// <summary>
		/// Loads the default T pose to the current frame.
		/// </summary>
		public void ResetCurrentFrame() {
			if (Project == null || Project.FramesCount == 0) {
				Character3D.CurrentPose = Character3D.TPose.Clone();
			} else {
				// Assigning through the setter stores a fresh frame in the project. The following
				// lines then fill in that same frame through the getter.
				CurrentMocapFrame = new CaptureFrame();
				CurrentMocapFrame.Pose = Character3D.TPose.Clone();
				CurrentMocapFrame.PoseBeforeProcessing = null;
				// A null ZeroPose marks the frame as untracked for IsFrameTPose.
				CurrentMocapFrame.ZeroPose = null;
				CurrentMocapFrame.AbsolutePose = null;
				if (ProjectDescriptor.EnableOtherTracks) {
					RHandKeyFrameHandler.SwitchHandAnimationFrameData(CurrentFrame, CurrentFrame);
					LHandKeyFrameHandler.SwitchHandAnimationFrameData(CurrentFrame, CurrentFrame);
				}
				Character3D.CurrentPose = CurrentMocapFrame.Pose;
			}
		}
		/// <summary>
		/// Load default T pose to ROI.
		/// </summary>
		public void ResetRegion() {
			if (Project == null || Project.FramesCount == 0) {
				Character3D.CurrentPose = Character3D.TPose.Clone();
			} else {
				RecordUndoChange(Project.RegionOfInterest.BeginFrame, Project.RegionOfInterest.EndFrame);
				
				// As with ApplyPoseDataToRegion, BeginFrame itself is kept and frames BeginFrame+1
				// through EndFrame are reset.
				for(int fi = Project.RegionOfInterest.BeginFrame + 1; fi <= Project.RegionOfInterest.EndFrame; ++fi) {
					Project.SetFrame(fi, new CaptureFrame());
					Project.GetFrames()[fi].Pose = Character3D.TPose.Clone();
					Project.GetFrames()[fi].PoseBeforeProcessing = null;
					Project.GetFrames()[fi].ZeroPose = null;
					Project.GetFrames()[fi].AbsolutePose = null;
				}
				
				// The hand keyframe data is switched for the same frame range that was reset.
				RHandKeyFrameHandler.SwitchHandAnimationFrameData(Project.RegionOfInterest.BeginFrame + 1, Project.RegionOfInterest.EndFrame);
				LHandKeyFrameHandler.SwitchHandAnimationFrameData(Project.RegionOfInterest.BeginFrame + 1, Project.RegionOfInterest.EndFrame);
				
				if (CurrentFrame > Project.RegionOfInterest.BeginFrame && CurrentFrame <= Project.RegionOfInterest.EndFrame) {
					Character3D.CurrentPose = CurrentMocapFrame.Pose;
				}
			}
		}
		/// <summary>
		/// Reflects the currently selected bone.
		/// </summary>
		public void ReflectPose()
		{
			if (scene.SelectedBone != null && scene.SelectedBone.Character == Character3D)
			{
				// The reflection is taken relative to the default camera's position and the
				// selected bone.
				Character3D.ZReflect(scene.DefaultCamera.Position, scene.SelectedBone);
				if (Project != null)
				{
					if (Project.GetFrames().Count != 0)
					{
						CurrentMocapFrame.PoseBeforeProcessing = null;
						// ZeroPose takes a clone of the reflected pose, and PoseBeforeProcessing
						// is dropped.
						CurrentMocapFrame.ZeroPose = CurrentMocapFrame.Pose.Clone();
					}
				}
				Character3D.OnCurrentPoseChanged();
			}
		}
		/// <summary>
		/// Copies the right hand bone animation to the left hand bone animation.
		/// </summary>
		public void CopyRightHandToLeft()
		{
			// The right hand is the source and the left hand the target; CopyLeftHandToRight swaps
			// these roles.
			MirrorRotationsToBones(Character3D.RHand, Character3D.LHand);
		}
		/// <summary>
		/// Copies the left hand bone animation to the right hand bone animation.
		/// </summary>
		public void CopyLeftHandToRight() {
			MirrorRotationsToBones(Character3D.LHand, Character3D.RHand);
		}

	}

}
