/*
 * Prepares and runs the neural pose tracker for a motion capture session, and keeps the session's
 * scene in step with its project and its saves. InitializeDnnTracker checks the runtime through
 * TryApplyNvAR and a version test, then builds the pose tracker, tracking job, camera matrices and
 * board calibrator once and reuses them. TrackFrame, RunDnnTrackingRange, OnFrameChanged and
 * ApplyDnnTrackingToFrame call it before detecting poses and applying head, foot and hand results
 * to frames. Setting Project hooks the project's callbacks and pushes its options into the scene.
 * SaveProjectState copies scene state back into the project before saving it with an image
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using App.Views;
using brideRo;
using cytaRia;
using evveTix.MotionCapture;
using SharpDX.Toolkit.Graphics;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
    #region DNN tracker

    /// <summary>
    /// Returns true only when the runtime may be used, an install path was found and that path was
    /// added to the PATH variable. modelsDir stays null unless the install lookup succeeds. A
    /// missing install shows no message here; listeners are notified with a null version instead.
    /// </summary>
    public bool TryApplyNvAR(out string modelsDir)
    {
        modelsDir = null;

        if (!CanApplyNvAR)
        {
            MessageBox.Show(ResourceStrings4.GetString(-194621697), ResourceStrings4.GetString(-194621619), MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
        string modelsPath;
        if (!GpuSupport.TryFindInstallPath(out modelsPath, out modelsDir)) {

            RaiseNvArStatusChanged(null);
            return false;
        }

        try
        {
            GpuSupport.AddToPathVariable(modelsPath);
        }
        catch (Exception others)
        {
            MessageBox.Show(ResourceStrings4.GetString(-194623196) + Environment.NewLine + others.Message, ResourceStrings4.GetString(-194621619), MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates the bone index tables on first use, then builds the tracker objects. Returns true at
    /// once when both poseTracker and trackingJob already exist. Otherwise it runs the runtime
    /// checks again and rebuilds cameraMatrices and boardCalibrator, even if one of the two objects
    /// was already there.
    /// </summary>
    public bool InitializeDnnTracker()
    {
        //
        // Bones for orientation
        //
        if (headBoneIndices == null)
            headBoneIndices = new int[]
            {
                Character3D.Neck.GetDepth(),
                Character3D.Head.GetDepth(),
            };

        if (footBoneIndices == null)
            footBoneIndices = new int[]
            {
                Character3D.LFoot.GetDepth(),
                Character3D.LFoot.Children[0].GetDepth(),
                Character3D.RFoot.GetDepth(),
                Character3D.RFoot.Children[0].GetDepth(),
            };

        if (handBoneIndices == null)
            handBoneIndices = CollectHandBoneIndices();

        //
        // Neural network tracker.
        //
        if (poseTracker != null && trackingJob != null)
            return true;

        string modelsDir;
        if (!TryApplyNvAR(out modelsDir))
            return false;

        try {
            // Both the application's version and the legacy version are accepted. Any other
            // version is passed to the status listeners, and no tracker is created.
            if (TrackerBase.RuntimeVersion != GpuSupport.AppVersion
                && TrackerBase.RuntimeVersion != GpuSupport.LegacyVersion) {
                RaiseNvArStatusChanged(TrackerBase.RuntimeVersion);
                return false;
            }
            if (poseTracker == null)
                poseTracker = CreatePoseTracker(modelsDir);
            if (trackingJob == null)
                trackingJob = CreateTrackingResultSink();

            cameraMatrices = Project.GetCameras()
                .Select(o => DelegateCache.Instance.GetInverseTransform(o))
                .ToArray();

            boardCalibrator = BoardCalibrator.Create(Project);
        }
        catch (Exception ex) {
            MessageBox.Show(ResourceStrings4.GetString(-194623196) + Environment.NewLine + ex.Message, ResourceStrings4.GetString(-194621619), MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        return true;
    }

    public void AddNvArStatusChanged(EventHandler<VersionCheckEventArgs> handler)
    {
        // Lock-free subscribe: if another thread changes versionCheckHandlers between the read and
        // the swap, CompareExchange returns the newer value and the loop combines again, so no
        // concurrent change is lost.
        EventHandler<VersionCheckEventArgs> current = versionCheckHandlers;
        EventHandler<VersionCheckEventArgs> previous;
        do
        {
            previous = current;
            var combined = (EventHandler<VersionCheckEventArgs>)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref versionCheckHandlers, combined, previous);
        } while (current != previous);
    }

    public void RemoveNvArStatusChanged(EventHandler<VersionCheckEventArgs> handler)
    {
        // Same compare-and-swap loop as AddNvArStatusChanged, using Delegate.Remove.
        EventHandler<VersionCheckEventArgs> current = versionCheckHandlers;
        EventHandler<VersionCheckEventArgs> previous;
        do
        {
            previous = current;
            var remaining = (EventHandler<VersionCheckEventArgs>)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref versionCheckHandlers, remaining, previous);
        } while (current != previous);
    }

    private void RaiseNvArStatusChanged(Version newVersion)
    {
        // newVersion is null when the install path was not found, and holds the runtime version
        // when the version did not match.
        var args = new VersionCheckEventArgs(
            GpuSupport.AppVersion,
            newVersion,
            GpuSupport.GetProfileName(GpuSupport.GetBestTier(GpuCatalog.GetCompatibleAdapters())),
            IsEnvironmentCompatibleWithNvAR);
        versionCheckHandlers?.Invoke(this, args);

        // Read back after the handlers run, so a handler can change HideAIBasedFeatures through
        // the shared args object.
        HideAIBasedFeatures = args.HideAIBasedFeatures;
    }

    private PoseTrackerBase CreatePoseTracker(string modelsDir)
    {
        var options = new PoseTrackingOptions
        {
            ModelDir = modelsDir,
            HighQuality = false,
            UseCudaGraph = true,
            AutoResetAfterJunkOutput = true,
        };
        // Depth video gets its cameras from GetCameraList; other scenes use GetCameras.
        var cameras = Scene.IsDepthVideo ? Project.GetCameraList() : Project.GetCameras();
        var cameraParameters = cameras.Select(o => DelegateCache.Instance.ToCameraParameters(o)).ToArray();

        // The D3D11 tracker is used when the default adapter is in a dedicated tier, or when no
        // compatible adapter is. Only when another adapter is dedicated and the default is not
        // does the other tracker type get built.
        if (GpuSupport.IsDedicatedTier(GpuSupport.ClassifyGpu(GpuCatalog.GetDefaultAdapter()))
            || !GpuCatalog.GetCompatibleAdapters().Any(o => GpuSupport.IsDedicatedTier(GpuSupport.ClassifyGpu(o))))
        {
            return new PoseTrackerD3D11(options, cameraParameters);
        }
        else
        {
            return new PoseTracker(options, cameraParameters, 5);
        }
    }

    private TrackingJob CreateTrackingResultSink()
    {
        // PassCompleted is subscribed to both the tick and the completion of the job.
        var job = new TrackingJob(this);
        job.AddTicked(PassCompleted);
        job.AddCompleted(PassCompleted);
        return job;
    }

    /// <summary>
    /// Result order: LHand, RHand, then all LHand descendants, then all RHand descendants, each
    /// subtree in depth-first pre-order.
    /// </summary>
    private int[] CollectHandBoneIndices()
    {
        //
        // Bones to compute orientation: LHand, RHand, all their children.
        //
        List<int> list = new List<int>();
        list.Add(Character3D.LHand.GetDepth());
        list.Add(Character3D.RHand.GetDepth());

        CollectChildBones(list[0], list);
        CollectChildBones(list[1], list);

        return list.ToArray();
    }

    /// <summary>
    /// The value from GetDepth is used as an index into Character3D.Bones, so each recursion step
    /// goes one level down the subtree. The recursion stops at bones with no children.
    /// </summary>
    private void CollectChildBones(int boneIndex, List<int> indexList)
    {
        foreach (var bone in Character3D.Bones[boneIndex].Children)
        {
            indexList.Add(bone.GetDepth());
            CollectChildBones(bone.GetDepth(), indexList);
        }
    }

    /// <summary>
    /// Requires CanApplyNvAR plus at least one part whose mode is TrackDnn and that has a tracked
    /// side. This is the same test as the three Is*DnnTracked helpers taken together.
    /// </summary>
    public bool Dnn_IsRequiredOnTrackingPass
    {
        get
        {
            if (!CanApplyNvAR)
                return false;

            if (HeadTrackingMode == TrackingMode.TrackDnn && TrackHead ||
                FootTrackingMode == TrackingMode.TrackDnn && (TrackLeftLeg || TrackRightLeg) ||
                HandTrackingMode == TrackingMode.TrackDnn && (TrackLeftArm || TrackRightArm))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Returns true without initializing when neither a DNN pass nor AI auto recovery is enabled.
    /// </summary>
    private bool EnsureDnnReadyForPass()
    {
        if (Dnn_IsRequiredOnTrackingPass || AutoRecoverWithAI)
            return InitializeDnnTracker();

        return true;
    }

    internal void RunDnnTrackingRange(int startFrame, int lastFrame)
    {
        var context = new FrameRangeContext();
        context.viewer = this;
        context.firstFrame = startFrame;
        context.lastFrame = lastFrame;

        // An empty range, where the first frame is greater than the last, does nothing.
        if (!Dnn_IsRequiredOnTrackingPass || context.firstFrame > context.lastFrame)
            return;

        // The status window runs the context's dispatcher work first. After that, ReprocessRange
        // covers the same inclusive frame range.
        StatusWindow.ShowAndInvoke(new Action(context.RunOnDispatcher), ResourceStrings4.GetString(-194623115), false, true);
        ReprocessRange(context.firstFrame, context.lastFrame);
    }

    internal void ApplyDnnTrackingToFrame(int frameIndex)
    {
        // Poses are detected once per frame, and only when some part needs them. The apply steps
        // below then read those results in the order head, feet, hands.
        if (IsHeadDnnTracked() || IsFootDnnTracked() || IsHandDnnTracked())
        {
            DetectPoses(frameIndex, PoseRefreshMode.Default);
        }

        if (IsHeadDnnTracked())
        {
            ApplyHeadPose(frameIndex, false);
        }

        if (IsFootDnnTracked())
        {
            ApplyFeetPose(frameIndex, false, TrackLeftLeg, TrackRightLeg);
        }

        if (IsHandDnnTracked())
        {
            ApplyHandsPose(frameIndex, false, TrackLeftArm, TrackRightArm);
        }
    }

    private bool IsHeadDnnTracked()
    {
        return HeadTrackingMode == TrackingMode.TrackDnn
            && TrackHead;
    }

    private bool IsFootDnnTracked()
    {
        return FootTrackingMode == TrackingMode.TrackDnn
            && (TrackLeftLeg || TrackRightLeg);
    }

    private bool IsHandDnnTracked()
    {
        return HandTrackingMode == TrackingMode.TrackDnn
            && (TrackLeftArm || TrackRightArm);
    }

    /// <summary>
    /// Tracks only the frame now shown. It does nothing unless a DNN pass is required and
    /// initialization succeeds.
    /// </summary>
    private void OnFrameChanged(object sender, EventArgs e)
    {
        if (Dnn_IsRequiredOnTrackingPass is false)
            return;
        if (InitializeDnnTracker() is false)
            return;
        ApplyDnnTrackingToFrame(CurrentFrame);
    }

    /// <summary>
    /// The tracking pass that TrackFrame runs: the tracker over the frames (the primary pass) or the
    /// offline segmentation pass (the secondary one). The values are the automation's mode numbers.
    /// </summary>
    public enum TrackingRequestKind
    {
        /// <summary>
        /// Primary and Secondary are aliases with the same values, so the switch in TrackFrame
        /// handles them through the Tracker and SegmentationOffline cases.
        /// </summary>
        Tracker = 1,
        Primary = Tracker,
        SegmentationOffline = 2,
        Secondary = SegmentationOffline,
    }

    /// <summary>
    /// Order: stop any running tracking, check calibration, resolve the frame range, then
    /// initialize the DNN tracker. All of this runs before the request kind is checked, so an
    /// unsupported kind throws only after these steps.
    /// </summary>
    public void TrackFrame(TrackingRequestKind requestKind, bool trackCurrentFrame)
    {
        if (!CanTrack())
            return;

        StopTracking();

        int startFrame, lastFrame;
        Stopwatch stopwatch;

        var options = Scene.TrackingOptions;
        if (!options.Calibration.IsValid())
        {
            ShowTrackingError();
            return;
        }

        GetRegionFrames(trackCurrentFrame, out startFrame, out lastFrame);

        if (!InitializeDnnTracker())
            return;

        switch (requestKind)
        {
            case TrackingRequestKind.Tracker:
                int missingFrame;
                // A false result means some frame in the range has no pose. Its number is shown in
                // the error, and nothing is tracked.
                if (!JitterRemover.FindFirstMissingPose(this, startFrame, lastFrame, out missingFrame)) {
                    MessageDialog.ShowError(ownerWindow, ResourceStrings4.GetString(-194552319), string.Format(ResourceStrings4.GetString(-194623088), missingFrame));
                    break;
                }

                if (AreFramesClear(startFrame, lastFrame))
                {
                    stopwatch = new Stopwatch();
                    stopwatch.Start();
                    RunDnnTrackingRange(startFrame, lastFrame);
                    // Leaves the view on the last frame when tracking from the current frame, and
                    // on the first frame otherwise.
                    CurrentFrame = trackCurrentFrame ? lastFrame : startFrame;
                    stopwatch.Stop();

                    var args = new FramesPerSecondEventArgs();
                    // The count is the difference lastFrame - startFrame. For frames 10 to 19 that
                    // gives 9.
                    args.SetFrameCount(lastFrame - startFrame);
                    args.SetElapsed(stopwatch.Elapsed);
                    DelegateHelper.RaiseEvent(this, PassCompleted, args);

                    ApplyFilterPasses();
                    break;
                }

                // When AreFramesClear returns false, the range is handed to SequencePlayback
                // instead of being tracked directly.
                new SequencePlayback(this, trackCurrentFrame).ActivateSequence();
                break;
            case TrackingRequestKind.SegmentationOffline:
                new DeferredTrackingTask(this, trackCurrentFrame).ApplyTracker();
                break;
            default:
                throw new NotSupportedException();
        }
    }

    private void ReloadTrackingState()
    {
        ReleaseResources();
    }

    #endregion DNN tracker

    #region Project

    /// <summary>
    /// Assigning the same project does nothing. The old project's four callbacks are cleared before
    /// the new one's are set, so only the current project calls back into this session. Undo
    /// history resets on every real change. The character selection and scene sync happen only for
    /// a non-null project.
    /// </summary>
    public MotionProject Project {
        get { return project; }
        private set {
            if (project == value) return;
            if (project != null)
            {
                project.CameraSwitchingInProgress = null;
                project.CameraSwitchingFinished = null;
                project.LeftMoved = null;
                project.RightMoved = null;
            }

            if (value != null)
            {
                value.CameraSwitchingInProgress = sceneCallbacks.Pause;
                value.CameraSwitchingFinished = sceneCallbacks.Resume;
                value.LeftMoved = OnRegionBeginChanged;
                value.RightMoved = OnRegionEndChanged;
            }

            project = value;
            undoHistory.Reset();

            if (project != null)
            {
                SelectedCharacterIndex = 0;
                SyncSceneFromProject();
            }
        }
    }

    /// <summary>
    /// Returns MissingProject while no project is set.
    /// </summary>
    public SessionViewPolicy ProjectDescriptor => Project == null ? SessionViewPolicy.MissingProject : Project.ProjectDescriptor;

    public void AddProjectChanged(EventHandler handler)
    {
        EventHandler current = changeHandlers;
        EventHandler previous;
        do
        {
            previous = current;
            var combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref changeHandlers, combined, previous);
        } while (current != previous);
    }

    public void RemoveProjectChanged(EventHandler handler)
    {
        EventHandler current = changeHandlers;
        EventHandler previous;
        do
        {
            previous = current;
            var remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref changeHandlers, remaining, previous);
        } while (current != previous);
    }

    /// <summary>
    /// The main view starts on the project's representative camera, when it has one.
    /// </summary>
    private void SetupMainViewCamera()
    {
        // Out-of-range indexes, including negatives, leave the camera selection unchanged.
        if (project.currentMarkerIndex >= 0 && project.currentMarkerIndex < scene.Cameras.Count)
            SelectCamera(project.currentMarkerIndex);
    }

    /// <summary>
    /// Raises change notifications for bound property names and copies the project's options onto
    /// the scene. It turns on every body part track flag, chooses the main camera, sets the
    /// background, clears the board calibration statistics and ends by showing the about dialog.
    /// Foot and head tracking are enabled on the scene only for the plain Track mode, not TrackDnn.
    /// </summary>
    private void SyncSceneFromProject()
    {
        var options = Project.GetOptions();

        RaisePropertiesChanged(
            -194623442, -194623428, -194623410, -194623405, -194623376, -194623329,
            -194623321, -194623281, -194623269, -194623264, -194623243, -194622719,
            -194622703, -194622684, -194622668, -194622649, -194622634, -194622600,
            -194622584, -194622573, -194529134, -194529117, -194622535, -194622526,
            -194622487, -194622474, -194622947);

        // A level of detail above zero selects the cost function option; zero or less clears it.
        scene.CostFunctionOptions.SetSelected(options.LevelOfDetail > 0);
        scene.CharacterArrayVisualizer.LevelOfDetail = options.LevelOfDetail;

        RaisePropertiesChanged(-194622941);
        scene.FootTrackingEnabled = options.FootTrackingMode == TrackingMode.Track;
        RaisePropertiesChanged(-194622312);
        scene.GroundCollisionsEnabled = !options.GroundCollisionsDisabled;
        RaisePropertiesChanged(-194622921);
        scene.ShoulderTrackingEnabled = options.ShoulderTrackingEnabled;
        RaisePropertiesChanged(-194622891);
        scene.SpineFlexibility = options.SpineFlexibility;
        RaisePropertiesChanged(-194622861);
        scene.HeadTrackingEnabled = options.HeadTrackingMode == TrackingMode.Track;
        RaisePropertiesChanged(-194622338);
        scene.UseOldTrackingAlgorithm = options.UseOldTrackingAlgorithm;
        RaisePropertiesChanged(-194622822);
        scene.UseGaussianCostForTracking = options.UseGaussianCostForTracking;
        RaisePropertiesChanged(-194622792, -194622759, -194622439, -194622403, -194622369);
        scene.JointLimitsType = options.JointLimitsType;
        RaisePropertiesChanged(-194622725);
        scene.PredictionType = options.PredictionType;
        RaisePropertiesChanged(-194624255, -194638326, -194624234, -194624184, -194624152);

        scene.TrackTorso = true;
        RaisePropertiesChanged(-194624144);
        scene.TrackHead = true;
        RaisePropertiesChanged(-194624127);
        scene.TrackLeftArm = true;
        RaisePropertiesChanged(-194624111);
        scene.TrackRightArm = true;
        RaisePropertiesChanged(-194624092);
        scene.TrackLeftLeg = true;
        RaisePropertiesChanged(-194624056);
        scene.TrackRightLeg = true;
        RaisePropertiesChanged(-194624037);

        SetupMainViewCamera();

        scene.ViewportBackgroundColor = options.ViewportBackgroundColor;

        KinectBoardCalibrationStatistics = CalibrationSummary.Empty;

        ShowAboutDialog();
    }

    /// <summary>
    /// Each id is turned into a property name through ResourceStrings4 before the change is raised,
    /// in the order given.
    /// </summary>
    private void RaisePropertiesChanged(params int[] propertyNameIds)
    {
        foreach (int nameId in propertyNameIds)
            RaisePropertyChanged(ResourceStrings4.GetString(nameId));
    }

    #endregion Project

    #region Auto save

    /// <summary>
    /// Backed by the isInitialized field. While it is true, AutoSaveProject returns without saving.
    /// </summary>
    public bool SupressAutoSave
    {
        get { return isInitialized; }
        set { isInitialized = value; }
    }

    /// <summary>
    /// Forwards this session and the name to the invoker from ResourceLoader, which picks its
    /// target by the string key.
    /// </summary>
    public void NotifyNamedChange(string name)
    {
        ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "p9qE=Yd(M'", new object[] { this, name });
    }

    private void ValidateProjectExtension(string fileName)
    {
        // A missing or default format throws InvalidOperationException. A file name whose
        // extension does not match the format throws ApplicationException, naming the expected
        // extension and the file.
        ProjectFileType currentFormat = Project.GetProjectFormat();
        if (currentFormat == null || currentFormat.IsDefault()) {
            throw new InvalidOperationException(LocalizedStrings3.GetResourceText9());
        }

        if (currentFormat.IsMatchingExtension(fileName) is false) {
            throw new ApplicationException(string.Format(LocalizedStrings3.GetResourceText10(), currentFormat.Extension, Path.GetFileName(fileName)));
        }
    }

    public bool QueryExternalState()
    {
        // The result is unboxed to bool, so any other result type throws an InvalidCastException.
        return (bool)ResourceLoader.GetInvoker().Evaluate(ResourceLoader.GetResourceStream(), "", new object[] { this });
    }

    public void NotifyFlagChanged(bool value)
    {
        ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "ZF@9OYd(J:", new object[] { this, value });
    }

    private void OnActorPropertiesChanged()
    {
        // Notifies listeners first, then reapplies all project options to the scene through
        // SyncSceneFromProject.
        ActorProperties.OnChanged();
        SyncSceneFromProject();
    }

    /// <summary>
    /// Saves under projectLock so concurrent saves do not interleave. Any exception from the save
    /// is caught and discarded, so the caller always returns normally.
    /// </summary>
    public void AutoSaveProject()
    {
        if (SupressAutoSave)
            return;

        try
        {
            lock (projectLock)
            {
                SaveProjectState(false);
            }
        }
        catch (Exception)
        {
        }
    }

    private void SaveProjectState(bool keepFilter)
    {
        // Scene state is written into the project before it is saved: cameras, gyro sensor
        // headers, each character's active appearance and the background color.
        Project.SetCameras(scene.Cameras);

        Project.SetGyroSensors(
            scene.GyroSensors.Select(o => o.Header)
            .ToArray());

        // Character i of the project is paired with visualizer i, and each gets a clone of the
        // active appearance.
        for (int i = 0; i < Project.GetCharacters().Length; i++)
            Project.GetCharacters()[i].Appearance = scene.CharacterArrayVisualizer[i].Skin.GetActiveAppearance().Clone();

        Project.GetOptions().ViewportBackgroundColor = scene.ViewportBackgroundColor;

        byte[] data = scene.CaptureImage(ImageFileType.Jpg);
        // The save is registered in undo history only when SaveWithPreview returns true and the
        // session is not live.
        if (Project.SaveWithPreview(data, keepFilter) && !ProjectDescriptor.IsLiveSession)
        {
            undoHistory.RegisterSaved(this);
        }
    }

    /// <summary>
    /// Backed by the isRefreshing field.
    /// </summary>
    public bool SupressAutoPlay
    {
        get { return isRefreshing; }
        set { isRefreshing = value; }
    }

    /// <summary>
    /// Forwards this session, the name and the callbacks to the ResourceLoader invoker under its
    /// string key.
    /// </summary>
    public void NotifyCharacterEvent(string name, ISessionCallbacks callbacks)
    {
        ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "B=>7XYd(M2", new object[] { this, name, callbacks });
    }

    /// <summary>
    /// Forwards this session, the project, the callbacks and the flag to the ResourceLoader invoker
    /// under its string key.
    /// </summary>
    private void NotifyProjectEvent(MotionProject project, ISessionCallbacks callbacks, bool flag)
    {
        ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "=gkcJYd(Ls", new object[] { this, project, callbacks, flag });
    }

    #endregion Auto save
}
