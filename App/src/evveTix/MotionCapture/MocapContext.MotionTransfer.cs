/*
 * Handles pose mirroring and committing, tracking start and trajectory filter passes,
 * motion-transfer profiles, region playback and highlighting, undo/redo, editor accessors and
 * single-frame image export for the mocap context. Pose edits pass from Character3D.CurrentPose
 * into CurrentMocapFrame.Pose, and CommitPoseEdit then snapshots and reconciles that frame before
 * refreshing the selected character. Motion-transfer calls all act on the transfer of
 * characterSlots[SelectedCharacterIndex] and need HasMotionTransferProfile. Many entry points call
 * StopAllTracking first, so a running job is halted before frames, poses or history change.
 * Several members pass an argument array headed by this context to ResourceLoader's runner under a
 * key string and cast the result.
 */
using evveTix.Biomech.Editor;
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using evveTix.Optics;
using evveTix.Video;
using SharpDX.Toolkit.Graphics;
using System;
using System.IO;
using System.Windows;
using zensaNix.ProcessingProgressBar;

namespace evveTix.MotionCapture
{
	public sealed partial class MocapContext: ContextBase, IDisposable
	{
		#region Init/Update

		/// <summary>
		/// Walks both descendant sequences in lockstep and stops at the shorter one, so bones are
		/// paired by enumeration order, not by name. Each target rotation is the source local
		/// rotation with its X Euler angle kept and its Y and Z angles negated; for example (10,
		/// 20, 30) becomes (10, -20, -30).
		/// </summary>
		void MirrorRotationsToBones(Bone3D srcRootBone, Bone3D tgtRootBone)
		{
			var srcBonesEnumerator = srcRootBone.Descendants.GetEnumerator();
			var tgtBonesEnumerator = tgtRootBone.Descendants.GetEnumerator();
			// The && short-circuits: once the source runs out, the target enumerator is not
			// advanced.
			for(;srcBonesEnumerator.MoveNext() && tgtBonesEnumerator.MoveNext(); )
			{
				var srcBone = srcBonesEnumerator.Current;
				// Source and target rotations live in the same CurrentPose array, indexed by
				// bone.Index.
				var srcLRot = Character3D.CurrentPose.Rotations[srcBone.Index];

				var srcEulerAngles = new EulerAngles123(srcLRot);
				srcEulerAngles.RY = -srcEulerAngles.RY;
				srcEulerAngles.RZ = -srcEulerAngles.RZ;

				var tgtBone = tgtBonesEnumerator.Current;
				var tgtLRot = srcEulerAngles.ToQuaternion();
				Character3D.CurrentPose.Rotations[tgtBone.Index] = tgtLRot;
				
			}
			// Raised once after all writes, so listeners see the finished mirrored pose rather
			// than each bone in turn.
			Character3D.OnCurrentPoseChanged();

			// CurrentMocapFrame is only touched when the project has frames; with none, only the
			// character pose and the commit below run.
			if (Project.FramesCount > 0)
			{
				CurrentMocapFrame.Pose = Character3D.CurrentPose.Clone();
			}
			CommitPoseEdit();
		}

		/// <summary>
		/// Snapshots the current frame pose into SavedPose and reconciles SrcPose, then refreshes
		/// the selected character. With zero frames it only refreshes the character.
		/// </summary>
		public void CommitPoseEdit()
		{
			if (Project.FramesCount > 0)
			{
				var frame = CurrentMocapFrame;
				frame.SavedPose = frame.Pose.Clone();
				// SrcPose is only reconciled when one already exists. Trivial differences drop it;
				// otherwise it is replaced by a clone of the edited pose.
				if (frame.SrcPose != null)
				{
					if(PoseDataValidator.AreChangesTrivial(frame.Pose, frame.SrcPose, Character3D))
					{
						frame.SrcPose = null;
					}	
					else
					{
						frame.SrcPose = frame.Pose.Clone();
					}
				}

				// Hand positions are re-fixed after the pose change, but only when the other
				// tracks are enabled.
				if(ProjectDescriptor.EnableOtherTracks)
				{
					RHandKeyFrameHandler.FixHandPosition();
					LHandKeyFrameHandler.FixHandPosition();
				}
			}
			UpdateCharacterPose(SelectedCharacterIndex);
		}

