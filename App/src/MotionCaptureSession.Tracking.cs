/*
 * Refreshes the displayed scene from the open video and the project, starts and stops tracking
 * jobs, and exports video. Work runs through two mechanisms: one current TimedProcess, kept in
 * characterSet and set only through SetCurrentJob, and a SceneJobQueue of optimizers, whose result
 * OnTrackingCompleted writes into the current frame. Each public start or export method calls
 * StopTracking first, which stops the current job, cancels the queue and pauses playback, so a new
 * run never inherits either. RefreshScene is the shared endpoint: the skeleton display setters
 * call it, and it copies frame, camera and skeleton data into the scene and project before the
 * base refresh.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Video;
using evveTix.Optics;
using evveTix.SharpDXIntegration;
using zalleLixSkeletonModels.Kinect2;
using cytaRia;
using SharpDX;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
    protected override void RefreshScene()
    {
        // The primary foreground is always replaced; the secondary textures are copied only when
        // marker tracking is on and a video is open.
        scene.PrimaryForeground = VideoTexture;
        if (ProjectDescriptor.IsMarkerTrackingEnabled() && IsVideoOpen)
        {
            scene.SecondaryForeground = GetVideoPlayer().SecondaryVideoTextures;
        }
        if (VideoLayout.HasGyros && IsVideoOpen)
        {
            int i = 0;
            // Orientations are matched to sensors by position, so the player's GyroOrientations
            // must hold at least as many entries as scene.GyroSensors, in the same order.
            foreach (GyroSensor gyroSensor in scene.GyroSensors)
            {
                gyroSensor.RawOrientation = this.GetVideoPlayer().GyroOrientations[i++];
            }
        }
        this.scene.CharacterArrayVisualizer.GetStrobeRange().BeginTime = this.Position;
        if (this.Project != null)
        {
            // The project mirrors the current frame and camera index, so code that reads only the
            // project stays in step with the viewer.
            this.Project.CurrentFrame = this.CurrentFrame;
            this.Project.currentMarkerIndex = this.scene.CurrentCameraIndex;
            if (this.GetVideoPlayer() != null)
            {
                if (this.Project.GetSubKind() == ProjectSubKind.Action)
                {
                    // Needs one CharacterArrayVisualizer entry for each project character, because
                    // the same index i is used for both.
                    for (int i = 0; i < this.Project.GetCharacters().Length; i++)
                    {
                        this.scene.CharacterArrayVisualizer[i].FrameIndex = this.CurrentFrame;
                    }
                    K2SkeletonFrame[] skeletons = this.GetVideoPlayer().Skeletons;
                    // While this flag is set, the joint caches are left as they are for this
                    // refresh; only the visualizer frame indices above are updated.
                    if (!this.SuppressPropertyChangedForTracking)
                    {
                        if (skeletons != null && skeletons.Length != 0)
                        {
                            for (int i = 0; i < this.Project.GetCharacters().Length; i++)
                            {
                                this.scene.CharacterArrayVisualizer[i].CurrentCameraIndex = this.scene.CurrentCameraIndex;
                                for (int j = 0; j < this.scene.Cameras.Count; j++)
                                {
                                    // There may be fewer skeleton frames than cameras. A camera
                                    // without one gets null, which reaches UpdateJointCache as a
                                    // null body.
                                    K2SkeletonFrame k2SkeletonFrame = j < skeletons.Length ? skeletons[j] : null;
                                    if (this.ShowSkeletonData != CharacterViewport.SkeletonDisplayMode.None)
                                    {
                                        // Bodies are matched to characters by index: character 2
                                        // reads Bodies[2], and gets null when the frame holds two
                                        // bodies or fewer.
                                        K2SkeletonBody k2SkeletonBody2 = k2SkeletonFrame != null && k2SkeletonFrame.BodyCount > i ? k2SkeletonFrame.Bodies[i] : null;
                                        this.Project.GetCharacters()[i].Frames[this.CurrentFrame].UpdateJointCache(k2SkeletonBody2, j, this.scene.Cameras[j]);
                                    }
                                    else
                                    {
                                        this.Project.GetCharacters()[i].Frames[this.CurrentFrame].ClearJointCache();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Records whether the view was following the default camera before the cameras are
        // replaced, so that only a view that followed it is moved to the new default camera.
        bool flag = this.scene.DefaultCamera.View == this.scene.View;
        // Cameras come from the default source's current frame. That frame's list needs at least
        // scene.Cameras.Count entries.
        if (this.GetDefaultSource().Frames.Count > 0 && this.GetDefaultSource().Frames[this.CurrentFrame].Cameras != null)
        {
            for (int i = 0; i < this.scene.Cameras.Count; i++)
            {
                Camera camera2 = this.GetDefaultSource().Frames[this.CurrentFrame].Cameras[i];
                this.scene.Cameras[i] = camera2;
            }
            this.scene.DefaultCamera = this.scene.Cameras[this.scene.CurrentCameraIndex];
            if (flag)
            {
                this.scene.View = this.scene.DefaultCamera.View;
            }
        }
        // The hands of the current frame are recalculated before the base refresh, and the pose it
        // shows is captured right after it as the last known one.
        if (ProjectDescriptor.EnableOtherTracks)
        {
            RHandKeyFrameHandler?.RefreshFrameOnAllCharacters(CurrentFrame);
            LHandKeyFrameHandler?.RefreshFrameOnAllCharacters(CurrentFrame);
        }
        // The current frame's poses are updated before base.RefreshScene draws the scene, so the
        // drawn pose matches the stored frame.
        if (Project != null) UpdateCurrentFramePoses();
        base.RefreshScene();
        AnimationEditor.End();
        if (ProjectDescriptor.EnableOtherTracks)
        {
            RHandKeyFrameHandler?.CapturePose();
            LHandKeyFrameHandler?.CapturePose();
        }
        // A running job gets an undo point at the current frame plus the job's extra count, for
        // example frame 10 with an extra count of 2 records at 12. DepthTrackingSession jobs
        // record none. Initialize is called in both cases.
        if (GetCurrentJob() != null && GetCurrentJob().IsRunning())
        {
            if (!(GetCurrentJob() is DepthTrackingSession))
            {
                RecordUndoPoint(this.CurrentFrame + GetCurrentJob().GetExtraCount());
            }
            GetCurrentJob().Initialize();
        }
    }
    /// <summary>
    /// Keeps the scene's camera index and the project's marker index equal; RefreshScene copies the
    /// same index again.
    /// </summary>
    public void SelectCamera(int cameraIndex)
    {
        Scene.SetCurrentCameraIndex(cameraIndex);
        project.currentMarkerIndex = cameraIndex;
    }
    /// <summary>
    /// Does nothing unless the clothing model is visible and a video is open.
    /// </summary>
    public void StartClothingTracking()
    {
        if (ProjectDescriptor.ActorClothingModelVisibility != Visibility.Visible)
            return;

        if (!IsVideoOpen)
            return;
        StopTracking();
        if (GetJobQueue() == null)
        {
            // The progress figures are zeroed for the new run; OnTrackingCompleted fills them from
            // the queue's totals.
            ProcessingProgress.SecondsPerFrame = 0.0;
            Evaluations = 0;
            EvaluationsPerSecond = 0.0;
            SetJobQueue(new SceneJobQueue(this, SelectedCharacterIndex, Dispatcher));
            // OnTrackingCompleted is registered before any optimizer is queued;
            // ClothingTrackingFinished is added after the optimizer.
            GetJobQueue().AddCompleted(new EventHandler(OnTrackingCompleted));
            GetJobQueue().Enqueue(ClothingAppearanceOptimizer.CreateDefault(ActorProperties.ClothingModel, ActorProperties.HandsColorSameAsFace, true));
            GetJobQueue().AddCompleted(ClothingTrackingFinished);
            App.Views.MessageDialog.ShowPrompt(GetJobQueue(), ResourceStrings4.GetString(-194619308));
        }
    }
    public void StartFullTracking()
    {
        if (ProjectDescriptor.ActorClothingModelVisibility != Visibility.Visible)
            return;

        if (!IsVideoOpen)
            return;
        StopTracking();
        if (GetJobQueue() == null)
        {
            ProcessingProgress.SecondsPerFrame = 0.0;
            Evaluations = 0;
            EvaluationsPerSecond = 0.0;
            SetJobQueue(new SceneJobQueue(this, SelectedCharacterIndex, Dispatcher));
            GetJobQueue().AddCompleted(new EventHandler(OnTrackingCompleted));
            // With a single camera the queue is colorizer, pants color, torso solver, then the
            // full color sequence below, and it ends with another torso solver. With more cameras
            // only the color sequence runs.
            if (scene.Cameras.Count == 1)
            {
                GetJobQueue().Enqueue(new ClothingColorizer());
                GetJobQueue().Enqueue(new AppearancePantsColor());
                GetJobQueue().Enqueue(new TorsoRigSolver());
            }
            GetJobQueue().Enqueue(new ClothingColorizer());
            GetJobQueue().Enqueue(new AppearancePantsColor());
            // Only the T-shirt over long sleeve model queues the separate arms color step.
            if (ActorProperties.ClothingModel == ClothingModel.TShirtOverLongSleeveShirt)
            {
                GetJobQueue().Enqueue(new ArmsColorSetter());
            }
            // A separate hand color step is queued only when the hands are not colored like the
            // face.
            if (!ActorProperties.HandsColorSameAsFace)
            {
                GetJobQueue().Enqueue(new HandColorBinder());
            }
            GetJobQueue().Enqueue(new ActorColorModifier(ActorProperties.HandsColorSameAsFace, false));
            GetJobQueue().Enqueue(new ActorHairColorizer());
            GetJobQueue().Enqueue(new ShoeColorizer());
            if (scene.Cameras.Count == 1)
            {
                GetJobQueue().Enqueue(new TorsoRigSolver());
            }
            GetJobQueue().AddCompleted(ClothingTrackingFinished);
            App.Views.MessageDialog.ShowPrompt(GetJobQueue(), ResourceStrings4.GetString(-194619274));
        }
    }
    public bool IsFrameRateLow()
    {
        // Frames per second is the inverse of the frame time: 1/30 s gives 30, which is below 50,
        // so the result is true; 1/60 s gives 60, so it is false.
        return 1.0 / TimePerFrame.TotalSeconds < 50.0;
    }
    /// <summary>
    /// Returns the value recorded for the item. A null result or an exception counts as true; on an
    /// exception an error dialog is shown first. RunTracking stops when this returns true.
    /// </summary>
    bool CheckTrackingPermission(INamedItem item)
    {
        bool flag;
        try
        {
            bool? nullable1 = batchModel.TryRecordItem(item);
            flag = nullable1.HasValue ? nullable1.Value : true;
        }
        catch (Exception e)
        {
            MessageDialog.ShowError(MainWindow, ResourceStrings4.GetString(-194552319), e.UnwrapOne().Message);
            flag = true;
        }
        return flag;
    }

    /// <summary>
    /// Chooses between refit and fresh pose tracking for the current frame. It stops early when
    /// tracking is not allowed or the calibration is invalid.
    /// </summary>
    public void UpdateTrackingForCurrentFrame()
    {
        if (!CanTrack())
            return;
        StopTracking();
        TrackingOptions trackingOptions = Scene.TrackingOptions;
        if (!trackingOptions.Calibration.IsValid())
        {
            ShowTrackingError();
            return;
        }
        int cumMinFrIn = CurrentFrame;
        // Refit is chosen when the current frame holds a real pose and at least one neighbour does
        // too. Frames outside the range count as default, so frame 0 refits only when frame 1
        // holds a real pose.
        if (!IsFramePoseDefault(cumMinFrIn) && (!IsFramePoseDefault(cumMinFrIn - 1) || !IsFramePoseDefault(cumMinFrIn + 1)))
        {
            StartRefitTracking();
            return;
        }
        StartPoseTracking();
    }
    /// <summary>
    /// Each skeleton setter ignores an unchanged value. On a change it raises a notification and
    /// calls RefreshScene, where mode None clears the joint caches instead of filling them.
    /// </summary>
    public CharacterViewport.SkeletonDisplayMode ShowSkeletonData
    {
        get
        {
            return scene.ShowSkeletons;
        }
        set
        {
            if (ShowSkeletonData == value)
                return;
            scene.ShowSkeletons = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194619242));
            RefreshScene();
        }
    }
    public CharacterViewport.SkeletonColorScheme SkeletonColor
    {
        get
        {
            return scene.SkeletonColor;
        }
        set
        {
            if (SkeletonColor == value)
                return;
            scene.SkeletonColor = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194619203));
            RefreshScene();
        }
    }
    public CharacterViewport.DnnSkeletonMode DnnSkeleton
    {
        get
        {
            return scene.DnnSkeleton;
        }
        set
        {
            if (DnnSkeleton == value)
                return;
            scene.DnnSkeleton = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194619199));
            RefreshScene();
        }
    }
    /// <summary>
    /// Uses the player's current skeleton frames, without joint limits.
    /// </summary>
    public void ApplySkeletonFrames()
    {
        if (!IsVideoOpen)
            return;
        ApplySkeletonFrames(GetVideoPlayer().Skeletons, false);
    }
    public void ApplySkeletonFrames(K2SkeletonFrame[] skeletons, bool applyLimits)
    {
        // Returns when no skeleton frame exists for the current camera index. GetPoseFromSkeletons
        // indexes by that camera without its own check, so it relies on this guard.
        if (skeletons == null || skeletons.Length == 0 || skeletons.Length <= scene.CurrentCameraIndex)
            return;
        Pose3D pose = GetPoseFromSkeletons(SelectedCharacterIndex, skeletons, applyLimits);
        if (pose != null)
        {
            Character3D.CurrentPose = pose.Clone();
        }
    }
    public Pose3D GetPoseFromSkeletons(int characterIndex, K2SkeletonFrame[] skeletons, bool applyLimits)
    {
        K2SkeletonFrame k2SkeletonFrame = skeletons[scene.CurrentCameraIndex];
        return GetPoseFromSkeleton(characterIndex, k2SkeletonFrame, applyLimits);
    }
    public Pose3D GetPoseFromSkeleton(int characterIndex, K2SkeletonFrame k2SkeletonFrame, bool applyLimits)
    {
        // Returns null when the frame, its bodies, or the character's body is missing. The pose is
        // built from the current camera.
        if (k2SkeletonFrame == null || k2SkeletonFrame.Bodies == null || k2SkeletonFrame.Bodies[characterIndex] == null)
        {
            return null;
        }
        return PoseBuilder.BuildPose(k2SkeletonFrame.Bodies[characterIndex], false, Character3D, Project.GetCameras()[scene.CurrentCameraIndex], Scene.JointLimitsType, applyLimits);
    }
    /// <summary>
    /// Frames outside the range count as default. A frame in range is default when it has no
    /// KeyPose2, or when its KeyPose1 matches the T-pose apart from translation.
    /// </summary>
    bool IsFramePoseDefault(int frame)
    {
        if (frame < 0 || frame >= FramesCount)
        {
            return true;
        }
        PoseStore poseStore = Project.GetFrames()[frame];
        return poseStore.KeyPose2 == null || Pose3D.IsSamePoseExcludingTranslation(poseStore.KeyPose1, Character3D.TPose);
    }
    public void StartPoseTracking()
    {
        if (!CanTrack())
            return;
        StopTracking();
        if (GetJobQueue() == null)
        {
            ProcessingProgress.SecondsPerFrame = 0.0;
            Evaluations = 0;
            EvaluationsPerSecond = 0.0;
            SetJobQueue(new SceneJobQueue(this, SelectedCharacterIndex, Dispatcher));
            GetJobQueue().AddCompleted(new EventHandler(OnTrackingCompleted));
            GetJobQueue().AddCompleted(TrackingFinished);
            // The pose optimizers are listed first and then queued in the order they were listed.
            PoseSmoother.EnumeratePoseSources(this).ToList().ForEach(new Action<PoseOptimizerBase>(GetJobQueue().Enqueue));
            App.Views.MessageDialog.ShowPrompt(GetJobQueue(), ResourceStrings4.GetString(-194619181));
        }
    }
    public void StartRefitTracking()
    {
        if (!CanTrack())
            return;
        StopTracking();
        // Pending trajectory filter passes are saved before the refit queue starts. Pose tracking
        // skips this step.
        SavePendingTrajectoryFilterPasses();
        if (GetJobQueue() == null)
        {
            ProcessingProgress.SecondsPerFrame = 0.0;
            Evaluations = 0;
            EvaluationsPerSecond = 0.0;
            SetJobQueue(new SceneJobQueue(this, SelectedCharacterIndex, Dispatcher));
            GetJobQueue().AddCompleted(new EventHandler(OnTrackingCompleted));
            GetJobQueue().AddCompleted(TrackingFinished);
            PoseSmoother.EnumerateDepthSources(this).ToList().ForEach(new Action<PoseOptimizerBase>(GetJobQueue().Enqueue));
            App.Views.MessageDialog.ShowPrompt(GetJobQueue(), ResourceStrings4.GetString(-194619181));
        }
    }
    /// <summary>
    /// Removes itself from the queue that fired, so it runs at most once per queue. It then ignores
    /// a queue that is no longer the current one. Otherwise it copies the queue's statistics,
    /// writes the last pose, appearance and cameras into the current frame, and clears the queue.
    /// </summary>
    void OnTrackingCompleted(object sender, EventArgs e)
    {
        ((SceneJobQueue)sender).RemoveCompleted(new EventHandler(OnTrackingCompleted));
        if (sender != GetJobQueue())
            return;
        CurrentPoseCost = GetJobQueue().GetLastResidual();
        ProcessingProgress.SecondsPerFrame = GetJobQueue().GetAccumulatedTime().TotalSeconds;
        Evaluations = GetJobQueue().GetAccumulatedIterations();
        EvaluationsPerSecond = GetJobQueue().GetIterationsPerSecond();
        if (Project.FramesCount > 0)
        {
            if (GetJobQueue().GetLastPose().KeyPose1 != null)
            {
                Pose3D pose = GetJobQueue().GetLastPose().KeyPose1;
                if (FilterTrajectoriesAfterRefit)
                {
                    // Constraints from neighbouring frames are applied only when both neighbours
                    // hold real poses. At frame 0 the missing frame -1 counts as default, so they
                    // are never applied there.
                    if (!IsFramePoseDefault(CurrentFrame - 1) && !IsFramePoseDefault(CurrentFrame + 1))
                    {
                        PoseConstraintApplier constraintApplier = new PoseConstraintApplier(this, CurrentFrame, true);
                        constraintApplier.ApplyPoseAll(pose, SelectedCharacterIndex, CurrentFrame);
                    }
                }
                // KeyPose1 and KeyPose2 both receive clones and KeyPose3 is cleared. Because
                // KeyPose2 is now set, IsFramePoseDefault treats this frame as tracked unless the
                // pose matches the T-pose.
                CurrentMocapFrame.KeyPose1 = pose.Clone();
                CurrentMocapFrame.KeyPose2 = pose.Clone();
                CurrentMocapFrame.KeyPose3 = null;
                CurrentMocapFrame.BoneMatrices = this.Character3D.ToAbsolutePose(pose);
            }
            if (GetJobQueue().GetLastPose().Appearance != null)
            {
                ActorProperties.Load(GetJobQueue().GetLastPose().Appearance, false);
            }
            if (GetJobQueue().GetLastPose().Cameras != null)
            {
                CurrentMocapFrame.Cameras = GetJobQueue().GetLastPose().Cameras;
                Project.SetCameras(GetJobQueue().GetLastPose().Cameras);
            }
            // The filter passes run after the new pose is stored, so they include it.
            if (this.FilterTrajectoriesAfterRefit)
            {
                this.ApplyFilterPasses();
            }
            if (CurrentMocapFrame.KeyPose1 != null)
            {
                Character3D.CurrentPose = CurrentMocapFrame.KeyPose1;
            }
        }
        scene.NotifyStateChanged();
        SyncCameraCalibrations(true);
        UpdateAllCharacterPoses();
        // Clearing the queue last lets IsProcessing turn false once the rest of the refresh is
        // done.
        SetJobQueue(null);
    }
    public bool IsProcessing
    {
        get
        {
            // && binds tighter than ||, so a paused job alone does not count as processing. Any
            // active operation or queue does count. Otherwise a calibrator decides.
            if (GetCurrentJob() != null && !GetCurrentJob().IsPaused() || GetActiveOperation() != null || GetJobQueue() != null)
            {
                return true;
            }
            return GetCalibrator() != null;
        }
    }
    TimedProcess GetCurrentJob()
    {
        return this.characterSet;
    }
    /// <summary>
    /// OnJobFinished is attached to both the ticked and the completed event and runs on whichever
    /// fires first. The GPU hint follows the job's enabled state and is false when there is no job.
    /// </summary>
    void SetCurrentJob(TimedProcess job)
    {
        characterSet = job;
        if (job != null)
        {
            job.AddTicked(new EventHandler<FramesPerSecondEventArgs>(OnJobFinished));
            job.AddCompleted(new EventHandler<FramesPerSecondEventArgs>(OnJobFinished));
        }
        RaisePropertyChanged(ResourceStrings4.GetString(-194625264));
        this.GpuHints.IsGpuInUseNow = ((job != null) ? job.IsEnabled() : false);
    }
    public void BeginJob(TimedProcess job)
    {
        StopTracking();
        SetCurrentJob(job);
        GetCurrentJob().Flush();
    }
    /// <summary>
    /// Detaches both handlers. It clears the current job only if this job is still current, so a
    /// replaced job that finishes later cannot clear the job that replaced it.
    /// </summary>
    void OnJobFinished(object sender, EventArgs e)
    {
        TimedProcess job = (TimedProcess)sender;
        job.RemoveTicked(new EventHandler<FramesPerSecondEventArgs>(this.OnJobFinished));
        job.RemoveCompleted(new EventHandler<FramesPerSecondEventArgs>(this.OnJobFinished));
        if (job == this.GetCurrentJob())
        {
            this.SetCurrentJob(null);
        }
    }
    /// <summary>
    /// Tracking requires a visible tracking tab and an open video.
    /// </summary>
    bool CanTrack()
    {
        if (ProjectDescriptor.TrackingTabVisibility != Visibility.Visible)
        {
            return false;
        }
        return IsVideoOpen;
    }
    public void TrackFramesForward()
    {
        RunTracking(true, false);
    }
    public void TrackFramesBackward()
    {
        RunTracking(false, false);
    }
    public void TrackCurrentFrameForward()
    {
        RunTracking(true, true);
    }
    public void TrackCurrentFrameBackward()
    {
        RunTracking(false, true);
    }
    /// <summary>
    /// forward maps to useAlternate and singleFrame to useSecondary. The factory is filled in
    /// before the guards, but it is used only on the old-algorithm path.
    /// </summary>
    void RunTracking(bool forward, bool singleFrame)
    {
        TrackerFactory trackerFactory = new TrackerFactory();
        trackerFactory.useAlternate = forward;
        trackerFactory.useSecondary = singleFrame;
        trackerFactory.viewer = this;
        if (!CanTrack())
            return;
        StopTracking();
        // The item follows the two flags: single forward is SlotThree, single backward SlotFour,
        // range forward SlotOne and range backward SlotTwo.
        if (CheckTrackingPermission(trackerFactory.useSecondary ? (trackerFactory.useAlternate ? ActionCatalog.SlotThree : ActionCatalog.SlotFour) : (trackerFactory.useAlternate ? ActionCatalog.SlotOne : ActionCatalog.SlotTwo)))
            return;
        TrackingOptions trackingOptions = this.Scene.TrackingOptions;
        if (!trackingOptions.Calibration.IsValid())
        {
            ShowTrackingError();
            return;
        }
        int startFrame, endFrame;
        GetRegionFrames(trackerFactory.useAlternate, out startFrame, out endFrame);
        int missingFrame;
        // Single-frame tracking needs a missing pose in the region; when none is found, the frame
        // reported in missingFrame goes into the exception message.
        if (trackerFactory.useSecondary && !JitterRemover.FindFirstMissingPose(this, startFrame, endFrame, out missingFrame))
        {
            throw new ApplicationException(string.Format(ResourceStrings4.GetString(-194619141), missingFrame));
        }
        if (!EnsureDnnReadyForPass())
            return;
        Func<TimedProcess> createTracker = new Func<TimedProcess>(trackerFactory.CreateTracker);
        if (!UseOldTrackingAlgorithm)
        {
            // An unavailable Gaussian cost switches the setting off for good, not just for this
            // run. Single-frame runs never use it.
            if (UseGaussianCostForTracking && !IsGaussianTrackingAvailable)
            {
                UseGaussianCostForTracking = false;
            }
            bool useGaussianCost = UseGaussianCostForTracking && !trackerFactory.useSecondary;
            contentLoader.BeginEdit(trackerFactory.useAlternate, useGaussianCost, trackerFactory.useSecondary);
            SetCurrentJob(contentLoader);
        }
        else
        {
            SetCurrentJob(createTracker());
        }
        GetCurrentJob().Flush();
    }
    void ShowTrackingError()
    {
        MessageDialog.ShowError(ownerWindow, ResourceStrings4.GetString(-194552319), ResourceStrings4.GetString(-194618521));
    }
    /// <summary>
    /// Returns null when any input is missing or the camera index falls outside VideoTexture. With
    /// marker tracking on, SecondaryForeground must have an entry at the same index.
    /// </summary>
    public BitmapSource GetVideoFrameBitmap()
    {
        if (this.ProjectDescriptor == null || this.scene == null || this.VideoTexture == null || this.scene.CurrentCameraIndex < 0 || this.VideoTexture.Length <= this.scene.CurrentCameraIndex)
        {
            return null;
        }
        return BitmapTextureConverter.Convert(this.ProjectDescriptor.IsMarkerTrackingEnabled() ? this.scene.SecondaryForeground[this.scene.CurrentCameraIndex] : this.VideoTexture[this.scene.CurrentCameraIndex]);
    }
    /// <summary>
    /// The job is stopped and cleared and the queue is cancelled and cleared. The active operation
    /// is stopped but its reference is kept.
    /// </summary>
    public void ResetTrackingJobs()
    {
        if (GetCurrentJob() != null)
        {
            GetCurrentJob().Stop();
            SetCurrentJob(null);
        }
        if (GetJobQueue() != null)
        {
            GetJobQueue().Cancel();
            SetJobQueue(null);
        }
        if (GetActiveOperation() != null)
        {
            GetActiveOperation().Stop();
        }
    }
    public void StopTracking()
    {
        ResetTrackingJobs();
        Pause();
    }
    /// <summary>
    /// The relay is built before the open-video check, so when no video is open the method returns
    /// without calling the callback. The relay's OnActivated is attached to ticks and OnDeactivated
    /// to completion; JobStateChanged is attached to both.
    /// </summary>
    public void ExportVideo(string path, TimelineClip clip, AviEncodingSettings settings, Action<bool> resultCallback)
    {
        ActivationRelay activationRelay = new ActivationRelay();
        activationRelay.callback = resultCallback;
        if (!IsVideoOpen)
            return;

        StopTracking();
        // Pending trajectory filter passes are applied before the frame count is checked. An empty
        // project throws.
        ApplyPendingTrajectoryFilterPasses();
        if (Project.FramesCount == 0)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194618423));
        }
        SetCurrentJob(new AviExportJob(this, path, clip, settings, null));
        if (activationRelay.callback != null)
        {
            GetCurrentJob().AddTicked(new EventHandler<FramesPerSecondEventArgs>(activationRelay.OnActivated));
            GetCurrentJob().AddCompleted(new EventHandler<FramesPerSecondEventArgs>(activationRelay.OnDeactivated));
        }
        GetCurrentJob().AddTicked(JobStateChanged);
        GetCurrentJob().AddCompleted(JobStateChanged);
        GetCurrentJob().Flush();
    }
    public void ExportCleanVideo(string path, TimelineClip clip, AviEncodingSettings settings)
    {
        ViewportSettingsApplier settingsApplier = new ViewportSettingsApplier();
        settingsApplier.viewer = this;
        if (!IsVideoOpen)
            return;

        StopTracking();
        ApplyPendingTrajectoryFilterPasses();
        if (Project.FramesCount == 0)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194618423));
        }
        // The view settings and the dimensions flag are captured before anything is hidden. Their
        // ApplyViewportSettings becomes the completion action handed to the segment export.
        settingsApplier.settings = new ViewSettingsSnapshot(this);
        settingsApplier.showDimensions = ShowViewportDimensions;
        ShowBones = false;
        ShowVideo = false;
        Scene.ShowGround = false;
        Scene.ShowThumbnails = false;
        ShowViewportDimensions = false;
        ShowDepth = false;
        ShowPoseMismatch = false;
        Scene.ShowCameras = false;
        Scene.ShowSourceOfLight = false;
        ExportVideoSegment(0, path, clip, settings, new Action(settingsApplier.ApplyViewportSettings));
    }
    /// <summary>
    /// Exports one file per camera, starting at the given index. The segment name drops the last
    /// four characters of the path, then adds a resource suffix, the camera number counted from 1,
    /// and a resource ending. For "out.avi" and camera 0 the name is built from "out" and 1. The
    /// path needs at least four characters.
    /// </summary>
    void ExportVideoSegment(int cameraIndex, string path, TimelineClip clip, AviEncodingSettings settings, Action finished)
    {
        VideoRecording recording = new VideoRecording();
        recording.viewer = this;
        recording.frameIndex = cameraIndex;
        recording.clipName = path;
        recording.clip = clip;
        recording.encodingSettings = settings;
        recording.onComplete = finished;
        SelectCamera(recording.frameIndex);
        string arg = recording.clipName.Substring(0, recording.clipName.Length - 4);
        string segmentPath = arg + ResourceStrings4.GetString(-194554357) + (recording.frameIndex + 1).ToString() + ResourceStrings4.GetString(-194524036);
        SetCurrentJob(new AviExportJob(this, segmentPath, recording.clip, recording.encodingSettings, new Action<int>(recording.UpdateSkinOpacity)));
        // Cameras before the last continue recording when the job ticks; the last one finishes the
        // recording.
        if (recording.frameIndex < Project.GetCameras().Count - 1)
            GetCurrentJob().AddTicked(new EventHandler<FramesPerSecondEventArgs>(recording.ContinueRecording));
        else
            GetCurrentJob().AddTicked(new EventHandler<FramesPerSecondEventArgs>(recording.OnRecordingFinished));
        // Skin opacity starts at zero before the job runs; the job adjusts it through
        // UpdateSkinOpacity.
        SkinOpacity = 0.0f;
        GetCurrentJob().Flush();
    }
    public PoseStore CurrentMocapFrame
    {
        get
        {
            // Returns null when the current frame lies past the stored frames.
            if (Project.GetFrames().Count <= CurrentFrame)
            {
                return null;
            }
            return Project.GetFrames()[CurrentFrame];
        }
        private set
        {
            // The private setter rejects null and writes through SetCharacterFrame rather than
            // replacing the list entry.
            if (value == null)
            {
                throw new ArgumentNullException(ResourceStrings4.GetString(-194618387));
            }
            this.Project.SetCharacterFrame(this.CurrentFrame, value);
        }
    }
    public Pose3D CurrentPose3D
    {
        get
        {
            // Returns a clone of the stored KeyPose1 when the frame is in range. Otherwise it
            // returns the character's current pose object itself, not a clone.
            if (this.Project != null && this.Project.GetFrames() != null && this.Project.FramesCount > this.CurrentFrame && this.CurrentFrame >= 0)
            {
                return this.Project.GetFrames()[this.CurrentFrame].KeyPose1.Clone();
            }
            return this.Character3D.CurrentPose;
        }
    }
    public PoseData GetCurrentPoseData()
    {
        Pose3D pose = this.CurrentPose3D;
        if (pose == null)
        {
            return null;
        }
        // Full-pose data includes the root translation and fills from the root bone with both flip
        // flags set.
        PoseData dataPose = new PoseData();
        dataPose.RootTranslation = new Vector3?(pose.Translation);
        dataPose.FillFrom(pose, this.Character3D.Root, true, true);
        return dataPose;
    }
    public PoseData GetSelectedBonePoseData(bool flipRight, bool flipLeft)
    {
        Pose3D currentPose3D = this.CurrentPose3D;
        Bone3D selectedBone = this.scene.SelectedBone;
        // Returns null when there is no pose or no selected bone, when the bone belongs to another
        // character, or when neither flip flag is set.
        if (currentPose3D == null || selectedBone == null || selectedBone.Character != this.Character3D || (!flipRight && !flipLeft))
        {
            return null;
        }
        PoseData dataPose = new PoseData();
        dataPose.FillFrom(currentPose3D, selectedBone, flipRight, flipLeft);
        return dataPose;
    }
    public bool ApplyPoseData(PoseData dataPose)
    {
        if (dataPose == null)
        {
            return false;
        }
        // The change is tried on a clone. If ApplyTo fails, nothing stored or shown is changed.
        Pose3D pose3D = this.CurrentPose3D.Clone();
        if (!dataPose.ApplyTo(pose3D, this.Character3D))
        {
            return false;
        }
        if (this.Project != null && this.Project.FramesCount > this.CurrentFrame && this.CurrentFrame >= 0)
        {
            // Cached bone matrices are cleared because they no longer fit the new pose. The frame
            // is then committed. Out of range, only the character's displayed pose changes.
            CurrentMocapFrame.KeyPose1 = pose3D;
            CurrentMocapFrame.BoneMatrices = null;
            CommitCurrentPose();
        }
        Character3D.CurrentPose = pose3D;
        return true;
    }
}
