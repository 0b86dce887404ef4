/*
 * Editing, tracking, playback and session commands for a motion-capture session, all working on
 * Project's frames and on CurrentMocapFrame for the selected character. Pose edits write KeyPose1
 * and then reset the KeyPose2, KeyPose3 and BoneMatrices slots, so the next stages work from the
 * new pose. Region edits call BeginRegionEdit first, so undoHistory records the frame range before
 * any frame changes. Tracking, filter and undo commands call StopTracking before they act.
 * Playback keeps RegionOfPlaying and the highlight indices in step, and the motion transfer
 * commands need HasMotionTransferProfile and act on the selected character's filter.
 */
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Video;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
    /// <summary>
    /// Apply the given pose data to all frames of the region of interest except the first one.
    /// </summary>
    /// <param name="pose">The pose data to apply.</param>
    /// <returns><see langword="true"/> if at least one frame has been changed.</returns>
    public bool ApplyPoseToRegion(PoseData pose)
    {
        // A null pose returns false before any undo record is made or any frame is touched.
        if (pose == null)
        {
            return false;
        }

        // When AllBonesOutsideHands reports true for this pose and character, the user gets an
        // information dialog, and the call returns false with no undo record and no frame changed.
        if (BoneHierarchyExtensions.AllBonesOutsideHands(pose, Character3D))
        {
            MessageDialog.ShowInformation(ownerWindow, ResourceStrings4.GetString(-194618376), ResourceStrings4.GetString(-194618380));
            return false;
        }

        bool applied = false;
        // A project with one frame or none leaves applied false and records no undo change.
        if (Project != null && FramesCount > 1)
        {
            // The whole inclusive range, begin frame included, goes into undo history before any
            // frame in it is changed.
            BeginRegionEdit(Project.RegionOfInterest.BeginFrame, Project.RegionOfInterest.EndFrame);
            // The loop skips the first frame and includes the last; for a region of 10..14 it
            // changes frames 11, 12, 13 and 14.
            for (int i = Project.RegionOfInterest.BeginFrame + 1; i <= Project.RegionOfInterest.EndFrame; ++i)
            {
                // ApplyTo works on a clone, so a frame it rejects keeps its stored KeyPose1
                // unchanged.
                Pose3D framePose = Project.GetFrames()[i].KeyPose1.Clone();
                if (pose.ApplyTo(framePose, Character3D, true))
                {
                    Project.GetFrames()[i].KeyPose1 = framePose;
                    // KeyPose3 and BoneMatrices are dropped and KeyPose2 becomes a separate copy
                    // of the new KeyPose1, so the two slots never share one object.
                    Project.GetFrames()[i].KeyPose3 = null;
                    Project.GetFrames()[i].KeyPose2 = framePose.Clone();
                    Project.GetFrames()[i].BoneMatrices = null;
                    applied = true;
                }
            }
            // The displayed pose is refreshed only when the current frame is one of the changed
            // frames, so the begin frame itself does not count.
            if (Project.RegionOfInterest.BeginFrame < CurrentFrame && CurrentFrame <= Project.RegionOfInterest.EndFrame)
            {
                Character3D.CurrentPose = CurrentMocapFrame.KeyPose1;
            }
        }
        return applied;
    }

    /// <summary>
    /// Set the currently displayed frame's pose as the T-pose of the character.
    /// </summary>
    public void ResetCurrentFrame()
    {
        // With no project or no frames there is no frame store, so only the displayed pose is set
        // to a T-pose clone.
        if (Project == null || Project.FramesCount == 0)
        {
            Character3D.CurrentPose = Character3D.TPose.Clone();
            return;
        }

        // The current frame gets a new store whose KeyPose1 is a clone, so later edits to the
        // frame cannot change Character3D.TPose.
        CurrentMocapFrame = new PoseStore();
        CurrentMocapFrame.KeyPose1 = Character3D.TPose.Clone();
        CurrentMocapFrame.KeyPose3 = null;
        CurrentMocapFrame.KeyPose2 = null;
        CurrentMocapFrame.BoneMatrices = null;
        // Hand clips are removed only when other tracks are enabled, and only over the one-frame
        // range CurrentFrame..CurrentFrame.
        if (ProjectDescriptor.EnableOtherTracks)
        {
            RHandKeyFrameHandler.RemoveClipsInRange(CurrentFrame, CurrentFrame);
            LHandKeyFrameHandler.RemoveClipsInRange(CurrentFrame, CurrentFrame);
        }
        Character3D.CurrentPose = CurrentMocapFrame.KeyPose1;
    }

    /// <summary>
    /// Set the T-pose of the character on all frames of the region of interest except the first one.
    /// </summary>
    public void ClearRegionFrames()
    {
        if (Project == null || Project.FramesCount == 0)
        {
            Character3D.CurrentPose = Character3D.TPose.Clone();
            return;
        }

        // There is no FramesCount > 1 guard here, so a one-frame region still records an undo
        // change even though the loop body never runs.
        BeginRegionEdit(Project.RegionOfInterest.BeginFrame, Project.RegionOfInterest.EndFrame);

        // Loop for all frames of the region except the first to set the same pose
        for (int i = Project.RegionOfInterest.BeginFrame + 1; i <= Project.RegionOfInterest.EndFrame; ++i)
        {
            // Each frame gets a new PoseStore through SetCharacterFrame before its T-pose KeyPose1
            // is filled in, so no earlier store is reused.
            Project.SetCharacterFrame(i, new PoseStore());
            Project.GetFrames()[i].KeyPose1 = Character3D.TPose.Clone();
            Project.GetFrames()[i].KeyPose3 = null;
            Project.GetFrames()[i].KeyPose2 = null;
            Project.GetFrames()[i].BoneMatrices = null;
        }

        // Hand clips in the same range, first frame excluded, are removed whether or not
        // EnableOtherTracks is set.
        RHandKeyFrameHandler.RemoveClipsInRange(Project.RegionOfInterest.BeginFrame + 1, Project.RegionOfInterest.EndFrame);
        LHandKeyFrameHandler.RemoveClipsInRange(Project.RegionOfInterest.BeginFrame + 1, Project.RegionOfInterest.EndFrame);
        if (CurrentFrame > Project.RegionOfInterest.BeginFrame && CurrentFrame <= Project.RegionOfInterest.EndFrame)
        {
            Character3D.CurrentPose = CurrentMocapFrame.KeyPose1;
        }
    }

    /// <summary>
    /// Reflect character placement along z axis.
    /// </summary>
    public void ReflectSelectedBone()
    {
        // Nothing happens unless a bone is selected and it belongs to the edited character.
        if (scene.SelectedBone == null || scene.SelectedBone.Character != Character3D)
        {
            return;
        }

        Character3D.ZReflect(scene.DefaultCamera.Position, scene.SelectedBone);
        // After the reflection, the stored frame drops KeyPose3 and resets KeyPose2 from KeyPose1.
        // This is skipped when the project has no frames.
        if (Project != null && Project.GetFrames().Count > 0)
        {
            CurrentMocapFrame.KeyPose3 = null;
            CurrentMocapFrame.KeyPose2 = CurrentMocapFrame.KeyPose1.Clone();
        }
        Character3D.OnCurrentPoseChanged();
    }

    /// <summary>
    /// Copy the mirrored right-hand pose to the left hand.
    /// </summary>
    public void CopyRightHandToLeft()
    {
        CopyHandPose(Character3D.RHand, Character3D.LHand);
    }

    /// <summary>
    /// Copy the mirrored left-hand pose to the right hand.
    /// </summary>
    public void CopyLeftHandToRight()
    {
        CopyHandPose(Character3D.LHand, Character3D.RHand);
    }

    /// <summary>
    /// Mirrors one hand onto the other by walking both hands' descendants in step. For each source
    /// bone it reads the rotation at index GetDepth(), changes it to Euler angles in 1-2-3 order,
    /// negates RY and RZ and writes the result at the target bone's depth index. For example RX 5,
    /// RY 30, RZ -10 becomes RX 5, RY -30, RZ 10. The result is then stored and committed like any
    /// other external pose edit.
    /// </summary>
    private void CopyHandPose(Bone3D bone1, Bone3D bone2)
    {
        var it1 = bone1.Descendants.GetEnumerator();
        var it2 = bone2.Descendants.GetEnumerator();
        // The && stops at the shorter hierarchy; when the source runs out the target enumerator is
        // not advanced, and any extra bones on either side keep their rotations.
        while (it1.MoveNext() && it2.MoveNext())
        {
            var b1 = it1.Current;
            var r = Character3D.CurrentPose.Rotations[b1.GetDepth()];
            var er = new evveTix.EulerAngles.EulerAngles123(r);
            er.RY = -er.RY;
            er.RZ = -er.RZ;
            var b2 = it2.Current;
            var q = er.ToQuaternion();
            Character3D.CurrentPose.Rotations[b2.GetDepth()] = q;
        }
        Character3D.OnCurrentPoseChanged();
        // KeyPose1 must hold the mirrored pose before CommitCurrentPose, because that method
        // clones KeyPose1 into KeyPose2.
        if (Project != null && Project.FramesCount > 0)
        {
            CurrentMocapFrame.KeyPose1 = Character3D.CurrentPose.Clone();
        }
        CommitCurrentPose();
    }

    /// <summary>
    /// The current pose as in the current frame has been externally modified, so we need to reset the calculation replays.
    /// </summary>
    public void CommitCurrentPose()
    {
        // The method resets a frame's derived slots after an outside edit. KeyPose2 is always
        // rebuilt from KeyPose1. An existing KeyPose3 is dropped when PosesDifferOutsideHands
        // reports a difference from KeyPose1; otherwise it is replaced by a fresh copy of
        // KeyPose1. A null KeyPose3 stays null.
        if (Project != null && Project.FramesCount > 0)
        {
            PoseStore frame = CurrentMocapFrame;
            frame.KeyPose2 = frame.KeyPose1.Clone();
            if (frame.KeyPose3 != null)
            {
                if (BoneHierarchyExtensions.PosesDifferOutsideHands(frame.KeyPose1, frame.KeyPose3, Character3D))
                {
                    frame.KeyPose3 = null;
                }
                else
                {
                    frame.KeyPose3 = frame.KeyPose1.Clone();
                }
            }
            // The hand key-frame handlers are told of the change only when other tracks are
            // enabled.
            if (ProjectDescriptor.EnableOtherTracks)
            {
                RHandKeyFrameHandler.OnPoseChanged();
                LHandKeyFrameHandler.OnPoseChanged();
            }
        }
        // The selected character's pose is updated even when there is no project or no frames.
        UpdateCharacterPose(SelectedCharacterIndex);
    }

    #region GyroSensorFile

    /// <summary>
    /// Track the orientation of the given sensor from the video.
    /// </summary>
    /// <param name="sensor">The sensor.</param>
    /// <param name="useMagnetForYaw">
    /// If this value is equal to <see langword="true"/> then magnetometer is used to measure yaw angle of the orientation.
    /// </param>
    public bool TrackWithGyro(GyroSensor sensor, bool useMagnetForYaw)
    {
        // Any running job is stopped first. GyroOrientationSync gets this session, clipLoader and
        // IsCalibrationFrameValid as a callback, and its result is returned unchanged.
        StopTracking();

        var orientationSync = new GyroOrientationSync(this, clipLoader, IsCalibrationFrameValid);
        return orientationSync.TrackSensorFromVideo(sensor, useMagnetForYaw);
    }

    #endregion

    #region Trajectory filter

    /// <summary>
    /// Increase the the number of Trajectory filter passes.
    /// </summary>
    public void IncreaseFilterPasses()
    {
        // The filter pass count changes only while the tracking tab is visible; otherwise the call
        // does nothing, not even stop tracking.
        if (ProjectDescriptor.TrackingTabVisibility != Visibility.Visible)
        {
            return;
        }

        StopTracking();
        // There is no upper limit on the pass count here; each increase re-filters every character
        // at once.
        TrajectoryFilterPasses++;
        ApplyFilterPasses();
    }

    /// <summary>
    /// Decrease the the number of Trajectory filter passes.
    /// </summary>
    public void DecreaseFilterPasses()
    {
        if (ProjectDescriptor.TrackingTabVisibility != Visibility.Visible)
        {
            return;
        }

        StopTracking();
        // The count never goes below zero. At zero, tracking is still stopped, but nothing is
        // re-filtered.
        if (TrajectoryFilterPasses > 0)
        {
            TrajectoryFilterPasses--;
            ApplyFilterPasses();
        }
    }

    /// <summary>
    /// Re-filter the trajectory of each character.
    /// </summary>
    public void ApplyFilterPasses()
    {
        // Every character from index 0 to CharacterCount - 1 has its trajectory filtered again.
        for (int index = 0; index < CharacterCount; ++index)
        {
            characterMocaps[index].FilterTrajectory();
        }
    }

    #endregion

    /// <summary>
    /// Track the region of interest and report the number of frames and the time taken.
    /// </summary>
    public void TrackAndReport()
    {
        StopTracking();

        // A true result from CheckTrackingPermission ends the call before timing starts and before
        // the region is checked.
        if (CheckTrackingPermission(ActionCatalog.SlotLoopItem))
        {
            return;
        }

        // The stopwatch covers both the region check and the processing run. PassCompleted then
        // receives the frame count and elapsed time, for example 300 frames and 10 seconds.
        var watch = new Stopwatch();
        watch.Start();
        int usedFrameIndex;
        if (JitterRemover.CheckRegionOfInterest(this, out usedFrameIndex))
        {
            int frameCount;
            MotionCaptureProcessor.RunOnDispatcher(this, Dispatcher, out frameCount);
            watch.Stop();
            var e = new FramesPerSecondEventArgs();
            e.SetFrameCount(frameCount);
            e.SetElapsed(watch.Elapsed);
            DelegateHelper.RaiseEvent(this, PassCompleted, e);
            UpdateCurrentFramePoses();
        }
        else
        {
            // When the region check fails, the formatted message includes usedFrameIndex from the
            // check and nothing is processed.
            throw new ApplicationException(string.Format(ResourceStrings4.GetString(-194618774), usedFrameIndex));
        }
    }

    /// <summary>
    /// Start tracking with the currently selected tracking algorithm.
    /// </summary>
    public void StartTracking()
    {
        StopTracking();
        int usedFrameIndex;
        if (JitterRemover.CheckRegionOfInterest(this, out usedFrameIndex))
        {
            // The old algorithm builds a new ProjectRunStep job with PassCompleted attached to
            // both ticks and completion. Otherwise the existing frameTimer is refreshed and
            // reused. Flush is then called on whichever job was set.
            if (UseOldTrackingAlgorithm)
            {
                SetCurrentJob(new ProjectRunStep(this));
                GetCurrentJob().AddTicked(PassCompleted);
                GetCurrentJob().AddCompleted(PassCompleted);
            }
            else
            {
                frameTimer.RefreshScene();
                SetCurrentJob(frameTimer);
            }
            GetCurrentJob().Flush();
        }
        else
        {
            throw new ApplicationException(string.Format(ResourceStrings4.GetString(-194618774), usedFrameIndex));
        }
    }

    /// <summary>
    /// Rebuilds the selected character's transfer filter and refreshes the panels. Without a
    /// profile it quietly does nothing, while the save and import members throw.
    /// </summary>
    public void FinishMotionTransfer()
    {
        if (HasMotionTransferProfile)
        {
            actorCollection[SelectedCharacterIndex].GetFilter().Rebuild();
            RefreshAllPanels();
        }
    }

    /// <summary>
    /// Save character motion transfer (retargeting) mapping into the file.
    /// </summary>
    /// <param name="path">The path to the file.</param>
    public void SaveTransferProfile(string path)
    {
        // Saving with no profile throws InvalidOperationException rather than writing an empty
        // file.
        if (HasMotionTransferProfile)
        {
            actorCollection[SelectedCharacterIndex].GetFilter().SaveToFile(path);
        }
        else
        {
            throw new InvalidOperationException(ResourceStrings4.GetString(-194618642));
        }
    }

    /// <summary>
    /// Save character motion transfer (retargeting) mapping into the specified writer.
    /// </summary>
    /// <param name="writer">The writer in which to save motion transfer mapping of the selected character.</param>
    /// <returns>Returns <see langword="true"/> if there is a motion transfer mapping to save, otherwise — <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <see langword="null"/>.</exception>
    public bool WriteTransferProfile(TextWriter writer)
    {
        // The writer is checked before the profile, so a null writer throws even when there is
        // nothing to save.
        if (writer == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194620144));
        }

        if (HasMotionTransferProfile)
        {
            actorCollection[SelectedCharacterIndex].GetFilter().WriteXml(writer);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The motion transfer panel's load: a motion file or profile text into the selected
    /// character's transfer mapping.
    /// </summary>
    public void LoadMotionTransferProfile(string path)
    {
        // Forwards to ImportTransferProfile, so it has the same rule: it throws when there is no
        // profile.
        ImportTransferProfile(path);
    }

    public void LoadMotionTransferProfile(TextReader reader)
    {
        ImportTransferProfile(reader);
    }

    public void ImportTransferProfile(string path)
    {
        // The file is loaded into the selected character's filter and then all panels are
        // refreshed; with no profile the call throws and nothing is read.
        if (HasMotionTransferProfile)
        {
            actorCollection[SelectedCharacterIndex].GetFilter().LoadFromFile(path);
            RefreshAllPanels();
        }
        else
        {
            throw new InvalidOperationException(ResourceStrings4.GetString(-194620117));
        }
    }

    public void ImportTransferProfile(TextReader reader)
    {
        if (HasMotionTransferProfile)
        {
            // Same as the path overload, but it reads from the caller's reader, which this method
            // does not close.
            actorCollection[SelectedCharacterIndex].GetFilter().LoadFromFile(reader);
            RefreshAllPanels();
        }
        else
        {
            throw new InvalidOperationException(ResourceStrings4.GetString(-194620117));
        }
    }

    public void ClearTransferProfile()
    {
        // Clearing with no profile does nothing and raises no error.
        if (HasMotionTransferProfile)
        {
            actorCollection[SelectedCharacterIndex].GetFilter().ClearProfile();
            RefreshAllPanels();
        }
    }

    public void TryCompleteTransfer()
    {
        if (HasMotionTransferProfile)
        {
            // The panels are refreshed only when DetectRootRotation returns true.
            if (actorCollection[SelectedCharacterIndex].GetFilter().DetectRootRotation())
            {
                RefreshAllPanels();
            }
        }
    }

    private void OnRegionEndChanged(object sender, EventArgs e)
    {
        // Senders that are not TimelineClip are ignored. Otherwise tracking stops and the frame at
        // the moved end is requested, so the view shows the new edge.
        TimelineClip clipInterval = sender as TimelineClip;
        if (clipInterval == null)
        {
            return;
        }
        StopTracking();
        sceneCallbacks.RequestFrame(clipInterval.EndFrame);
    }

    private void OnRegionBeginChanged(object sender, EventArgs e)
    {
        // Same as the end handler, but the frame requested is the clip's new begin frame.
        TimelineClip clipInterval = sender as TimelineClip;
        if (clipInterval == null)
        {
            return;
        }
        StopTracking();
        sceneCallbacks.RequestFrame(clipInterval.BeginFrame);
    }

    private bool InvokeHostCommand(ExportOptions options, bool confirm)
    {
        // Packs this session, the options and the confirm flag into the argument array for the
        // invoker, and casts its result to bool.
        object[] args = { this, options, confirm };
        return (bool)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "1:FX#Yd(J7", args);
    }

    private bool HasNoDepth(VideoLayout layout)
    {
        return !layout.HasDepth;
    }

    public bool IsPlayingOrProcessing
    {
        get
        {
            return IsPlaying || IsProcessing;
        }
    }

    #region Playing

    /// <summary>
    /// Start playing the clip. If the current frame lies in the region of interest, only that region is played.
    /// </summary>
    public void Play(bool isRecording)
    {
        // Uses FixedCurrentFrame with inclusive bounds, and needs a region of more than one frame.
        // For a region of 20..40, frame 25 plays only 20..40, while frame 50 or a one-frame region
        // plays the whole clip (null).
        if (FixedCurrentFrame >= Project.RegionOfInterest.BeginFrame && FixedCurrentFrame <= Project.RegionOfInterest.EndFrame && Project.RegionOfInterest.FramesCount > 1)
        {
            // A clone is passed rather than RegionOfInterest itself, so RegionOfPlaying is a
            // separate object from the editable region.
            SetClip(Project.RegionOfInterest.Clone(), isRecording);
        }
        else
        {
            SetClip(null, isRecording);
        }
    }

    /// <summary>
    /// Start playing the clip.
    /// </summary>
    /// <param name="clip">The clip to play.</param>
    public override void SetClip(TimelineClip clip, bool isRecording = false)
    {
        // RegionOfPlaying is set first so the highlight range is updated, and pending filter
        // passes are applied before the base class starts playback.
        RegionOfPlaying = clip;
        ApplyPendingTrajectoryFilterPasses();
        base.SetClip(clip, isRecording);
    }

    public override void SeekTo(int currentFrame)
    {
        if (IsPlaying)
        {
            // While playing, a seek outside the playing region switches to the whole clip, and
            // IsPlayRequested() keeps the recording flag. For example, with region 20..40, a seek
            // to 45 calls SetClip(null).
            if (RegionOfPlaying != null && !(RegionOfPlaying.BeginFrame <= currentFrame && currentFrame <= RegionOfPlaying.EndFrame))
            {
                SetClip(null, IsPlayRequested());
            }
        }
        base.SeekTo(currentFrame);
    }

    #endregion

    #region RegionOfPlaying

    /// <summary>
    /// The intervals being played.
    /// </summary>
    public TimelineClip RegionOfPlaying
    {
        get
        {
            return activeClip;
        }
        private set
        {
            // Each assignment raises a property change even if the value is the same, and then
            // updates both highlight indices.
            activeClip = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194620094));
            if (value != null)
            {
                HighlightIntervalBeginIndex = value.BeginFrame;
                HighlightIntervalEndIndex = value.EndFrame;
            }
            else
            {
                // With no clip, the highlight spans every frame, from 0 to MaxFrameIndex.
                HighlightIntervalBeginIndex = 0;
                HighlightIntervalEndIndex = MaxFrameIndex;
            }
        }
    }

    #endregion

    #region HighlightIntervalBeginIndex

    /// <summary>
    /// Index of the first frame highlighted (played). See also <see cref="RegionOfPlaying"/>.
    /// </summary>
    public int HighlightIntervalBeginIndex
    {
        get
        {
            return characterIndex;
        }
        private set
        {
            // The setter is private, so only the RegionOfPlaying setter changes this index.
            characterIndex = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194624234));
        }
    }

    #endregion

    #region HighlightIntervalEndIndex

    /// <summary>
    /// Index of the last frame highlighted (played). See also <see cref="RegionOfPlaying"/>.
    /// </summary>
    public int HighlightIntervalEndIndex
    {
        get
        {
            return highlightEndIndex;
        }
        private set
        {
            // The setter is private, so this index changes only with RegionOfPlaying.
            highlightEndIndex = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194624184));
        }
    }

    #endregion

    #region Licensing

    public bool IsInitialized
    {
        get
        {
            // This and the other members in this region pass this session, plus any arguments, to
            // the invoker, and cast the returned object to the member's type.
            object[] args = { this };
            return (bool)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "Gdk,jYd(J=", args);
        }
    }

    public bool VerifyLicense(Window owner, string feature, bool showDialog)
    {
        object[] args = { this, owner, feature, showDialog };
        return (bool)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "#I_(MYd(JE", args);
    }

    public string MainEditionName
    {
        get
        {
            object[] args = { this };
            return (string)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "e@)fpYd(LT", args);
        }
    }

    public string BiomechLicenseName
    {
        get
        {
            object[] args = { this };
            return (string)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "+L\\_fYd(LZ", args);
        }
    }

    public string AutomationAddOnLicenseName
    {
        get
        {
            object[] args = { this };
            return (string)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "k-h_-Yd(Ji", args);
        }
    }

    public void ShowMainLicenseDialog()
    {
        object[] args = { this };
        global::ResourceLoader.GetInvoker().een(global::ResourceLoader.GetResourceStream(), "F1/NdYd(L8", args);
    }

    public void ShowBiomechLicenseDialog()
    {
        object[] args = { this };
        global::ResourceLoader.GetInvoker().een(global::ResourceLoader.GetResourceStream(), "\\[JrUYd(Ks", args);
    }

    public void ShowAutomationLicenseDialog()
    {
        object[] args = { this };
        global::ResourceLoader.GetInvoker().een(global::ResourceLoader.GetResourceStream(), "=15QHYd(L#", args);
    }

    public MessageViewModel MainLicenseCloseToExpiryInfo
    {
        get
        {
            object[] args = { this };
            return (MessageViewModel)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "0XeF!Yd(KS", args);
        }
    }

    public MessageViewModel BiomechLicenseCloseToExpiryInfo
    {
        get
        {
            object[] args = { this };
            return (MessageViewModel)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "kI.h.Yd(K\\", args);
        }
    }

    public bool TryGetLicenseDetail(out string detail)
    {
        // args[1] holds the out value. It is read in finally, so detail is assigned even when the
        // call throws.
        object[] args = { this, null };
        try
        {
            return (bool)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "", args);
        }
        finally
        {
            detail = (string)args[1];
        }
    }

    #endregion

    public string AppUpdateGuid
    {
        get
        {
            return projectPath;
        }
        set
        {
            // The change notification is raised only when the value actually changes; assigning
            // the same string does nothing.
            if (projectPath != value)
            {
                projectPath = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194619942));
            }
        }
    }

    public Window MainWindow
    {
        get
        {
            return ownerWindow;
        }
    }

    private void ShowEditionWindow(Window owner)
    {
        object[] args = { this, owner };
        global::ResourceLoader.GetInvoker().een(global::ResourceLoader.GetResourceStream(), "\"LbbJYd(K[", args);
    }

    private void ShowAboutDialog()
    {
        object[] args = { this };
        global::ResourceLoader.GetInvoker().een(global::ResourceLoader.GetResourceStream(), "gpXZ#Yd(L'", args);
    }

    private void ShowNamedMessage(string name, string message)
    {
        object[] args = { this, name, message };
        global::ResourceLoader.GetInvoker().een(global::ResourceLoader.GetResourceStream(), "34H?*Yd(M\"", args);
    }

    public string GetClipDescription(TimelineClip clip)
    {
        object[] args = { this, clip };
        return (string)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "J[`(sYd(Lt", args);
    }

    public string GetProjectLabel()
    {
        object[] args = { this };
        return (string)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "['mEPYd(Jm", args);
    }

    internal void ShowLicenseRenewal()
    {
        object[] args = { this };
        global::ResourceLoader.GetInvoker().een(global::ResourceLoader.GetResourceStream(), "TshD=Yd(L+", args);
    }

    public bool TryConfirmRegionAction(TimelineClip clip, Func<string> getMessage, VisibilityPredicate predicate, bool showDialog)
    {
        object[] args = { this, clip, getMessage, predicate, showDialog };
        return (bool)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "&@]*WYd(L^", args);
    }

    internal string GetLastExportPath()
    {
        // The last-used path members just read and write fields, with no checks on the path.
        return lastExportPath;
    }

    internal void SetLastExportPath(string path)
    {
        lastExportPath = path;
    }

    internal string GetLastImportPath()
    {
        return cameraPath;
    }

    internal void SetLastImportPath(string path)
    {
        cameraPath = path;
    }

    internal string GetLastSessionPath()
    {
        return lastSessionPath;
    }

    internal void SetLastSessionPath(string path)
    {
        lastSessionPath = path;
    }

    #region Undo history

    public bool ProjectHasUnsavedChanges
    {
        get
        {
            // Unsaved changes need recorded history and a project, and Project.CanSave has the
            // final say.
            if (!undoHistory.HasChanges() || Project == null)
            {
                return false;
            }
            return Project.CanSave;
        }
    }

    public bool IsUndoAvailable
    {
        get
        {
            // Undo is unavailable in live sessions and while processing, even if history has
            // entries.
            if (ProjectDescriptor.IsLiveSession || !undoHistory.CanUndo(this))
            {
                return false;
            }
            return !IsProcessing;
        }
    }

    public bool TryUndo()
    {
        if (ProjectDescriptor.IsLiveSession)
        {
            return false;
        }

        // Tracking is stopped before history changes frames. After a successful undo, hand tracks
        // are refreshed when enabled, all character poses are updated, the animation editor is
        // ended and a state change is raised.
        StopTracking();
        if (undoHistory.Undo(this))
        {
            if (ProjectDescriptor.EnableOtherTracks)
            {
                RHandKeyFrameHandler.RefreshAllCharacters();
                LHandKeyFrameHandler.RefreshAllCharacters();
            }
            UpdateAllCharacterPoses();
            AnimationEditor.End();
            RaiseStateChanged();
            return true;
        }
        return false;
    }

    public bool IsRedoAvailable
    {
        get
        {
            if (ProjectDescriptor.IsLiveSession || !undoHistory.CanRedo(this))
            {
                return false;
            }
            return !IsProcessing;
        }
    }

    public bool TryRedo()
    {
        if (ProjectDescriptor.IsLiveSession)
        {
            return false;
        }

        // Same order as TryUndo: tracking is stopped first, and then the same refresh steps run
        // only when Redo succeeds.
        StopTracking();
        if (undoHistory.Redo(this))
        {
            if (ProjectDescriptor.EnableOtherTracks)
            {
                RHandKeyFrameHandler.RefreshAllCharacters();
                LHandKeyFrameHandler.RefreshAllCharacters();
            }
            UpdateAllCharacterPoses();
            AnimationEditor.End();
            RaiseStateChanged();
            return true;
        }
        return false;
    }

    public void ResetUndoHistory()
    {
        // History is not cleared in a live session or while playing or processing.
        if (ProjectDescriptor.IsLiveSession || IsPlayingOrProcessing)
        {
            return;
        }
        undoHistory.Clear(this);
    }

    internal void RecordUndoPoint(int frame)
    {
        // Live sessions never record undo points.
        if (!ProjectDescriptor.IsLiveSession)
        {
            undoHistory.RecordPoint(this, frame);
        }
    }

    /// <summary>
    /// Callers run this before changing frames, so the undo history holds the inclusive range
    /// beginFrame..endFrame as it was before the edit.
    /// </summary>
    internal void BeginRegionEdit(int beginFrame, int endFrame)
    {
        if (!ProjectDescriptor.IsLiveSession)
        {
            undoHistory.RecordChange(this, beginFrame, endFrame);
        }
    }

    #endregion

    public BatchViewModel BatchEditor
    {
        get
        {
            return batchModel;
        }
    }
}