		/// <summary>
		/// Tracking is stopped first so calibration does not run alongside a tracking job. The
		/// calibrator's result is returned unchanged.
		/// </summary>
		public bool ApplyGyroSensorTracking(GyroSensor sensor, bool useRootOrientation)
		{
			StopAllTracking();
			var calibrator = new GyroSensorCalibrator(this, resourceOptions, IsCatalogEntrySelected);
			return calibrator.Calibrate(sensor, useRootOrientation);
		}

		/// <summary>
		/// Ignored unless the tracking tab is visible. Each call adds one filter pass, then
		/// rebuilds colliders for every character.
		/// </summary>
		public void IncreaseTrajectoryFilter()
		{
			if (ProjectDescriptor.TrackingTabVisibility != UIVisibility.Visible)
			{
				return;
			}

			StopAllTracking();

			++TrajectoryFilterPasses;
			RefreshAllCharacters();
		}

		/// <summary>
		/// The count never goes below zero. At zero, tracking is still stopped but colliders are
		/// not rebuilt.
		/// </summary>
		public void DecreaseTrajectoryFilter()
		{
			if (ProjectDescriptor.TrackingTabVisibility != UIVisibility.Visible)
			{
				return;
			}

			StopAllTracking();

			if(TrajectoryFilterPasses > 0)
			{
				--TrajectoryFilterPasses;
				RefreshAllCharacters();
			}
		}

		/// <summary>
		/// Recreates colliders for character indices 0 to CharacterCount - 1.
		/// </summary>
		public void RefreshAllCharacters()
		{
			for (int i = 0; i < CharacterCount; ++i)
			{
				characterMocaps[i].RecreateColliders();
			}
		}

		/// <summary>
		/// Stops any running job, then checks for abort and validates the current frame. The old
		/// algorithm builds a new OldMocap job each time, with FrameProcessed as both progress and
		/// finished handler. The other path resets and reuses actionRecorder.
		/// </summary>
		public void StartTracking()
		{
			StopAllTracking();

			if (ShouldAbortTracking(Catalog.RT3DOpenNi))
			{
				return;
			}

			int processingFrame;
			// On failure, processingFrame is placed into the exception message.
			if (FrameValidator.CheckCurFramePtr(Project, out processingFrame))
			{
				if (UseOldTrackingAlgorithm)
				{
					SetCurrentJob(new OldMocap(this));
					GetCurrentJob().AddProgressHandler(FrameProcessed);
					GetCurrentJob().AddFinishedHandler(FrameProcessed);
				}
				else
				{
					actionRecorder.Reset();
					SetCurrentJob(actionRecorder);
				}

				// Start is called only after SetCurrentJob, so GetCurrentJob returns the job just
				// chosen.
				GetCurrentJob().Start();
			}
			else
			{
				throw new ApplicationException(string.Format(StringLookup.GetString(-2113654958), processingFrame));
			}
		}

		#endregion

		#region Motion Transfer
		/// <summary>
		/// Without a profile this does nothing; with one, overrides are reset and views refreshed.
		/// </summary>
		public void ApplyMotionTransfer()
		{
			if (HasMotionTransferProfile)
			{
				characterSlots[SelectedCharacterIndex].GetTransfer().ResetOverrides();
				RefreshAllViews2();
			}
		}

		/// <summary>
		/// Throws when there is no profile. Unlike the load overloads, it does not refresh views
		/// afterwards.
		/// </summary>
		public void SelectMotionTransferProfile(string uri)
		{
			if (!HasMotionTransferProfile)
				throw new InvalidOperationException(StringLookup.GetString(-2113655082));

			characterSlots[SelectedCharacterIndex].GetTransfer().LoadProfileFromUri(uri);
		}

		/// <summary>
		/// The writer is checked before the profile, so a null writer throws even when there is no
		/// profile. Returns false without writing when there is no profile.
		/// </summary>
		public bool SaveMotionTransferProfile(TextWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException(StringLookup.GetString(-2113655288));

			if (HasMotionTransferProfile)
			{
				characterSlots[SelectedCharacterIndex].GetTransfer().WriteProfile(writer);
				return true;
			}

			return false;
		}

		/// <summary>
		/// The path and reader overloads behave the same: they load into the selected slot's
		/// transfer and refresh views, or throw when there is no profile.
		/// </summary>
		public void LoadMotionTransferProfile(string path)
		{
			if (HasMotionTransferProfile)
			{
				characterSlots[SelectedCharacterIndex].GetTransfer().LoadProfileFromFile(path);
				RefreshAllViews2();
			}
			else
				throw new InvalidOperationException(StringLookup.GetString(-2113655275));
		}

		public void LoadMotionTransferProfile(TextReader reader)
		{
			if (HasMotionTransferProfile)
			{
				characterSlots[SelectedCharacterIndex].GetTransfer().LoadProfileFromFile(reader);
				RefreshAllViews2();
			}
			else
				throw new InvalidOperationException(StringLookup.GetString(-2113655275));
		}

		#endregion

		#region Region of interest
		public void ResetMotionTransfer()
		{
			if (HasMotionTransferProfile)
			{
				characterSlots[SelectedCharacterIndex].GetTransfer().EnshureFootsAreCloseToEachOther();
				RefreshAllViews2();
			}
		}

		/// <summary>
		/// Short-circuits without a profile. Views are refreshed only when the transfer call
		/// returns true.
		/// </summary>
		public void TryRefreshMotionTransfer()
		{
			if (HasMotionTransferProfile && characterSlots[SelectedCharacterIndex].GetTransfer().EnshureBoneTrajectoryNoGorlishCorrection())
			{
				RefreshAllViews2();
			}
		}

		/// <summary>
		/// Events from senders that are not a TimelineClip are ignored. Tracking stops before the
		/// frame moves to the clip's end.
		/// </summary>
		void HandleRegionEndFrame(object sender, EventArgs e)
		{
			var timelineClip = sender as TimelineClip;
			if (timelineClip == null)
				return;

			StopAllTracking();

			frameNavigator.SetCurrentFrameIndex(timelineClip.EndFrame);
		}

		/// <summary>
		/// Same as the end handler, but seeks to the clip's begin frame.
		/// </summary>
		void HandleRegionBeginFrame(object sender, EventArgs e)
		{
			var timelineClip = sender as TimelineClip;
			if (timelineClip == null)
				return;

			StopAllTracking();

			frameNavigator.SetCurrentFrameIndex(timelineClip.BeginFrame);
		}

		private bool ExecuteButtonCommand(LookupKey key, bool flag)
		{
			var args = new object[] { this, key, flag };
			return (bool)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "0/B5rUnsrd", args);
		}

		private bool IsDepthlessLayout(VideoLayout layout)
		{
			return !layout.HasDepth;
		}

		public bool IsPlayingOrProcessing
		{
			get
			{
				if (IsPlaying)
					return true;
				return IsProcessing;
			}
		}

		/// <summary>
		/// The region of interest is used only when the current frame lies within its inclusive
		/// bounds and it spans more than one frame. For example, with a region of 10..20 and frame
		/// 25, playback starts with a null region.
		/// </summary>
		public void PlayRegionOfInterest(bool loop)
		{
			TimelineClip region;
			if (FixedCurrentFrame >= Project.RegionOfInterest.BeginFrame
				&& FixedCurrentFrame <= Project.RegionOfInterest.EndFrame
				&& Project.RegionOfInterest.FramesCount > 1)
			{
				region = Project.RegionOfInterest.Clone();
			}
			else
			{
				region = null;
			}
			PlayRegion(region, loop);
		}

		/// <summary>
		/// RegionOfPlaying is set before the base call, so the highlight range is updated when
		/// playback starts.
		/// </summary>
		public override void PlayRegion(TimelineClip region, bool loop = false)
		{
			RegionOfPlaying = region;
			RestoreTrajectoryFilterPasses();
			base.PlayRegion(region, loop);
		}

		/// <summary>
		/// While playing, stepping outside the playing region drops the region but keeps the
		/// looping mode. For example, with region 10..20 and frameIndex 21, PlayRegion(null,
		/// IsLoopingPlayback()) runs before the base handler.
		/// </summary>
		public override void OnCurrentFrameIndexChanged(int frameIndex)
		{
			if (IsPlaying)
			{
				if (RegionOfPlaying != null && (frameIndex < RegionOfPlaying.BeginFrame || frameIndex > RegionOfPlaying.EndFrame))
				{
					PlayRegion(null, IsLoopingPlayback());
				}
			}
			base.OnCurrentFrameIndexChanged(frameIndex);
		}

		public TimelineClip RegionOfPlaying
		{
			get { return playingRegion; }
			// A null region resets the highlight to the whole range, 0 to MaxFrameIndex. Otherwise
			// the highlight matches the region's bounds.
			private set
			{
				playingRegion = value;
				OnPropertyChanged(StringLookup.GetString(-2113655174));
				if (value != null)
				{
					HighlightIntervalBeginIndex = value.BeginFrame;
					HighlightIntervalEndIndex = value.EndFrame;
					return;
				}
				HighlightIntervalBeginIndex = 0;
				HighlightIntervalEndIndex = MaxFrameIndex;
			}
		}

		public int HighlightIntervalBeginIndex
		{
			get { return highlightBeginIndex; }
			private set
			{
				highlightBeginIndex = value;
				OnPropertyChanged(StringLookup.GetString(-2113651518));
			}
		}

		/// <summary>
		/// Backed by the endFrame field.
		/// </summary>
		public int HighlightIntervalEndIndex
		{
			get { return endFrame; }
			private set
			{
				endFrame = value;
				OnPropertyChanged(StringLookup.GetString(-2113651676));
			}
		}
		#endregion

		#region Licensing

		/// <summary>
		/// Each member in this group forwards to the runner with its own key and casts the result.
		/// A result of another type throws InvalidCastException.
		/// </summary>
		public bool IsInitialized
		{
			get
			{
				var args = new object[] { this };
				return (bool)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "\"Q?&LUnsrd", args);
			}
		}

		public bool ShowOwnedDialog(Window owner, string text, bool flag)
		{
			var args = new object[] { this, owner, text, flag };
			return (bool)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "<'$_JUnsrd", args);
		}

		public string MainEditionName
		{
			get
			{
				var args = new object[] { this };
				return (string)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "52;j,Unsrd", args);
			}
		}

		public string BiomechLicenseName
		{
			get
			{
				var args = new object[] { this };
				return (string)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "Y2>qJUnsrd", args);
			}
		}

		public string AutomationAddOnLicenseName
		{
			get
			{
				var args = new object[] { this };
				return (string)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "+lAugUnsrd", args);
			}
		}

		public void RunMainLicenseAction()
		{
			var args = new object[] { this };
			ResourceLoader.GetRunner().Execute(ResourceLoader.GetStream(), "hNsq2Unsrd", args);
		}

		public void RunBiomechLicenseAction()
		{
			var args = new object[] { this };
			ResourceLoader.GetRunner().Execute(ResourceLoader.GetStream(), "8sc6HUnsrd", args);
		}

		public void RunAutomationLicenseAction()
		{
			var args = new object[] { this };
			ResourceLoader.GetRunner().Execute(ResourceLoader.GetStream(), "qNdhMUnsrd", args);
		}

		public LicenseExpiryInfo MainLicenseCloseToExpiryInfo
		{
			get
			{
				var args = new object[] { this };
				return (LicenseExpiryInfo)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "69h0=Unsrd", args);
			}
		}

		public LicenseExpiryInfo BiomechLicenseCloseToExpiryInfo
		{
			get
			{
				var args = new object[] { this };
				return (LicenseExpiryInfo)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "pHG:GUnsrd", args);
			}
		}

		/// <summary>
		/// The runner fills args[1]. The finally block assigns path even when Invoke throws, and
		/// the exception then propagates.
		/// </summary>
		public bool TryGetExportPath(out string path)
		{
			var args = new object[] { this, null };
			bool result;
			try
			{
				result = (bool)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "FTJ22Unsrd", args);
			}
			finally
			{
				path = (string)args[1];
			}
			return result;
		}

		/// <summary>
		/// Backed by animationFileName. A change notification is raised only when the value
		/// actually changes.
		/// </summary>
		public string AppUpdateGuid
		{
			get { return animationFileName; }
			set
			{
				if (animationFileName != value)
				{
					animationFileName = value;
					OnPropertyChanged(StringLookup.GetString(-2113655358));
				}
			}
		}

		public Window MainWindow
		{
			get { return mainWindow; }
		}

		private void AttachMainWindow(Window window)
		{
			var args = new object[] { this, window };
			ResourceLoader.GetRunner().Execute(ResourceLoader.GetStream(), "ZNHnrUnsrd", args);
		}

		private void RefreshLicenseState()
		{
			var args = new object[] { this };
			ResourceLoader.GetRunner().Execute(ResourceLoader.GetStream(), "U7%^MUnsrd", args);
		}

		private void NotifyStringPair(string first, string second)
		{
			var args = new object[] { this, first, second };
			ResourceLoader.GetRunner().Execute(ResourceLoader.GetStream(), "Duu`.Unsrd", args);
		}

		public string GetClipDescription(TimelineClip clip)
		{
			var args = new object[] { this, clip };
			return (string)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "%KrK#Unsrd", args);
		}

		public string GetProductEditionLabel()
		{
			var args = new object[] { this };
			return (string)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "QJS=1Unsrd", args);
		}

		internal void RefreshVideoState()
		{
			var args = new object[] { this };
			ResourceLoader.GetRunner().Execute(ResourceLoader.GetStream(), "qO=1RUnsrd", args);
		}

		public bool ValidateClipExport(TimelineClip clip, Func<string> getFileName, ExportConfirmCallback confirm, bool flag)
		{
			var args = new object[] { this, clip, getFileName, confirm, flag };
			return (bool)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "1/=R=Unsrd", args);
		}
		#endregion

		#region File names

		/// <summary>
		/// These accessors read and write exportFolder, secondaryFileName and importFolder
		/// directly, with no validation.
		/// </summary>
		internal string GetPendingFileName()
		{
			return exportFolder;
		}

		internal void SetPendingFileName(string value)
		{
			exportFolder = value;
		}

		internal string GetSecondaryFileName()
		{
			return secondaryFileName;
		}

		internal void SetSecondaryFileName(string value)
		{
			secondaryFileName = value;
		}

		internal string GetTertiaryFileName()
		{
			return importFolder;
		}

		internal void SetTertiaryFileName(string value)
		{
			importFolder = value;
		}
		#endregion

		#region Undo/Redo

		/// <summary>
		/// False when the event queue holds no changes or there is no project; otherwise the result
		/// of Project.CanSave.
		/// </summary>
		public bool ProjectHasUnsavedChanges
		{
			get
			{
				if (!eventQueue.HasChanges() || Project == null)
					return false;
				return Project.CanSave;
			}
		}

		/// <summary>
		/// Undo is unavailable during live sessions, when the queue has nothing to undo, or while
		/// processing.
		/// </summary>
		public bool IsUndoAvailable
		{
			get
			{
				if (ProjectDescriptor.IsLiveSession || !eventQueue.CanUndo(this))
					return false;
				return !IsProcessing;
			}
		}

		/// <summary>
		/// Refuses during live sessions and stops tracking first. After a successful undo, hand
		/// keyframes are reloaded (if other tracks are enabled), all character poses are updated,
		/// and the animation editor and views are refreshed.
		/// </summary>
		public bool TryUndo()
		{
			if (ProjectDescriptor.IsLiveSession)
			{
				return false;
			}
			StopAllTracking();
			if (eventQueue.Undo(this))
			{
				if (ProjectDescriptor.EnableOtherTracks)
				{
					RHandKeyFrameHandler.Reload();
					LHandKeyFrameHandler.Reload();
				}
				UpdateAllCharacterPoses();
				AnimationEditor.Refresh();
				RefreshAllViews();
				return true;
			}
			return false;
		}

		public bool IsRedoAvailable
		{
			get
			{
				if (ProjectDescriptor.IsLiveSession || !eventQueue.CanRedo(this))
					return false;
				return !IsProcessing;
			}
		}

		/// <summary>
		/// Mirrors TryUndo, with the refresh sequence after a successful redo.
		/// </summary>
		public bool TryRedo()
		{
			if (ProjectDescriptor.IsLiveSession)
			{
				return false;
			}
			StopAllTracking();
			if (eventQueue.Redo(this))
			{
				if (ProjectDescriptor.EnableOtherTracks)
				{
					RHandKeyFrameHandler.Reload();
					LHandKeyFrameHandler.Reload();
				}
				UpdateAllCharacterPoses();
				AnimationEditor.Refresh();
				RefreshAllViews();
				return true;
			}
			return false;
		}

		/// <summary>
		/// History is kept during live sessions and while playing or processing.
		/// </summary>
		public void ClearUndoHistory()
		{
			if (ProjectDescriptor.IsLiveSession || IsPlayingOrProcessing)
				return;
			eventQueue.Clear(this);
		}

		/// <summary>
		/// Live sessions record no undo points or changes.
		/// </summary>
		internal void RecordUndoPoint(int frameIndex)
		{
			if (ProjectDescriptor.IsLiveSession)
				return;
			eventQueue.RecordPoint(this, frameIndex);
		}

		internal void RecordUndoChange(int beginFrame, int endFrame)
		{
			if (ProjectDescriptor.IsLiveSession)
				return;
			eventQueue.RecordChange(this, beginFrame, endFrame);
		}
		#endregion

		#region Editors

		public JointFiles BatchEditor
		{
			get { return batchEditor; }
		}

		private JointFiles CreateBatchEditor()
		{
			return new JointFiles(this);
		}

		public ProcessingProgressBarViewModel ProcessingProgress
		{
			get { return processingProgressModel; }
		}

		public GpuHintSettings GpuHints
		{
			get { return gpuHintsSettings; }
		}

		public BiomechEditor BiomechEditor
		{
			get { return biomechEditor; }
		}

		private BiomechEditor CreateBiomechEditor()
		{
			return new BiomechEditor(this);
		}

		public BiomechTabHider BiomechHider
		{
			get
			{
				var args = new object[] { this };
				return (BiomechTabHider)ResourceLoader.GetRunner().Invoke(ResourceLoader.GetStream(), "LJX_?Unsrd", args);
			}
		}

		public Visibility BiomechTabVisibility
		{
			get { return biomechTabVisibility; }
			private set
			{
				if (biomechTabVisibility != value)
				{
					biomechTabVisibility = value;
					OnPropertyChanged(StringLookup.GetString(-2113655641));
				}
			}
		}

		/// <summary>
		/// The tab is Visible only when both the hider and the project descriptor report visible;
		/// otherwise it is Collapsed and takes no layout space. BiomechHider is fetched from the
		/// runner on each read.
		/// </summary>
		private void UpdateBiomechTabVisibility()
		{
			BiomechTabVisibility = BiomechHider.TabVisibility == UIVisibility.Visible && ProjectDescriptor.BiomechTabVisibility == UIVisibility.Visible
				? Visibility.Visible
				: Visibility.Collapsed;
		}

		public void RefreshBiomechHider()
		{
			var args = new object[] { this };
			ResourceLoader.GetRunner().Execute(ResourceLoader.GetStream(), "b+,0#Unsrd", args);
		}
		#endregion

		#region Rendering

		/// <summary>
		/// Returns early when no video is open or the dialog returns false or null. The file name
		/// is read before the dialog is disposed. Camera, foreground and background all use the
		/// current camera index, and File.Create overwrites any existing file.
		/// </summary>
		public void ExportCurrentFrameImage(Window owner)
		{
			if (!IsVideoOpen)
			{
				return;
			}

			string fileName;
			using (var dialog = new FileSaveDialog())
			{
				if (dialog.ShowDialog(owner) != true)
				{
					return;
				}
				fileName = dialog.GetFileName();
			}

			Camera camera = Project.GetCameras()[Project.CurrentCameraIndex];
			Texture2DBase foreground = Scene.PrimaryForeground[Project.CurrentCameraIndex];
			BackgroundTexture background = Scene.PrimaryBackground[Project.CurrentCameraIndex];
			using (var renderer = new FrameImageRenderer(camera, Scene.GetViewSize(Project.CurrentCameraIndex)))
			{
				renderer.Render(foreground, (Texture2D)background, scene.Content);
				using (var stream = File.Create(fileName))
				using (var writer = new BinaryWriter(stream))
				{
					renderer.GetResult().Save(writer);
				}
			}
		}

		public IntPtr GetWindowHandle()
		{
			return windowHandle;
		}

		/// <summary>
		/// Actor properties are refreshed only when the context is not yet disposed.
		/// </summary>
		private void ReleaseVideoOnDispose()
		{
			if (!IsDisposed)
			{
				RefreshActorProperties();
			}
		}

		/// <summary>
		/// Sets both opacity and the show flag before a single view refresh.
		/// </summary>
		private void HideVideo()
		{
			VideoOpacity = 0f;
			ShowVideo = false;
			RefreshAllViews2();
		}

		/// <summary>
		/// Calls PlayRegionOfInterest(false), so the region of interest is kept only if the current
		/// frame lies inside it; otherwise playback runs without a region.
		/// </summary>
		private void ClearRegionOfInterest()
		{
			if (!IsDisposed)
			{
				PlayRegionOfInterest(false);
			}
		}

		private CharacterMocap CreateCharacterController(int index)
		{
			return new CharacterMocap(project, scene.GetCharacter(index), index);
		}
		#endregion
	}
}
