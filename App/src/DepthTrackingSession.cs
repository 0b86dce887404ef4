/*
 * Runs a live or recorded depth-tracking loop on the WPF dispatcher. A frame source is checked
 * against the scene cameras, the cameras are configured and a GPU sample buffer is sized; OnStart
 * then builds the filter components, appends a T-pose frame and queues Run. Run takes a frame,
 * keeps depth samples near the tracked character (or all of them once tracking is lost), detects a
 * starting pose and queues ProcessIdleLoop. ProcessIdleLoop steps the particle filter in slices of
 * up to 0.2 s, stores and smooths the resolved pose, appends the next frame and advances the frame
 * index. Dispatcher priority switches between SystemIdle and Normal on clock thresholds.
 */
using System.Linq;

internal sealed class DepthTrackingSession : TimedProcess, System.IDisposable {
    private bool isPlayback;
    private IFrameReader frameSource;
    private FrameRateSampler frameRateSampler;
    private PoseEstimator poseEstimator;
    private int processedFrames;
    private DepthTrackingSession.GpuSampleBuffer sampleBuffer;
    private readonly System.Diagnostics.Stopwatch poseTimer = new System.Diagnostics.Stopwatch();
    /// <summary>
    /// Holds the pose applied during the current Run call; it is cleared at the start of every call
    /// and set by ApplyDetectedPose.
    /// </summary>
    private evveTix.CharacterAnimation.Pose3D lastDetectedPose;
    /// <summary>
    /// Counts estimator results with a non-null pose for distinct result frames; the pose is
    /// applied when the count reaches 2.
    /// </summary>
    private int detectionConfirmations;
    /// <summary>
    /// Starts at -1 so the first estimator result of any frame number counts as new.
    /// </summary>
    private int lastResultFrame = -1;
    /// <summary>
    /// Holds processedFrames at the moment of the last submission to the estimator.
    /// </summary>
    private int lastSubmittedFrame = -1;
    protected SessionSnapshot sceneBinder;
    protected ParticleSimulator filterPipeline;
    protected System.TimeSpan NormalPriorityThreshold;
    protected System.TimeSpan IdlePriorityThreshold;
    protected System.Diagnostics.Stopwatch priorityClock;
    protected System.Windows.Threading.DispatcherPriority currentPriority;
    protected System.TimeSpan IdleLoopBudget;
    protected System.Diagnostics.Stopwatch idleLoopClock;
    protected System.Action idleLoopAction;
    /// <summary>
    /// Stays at int.MinValue until PrepareRun sets it to 0; AppendPose lowers it when old frames
    /// are trimmed.
    /// </summary>
    protected int currentFrameIndex = -2147483648;
    private CharacterSetupState characterSetup;
    private SwitchableStage stageSwitch;
    /// <summary>
    /// Earliest frame before the start whose poses ResetFilter found to be continuous; PublishPose
    /// enables prediction once the index is more than 3 frames past it.
    /// </summary>
    private int firstContinuousFrame;
    private evveTix.CharacterAnimation.Pose3D previousSmoothedPose;
    private int startFrame;
    private PoseSmoother poseSmoother;
    private int filterPasses = 1;
    /// <summary>
    /// Scores are negative; ResolvePose accepts only scores within [minAcceptedScore,
    /// maxAcceptedScore]. ConfigureCameras replaces these defaults according to the sensor model.
    /// </summary>
    private float maxAcceptedScore = -0.01f;
    private float minAcceptedScore = -0.2f;
    private bool trackingLost;
    private readonly cytaRia.SmoothVelocityCalculator fpsCalculator = new cytaRia.SmoothVelocityCalculator(0.05, 100, 10);
    public DepthTrackingSession(MotionCaptureSession session) : base(session, true) {
    }
    /// <summary>
    /// Replays frames from a file: playback frames are transformed to world space in Run, and a
    /// failed read stops the session without a message box.
    /// </summary>
    public void LoadRecording(string path) {
        System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open);
        frameSource = new FrameStreamReader(stream, 10d);
        isPlayback = true;
        InitializeSource();
    }
    /// <summary>
    /// Uses a live reader; live frames are used as delivered, and a failed read shows an error box.
    /// </summary>
    public void SetDepthSource(IFrameReader reader) {
        isPlayback = false;
        frameSource = reader;
        InitializeSource();
    }
    /// <summary>
    /// Must run before OnStart, because OnStart and CreateComponents use the sampleBuffer created
    /// here. The scene's camera count must equal info.GetFirstIndex(), or an ArgumentException is
    /// thrown before any scene state changes.
    /// </summary>
    private void InitializeSource() {
        SessionInfo info = frameSource.GetData().Clone();
        if (context.Scene.Cameras.Count != info.GetFirstIndex()) {
            throw new System.ArgumentException(ResourceStrings4.GetString(-194609683));
        }
        context.DispatchAnimationSource(info);
        ConfigureCameras(info);
        evveTix.Optics.Camera camera = context.Scene.Cameras[context.Scene.CurrentCameraIndex];
        // The visualizer and the sample buffer use 8 components when the cost-function option is
        // selected and 4 otherwise.
        int componentCount = context.Scene.CostFunctionOptions.IsSelected() ? 8 : 4;
        context.Scene.ClusteredDepthObjectsVisualizer.RenderCached(camera.ResolutionWidth, camera.ResolutionHeight, context.Scene.Cameras, componentCount);
        context.Project.InitializeLive(info);
        // Capacity comes from the visualizer's bone count, and the per-camera offset table is
        // sized from the same camera count that was checked above.
        sampleBuffer = new DepthTrackingSession.GpuSampleBuffer(context.Scene.ContentManagers[0], context.Scene.ClusteredDepthObjectsVisualizer.GetBoneCount(), info.GetFirstIndex(), componentCount);
    }
    /// <summary>
    /// The order matters. CreateComponents builds sceneBinder, stageSwitch and filterPipeline,
    /// which RefreshSceneBinding and PrepareRun then use. The T-pose frame is appended before the
    /// loop starts, and ResetMetrics zeroes processedFrames.
    /// </summary>
    protected override void OnStart() {
        CreateComponents(context);
        AddInitialPose();
        RefreshSceneBinding();
        frameRateSampler = new FrameRateSampler(frameSource, isPlayback);
        poseEstimator = new PoseEstimator(sampleBuffer.GetCapacity(), context.Scene.Cameras, context.Character3D.Height, context.Character3D.TPose);
        PrepareRun();
        Initialize();
        poseTimer.Restart();
        ResetMetrics();
    }
    /// <summary>
    /// With one camera, it takes resolution and field of view from the calibration. With several,
    /// each calibration must match the existing camera exactly in resolution and within 0.01
    /// degrees in field of view, otherwise an ArgumentException is thrown.
    /// </summary>
    private void ConfigureCameras(SessionInfo info) {
        bool singleCamera = context.Scene.Cameras.Count == 1;
        for (var i = 0; i < context.Scene.Cameras.Count; i++) {
            var camera = context.Scene.Cameras[i];
            var calibration = info.GetSegments()[i];
            camera.ModelName = calibration.GetLabel();
            if (singleCamera) {
                camera.Position = SharpDX.Vector3.Zero;
                camera.Rotation = SharpDX.Quaternion.Identity;
                camera.ResolutionWidth = calibration.GetWidth();
                camera.ResolutionHeight = calibration.GetHeight();
                // The field of view is copied only when both values are present; otherwise the
                // camera keeps its previous angles.
                if (calibration.GetHorizontalOffset() != null && calibration.GetVerticalOffset() != null) {
                    camera.HorizontalFieldOfViewInDegrees = (float)calibration.GetHorizontalOffset().Value;
                    camera.VerticalFieldOfViewInDegrees = (float)calibration.GetVerticalOffset().Value;
                }
            } else {
                if (camera.ResolutionHeight != calibration.GetHeight() || camera.ResolutionWidth != calibration.GetWidth()) {
                    throw new System.ArgumentException(ResourceStrings4.GetString(-194610101));
                }
                if (calibration.GetHorizontalOffset() == null || calibration.GetVerticalOffset() == null || !AreClose(camera.HorizontalFieldOfViewInDegrees, calibration.GetHorizontalOffset().Value, 0.01) || !AreClose(camera.VerticalFieldOfViewInDegrees, calibration.GetVerticalOffset().Value, 0.01)) {
                    throw new System.ArgumentException(ResourceStrings4.GetString(-194610002));
                }
            }
        }
        // Approximations from the blocks are passed only when info.IsActive(); there is always one
        // depth table per segment.
        context.Scene.SetCalibrationTables(info.IsActive() ? info.GetBlocks().Select((block) => block.GetApproximation()).ToArray() : null, info.GetSegments().Select((segment) => segment.GetDepthTable()).ToArray(), null);
        // The accepted score window depends on the first project camera's sensor model: [-0.2,
        // -0.0025] for the matched model and [-1.0, -0.005] for others.
        if (context.Project.GetCameras()[0].SpecDepthSensorModel == velveMex.SpecDepthSensorModel.AzureKinect) {
            maxAcceptedScore = -0.0025f;
            minAcceptedScore = -0.2f;
        } else {
            maxAcceptedScore = -0.005f;
            minAcceptedScore = -1.0f;
        }
        // A single camera is aligned to its segment's ground plane, and then only X and Z are
        // replaced, so the height found by the alignment is kept.
        if (singleCamera) {
            var currentCamera = context.Scene.Cameras[context.Scene.CurrentCameraIndex];
            CalibrationTask.AlignSingleCamera(info.GetSegments()[context.Scene.CurrentCameraIndex].GetGroundPlane(), context, 0);
            var position = Scene2.GetCameraPosition(context.Scene.IsDepthVideo);
            currentCamera.Position = new SharpDX.Vector3(position.X, currentCamera.Position.Y, position.Z);
        }
        context.SelectCamera(context.Scene.CurrentCameraIndex);
    }
    /// <summary>
    /// The comparison is inclusive and ignores the tolerance's sign: AreClose(60.005, 60.0, 0.01)
    /// gives |0.005| &lt;= 0.01, which is true.
    /// </summary>
    private static bool AreClose(double first, double second, double tolerance) {
        return System.Math.Abs(first - second) <= System.Math.Abs(tolerance);
    }
    protected override void Run() {
        if (!IsActive()) {
            return;
        }
        // A null or invalid frame ends the session through Stop; only a live source reports the
        // failure in a message box.
        var frame = frameRateSampler.TakeFrame();
        lastDetectedPose = null;
        if (frame != null) {
            if (!frame.IsValid) {
                Stop();
                if (!isPlayback) {
                    System.Windows.MessageBox.Show(context.MainWindow, ResourceStrings4.GetString(-194609404), ResourceStrings4.GetString(-194624824), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
            } else {
                context.Project.GetCharacters()[0].AddFrameTimeSpans(frame.timestamps);
                if (isPlayback) {
                    // Playback samples are stored in camera space and are moved into world space
                    // here, in place.
                    TransformToWorld(frame, context.Scene.Cameras);
                }
                PoseEstimator.ComputeSearchRange(context.Scene.Cameras[0], context.Character3D.Height, out float nearDepth, out float farDepth);
                // After a loss, every sample is kept so the filter can find the character again;
                // otherwise only samples inside a sphere around the selected character's centre
                // are kept.
                if (trackingLost) {
                    sampleBuffer.CollectSamples(frame, sample => true);
                } else {
                    var center = CameraOverlayRenderer2.ComputeCenterPosition(sceneBinder.GetSelectedCharacter(), sceneBinder.GetSelectedPose());
                    // The radius (center.W) is squared so the test avoids a square root. With W =
                    // 1.5 the limit is 2.25, so a point 1.4 away (1.96) is kept and one 1.6 away
                    // (2.56) is dropped.
                    var radiusSquared = center.W * center.W;
                    sampleBuffer.CollectSamples(frame, sample => IsWithinRadius(ref center, radiusSquared, ref sample));
                }
                // The visualizer receives the shared Vector4 view of the collected samples, their
                // total and the per-camera offsets.
                context.Scene.ClusteredDepthObjectsVisualizer.UpdateInstances(sampleBuffer.GetSampleStore().Vectors, (uint)sampleBuffer.GetSampleTotal(), sampleBuffer.GetIndices());
                // The skeleton is read from camera 0 with segment 0's skeleton model.
                var skeletonFrame = frame.ReadFrame(0, frameSource.GetData().GetSegments()[0].GetSkeletonModel());
                // When a body is present, the T-pose has to be held. The first candidate frame
                // restarts poseTimer, and a later candidate frame after more than 0.5 s applies
                // the pose and stops the timer. A non-candidate frame stops the timer and cancels
                // the hold.
                if (skeletonFrame != null && skeletonFrame.Bodies.Length > 0 && skeletonFrame.Bodies[0] != null) {
                    var tPoseData = zalleLixSkeletonModels.Kinect2.K2TrackingCalc.GetActorTPoseData(skeletonFrame.Bodies[0]);
                    if (tPoseData.IsTPoseCandidate) {
                        if (poseTimer.IsRunning) {
                            if (poseTimer.Elapsed.TotalSeconds > 0.5) {
                                ApplyDetectedPose(context.GetPoseFromSkeleton(context.SelectedCharacterIndex, skeletonFrame, true));
                                poseTimer.Stop();
                            }
                        } else {
                            poseTimer.Restart();
                        }
                    } else {
                        poseTimer.Stop();
                    }
                } else {
                    // Without a skeleton, the asynchronous estimator is used instead. For example,
                    // non-null results tagged 5 and then 9 raise the count to 2, so the pose is
                    // applied and the count resets.
                    var estimatedPose = poseEstimator.GetLatestPose(out PrincipalAxes.AxisFit firstAxis, out PrincipalAxes.AxisFit secondAxis, out PrincipalAxes.AxisFit thirdAxis, out int resultFrame);
                    if (estimatedPose != null) {
                        if (lastResultFrame != resultFrame) {
                            detectionConfirmations++;
                            lastResultFrame = resultFrame;
                        }
                        if (detectionConfirmations == 2) {
                            ApplyDetectedPose(estimatedPose);
                            detectionConfirmations = 0;
                        }
                    } else if (lastSubmittedFrame == resultFrame) {
                        detectionConfirmations = 0;
                    }
                    // poseTimer also throttles estimator submissions to at most one every 0.33 s
                    // while it runs; a stopped timer lets the next frame through at once.
                    if (!poseTimer.IsRunning || poseTimer.Elapsed.TotalSeconds > 0.33) {
                        lastSubmittedFrame = processedFrames;
                        poseEstimator.Submit(frame, currentFrameIndex);
                        poseTimer.Restart();
                    }
                }
                // This queues a filter generation and then ProcessIdleLoop, so the filter work
                // runs in later dispatcher slices after this frame is drawn.
                SubmitGeneration();
                ScheduleNextTick();
                context.Scene.DrawAndPresent();
                processedFrames++;
            }
        } else {
            Stop();
            if (!isPlayback) {
                System.Windows.MessageBox.Show(context.MainWindow, ResourceStrings4.GetString(-194609404), ResourceStrings4.GetString(-194624824), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }
    }
    /// <summary>
    /// Both key poses receive separate clones. KeyPose3 is cleared, and the smoothing history is
    /// dropped so SmoothPose does not blend from the pose that came before the detection.
    /// </summary>
    private void ApplyDetectedPose(evveTix.CharacterAnimation.Pose3D pose) {
        lastDetectedPose = pose;
        var characterIndex = context.SelectedCharacterIndex;
        context.CharacterMocaps[characterIndex].GetFrames()[context.CurrentFrame].KeyPose2 = pose.Clone();
        context.CharacterMocaps[characterIndex].GetFrames()[context.CurrentFrame].KeyPose1 = pose.Clone();
        context.CharacterMocaps[characterIndex].GetFrames()[context.CurrentFrame].KeyPose3 = null;
        previousSmoothedPose = null;
    }
    protected override int GetItemCount() {
        return processedFrames;
    }
    /// <summary>
    /// The priority is read through GetDispatcherPriority, which can also switch the current
    /// priority as a side effect.
    /// </summary>
    public override void Initialize() {
        var priority = GetDispatcherPriority();
        context.Dispatcher.BeginInvoke(priority, runAction);
    }
    /// <summary>
    /// Stops the sampler and the estimator before the base stop; OnStarted then tears down project
    /// and scene state and releases the frame source.
    /// </summary>
    public override void Stop() {
        frameRateSampler.Stop();
        poseEstimator.Stop();
        base.Stop();
        OnStarted();
    }
    /// <summary>
    /// Zeroes the visualizer's instance count and returns every character to the T-pose. It
    /// disposes the frame source, so a new source must be set before another run.
    /// </summary>
    private void ResetScene() {
        context.Scene.ClusteredDepthObjectsVisualizer.UpdateInstances(sampleBuffer.GetSampleStore().Vectors, 0, sampleBuffer.GetIndices());
        for (var i = 0; i < context.CharacterCount; i++) {
            var character = context.GetCharacter3D(i);
            character.CurrentPose = context.Character3D.TPose.Clone();
            context.CharacterMocaps[i].GetFrames()[context.CurrentFrame].KeyPose1 = character.CurrentPose.Clone();
        }
        context.RefreshView();
        context.Scene.DrawAndPresent();
        cytaRia.DisposableHelper.SafeDispose(frameSource);
        HideLiveStatus();
    }
    /// <summary>
    /// Each camera's chunk is transformed in place with that camera's Transform; chunk i is paired
    /// with camera i.
    /// </summary>
    private static void TransformToWorld(SkeletonFrameBuffer frame, System.Collections.Generic.IReadOnlyList<evveTix.Optics.Camera> cameras) {
        for (var i = 0; i < cameras.Count; i++) {
            var chunk = frame.kinectFrames[i];
            var transform = cameras[i].Transform;
            chunk.Data.Skip(chunk.Start).Take(chunk.Length()).Select(sample => System.Math.Abs(sample.Z)).Min();
            // Each iteration writes only its own element; the transform is copied into a local
            // variable and passed by reference to every iteration.
            System.Threading.Tasks.Parallel.For(chunk.Start, chunk.End, index => TransformPoint(ref chunk.Data[index], ref transform));
        }
    }
    /// <summary>
    /// Uses the row-vector convention of SharpDX (point times matrix), with the translation taken
    /// from M41 to M43; W is left unchanged.
    /// </summary>
    private static void TransformPoint(ref FloatQuad point, ref SharpDX.Matrix matrix) {
        float x = matrix.M11 * point.X + matrix.M21 * point.Y + matrix.M31 * point.Z + matrix.M41;
        float y = matrix.M12 * point.X + matrix.M22 * point.Y + matrix.M32 * point.Z + matrix.M42;
        float z = matrix.M13 * point.X + matrix.M23 * point.Y + matrix.M33 * point.Z + matrix.M43;
        // X, Y and Z are assigned only after all three are computed, because each formula reads
        // the original X, Y and Z.
        point.X = x;
        point.Y = y;
        point.Z = z;
    }
    /// <summary>
    /// Requires sampleBuffer from InitializeSource, since SwitchableStage receives it. Priority
    /// starts at SystemIdle; it moves to Normal after 0.01 s and back after 0.03 s, and each filter
    /// slice gets 0.2 s.
    /// </summary>
    private void CreateComponents(MotionCaptureSession session) {
        sceneBinder = new SessionSnapshot(session.Scene);
        IdlePriorityThreshold = System.TimeSpan.FromSeconds(0.03);
        NormalPriorityThreshold = System.TimeSpan.FromSeconds(0.01);
        currentPriority = System.Windows.Threading.DispatcherPriority.SystemIdle;
        priorityClock = new System.Diagnostics.Stopwatch();
        idleLoopClock = new System.Diagnostics.Stopwatch();
        IdleLoopBudget = System.TimeSpan.FromSeconds(0.2);
        idleLoopAction = ProcessIdleLoop;
        characterSetup = new CharacterSetupState(session.Scene.ContentManagers[0]) {
            setup = sceneBinder
        };
        stageSwitch = new SwitchableStage(session.Scene.ContentManagers[0], sceneBinder, characterSetup.GetOutputCount(), true, sampleBuffer);
        poseSmoother = new PoseSmoother(session);
        filterPipeline = new ParticleSimulator(session.Scene.ContentManagers[0], characterSetup.GetOutputCount(), 39, null);
    }
    public void RefreshSceneBinding() {
        sceneBinder.LoadFromSession(context.Scene);
        stageSwitch.Attach(sceneBinder);
    }
    /// <summary>
    /// Each call runs OnStart, so all components are rebuilt. OnFramesPerSecond is registered so
    /// that a completed event redraws the scene.
    /// </summary>
    public override void Flush() {
        base.Flush();
        OnStart();
        SetRunning(true);
        SetPaused(false);
        AddCompleted(OnFramesPerSecond);
    }
    /// <summary>
    /// Must follow CreateComponents, because ResetFilter uses filterPipeline and characterSetup.
    /// currentFrameIndex is set to 0 only after ResetFilter has set context.CurrentFrame to 0.
    /// </summary>
    protected void PrepareRun() {
        ResetFilter();
        priorityClock.Start();
        context.Evaluations = 0;
        context.EvaluationsPerSecond = 0;
        context.SuppressPropertyChangedForTracking = true;
        currentFrameIndex = 0;
    }
    /// <summary>
    /// Runs as the teardown from Stop and from TryAdvanceFrame on pause. It stops the priority
    /// clock, ends motion transfer and restores property-change notifications before ResetScene.
    /// </summary>
    protected override void OnStarted() {
        context.ResetProjectState();
        priorityClock.Stop();
        context.Character3D.PoseToShow = null;
        context.FinishMotionTransfer();
        context.Scene.DrawAndPresent();
        context.SuppressPropertyChangedForTracking = false;
        ResetScene();
    }
    protected void ScheduleNextTick() {
        context.Dispatcher.BeginInvoke(GetDispatcherPriority(), idleLoopAction);
    }
    /// <summary>
    /// Steps the filter until it is ready, the session is paused or the 0.2 s budget runs out. The
    /// elapsed time is checked after each step, so one step can overrun the budget. An unfinished
    /// filter re-queues this method, which lets the dispatcher handle other work in between. A
    /// filter that needs 0.5 s therefore spans about three slices.
    /// </summary>
    protected void ProcessIdleLoop() {
        if (!IsPaused()) {
            idleLoopClock.Start();
            System.TimeSpan elapsed = System.TimeSpan.Zero;
            do {
                filterPipeline.Clear();
                elapsed = idleLoopClock.Elapsed;
                if (filterPipeline.IsReady()) {
                    break;
                }
            } while (!IsPaused() && elapsed < IdleLoopBudget);
        }
        idleLoopClock.Reset();
        // A filter result is applied only when it finished without a pause, but a pause still
        // completes the frame so that TryAdvanceFrame can tear down.
        if (filterPipeline.IsReady() && !IsPaused()) {
            ApplyFilterResult();
        }
        if (filterPipeline.IsReady() || IsPaused()) {
            CompleteFrame();
        } else {
            ScheduleNextTick();
        }
    }
    /// <summary>
    /// If the score lies outside the accepted window, the stored KeyPose2 is reused; NaN or
    /// infinite rotations are then reset before storing.
    /// </summary>
    protected void ApplyFilterResult() {
        var poseStore = context.CharacterMocaps[sceneBinder.SelectedCharacterIndex].CurrentFrameData();
        var pose = ResolvePose(out float score);
        if (pose == null) {
            pose = poseStore.KeyPose2.Clone();
        }
        SanitizeRotations(pose);
        StoreCharacterPose(poseStore, pose);
    }
    /// <summary>
    /// Each rotation with any NaN or infinite component becomes the identity quaternion, so a
    /// single bad joint does not discard the whole pose.
    /// </summary>
    private void SanitizeRotations(evveTix.CharacterAnimation.Pose3D pose) {
        for (int i = 0; i < pose.Rotations.Length; i++) {
            if (IsInvalid(ref pose.Rotations[i])) {
                pose.Rotations[i] = SharpDX.Quaternion.Identity;
            }
        }
    }
    private bool IsInvalid(ref SharpDX.Quaternion rotation) {
        if (float.IsNaN(rotation.X) || float.IsInfinity(rotation.X) || float.IsNaN(rotation.Y) || float.IsInfinity(rotation.Y) || float.IsNaN(rotation.Z) || float.IsInfinity(rotation.Z) || float.IsNaN(rotation.W) || float.IsInfinity(rotation.W)) {
            return true;
        }
        return false;
    }
    protected void CompleteFrame() {
        if (!IsPaused()) {
            // The weight is the share of the new pose. With a coefficient of 70 the weight is 0.3,
            // so the result is 0.7 times the previous pose plus 0.3 times the target.
            SmoothPose((100 - context.LiveFilterSmoothingCoeff) / 100f);
            FinishFiltering();
            PublishPose();
        }
        TryAdvanceFrame();
    }
    /// <summary>
    /// After a reset or a detection there is no history, so the first call only records KeyPose1.
    /// Later calls blend the translation linearly and slerp each rotation into KeyPose1, while
    /// KeyPose2 keeps the unsmoothed filter pose.
    /// </summary>
    private void SmoothPose(float weight) {
        var poseStore = context.CharacterMocaps[sceneBinder.SelectedCharacterIndex].CurrentFrameData();
        if (previousSmoothedPose != null) {
            var smoothed = previousSmoothedPose.Clone();
            var target = poseStore.KeyPose2;
            smoothed.Translation = ((1f - weight) * previousSmoothedPose.Translation) + (weight * target.Translation);
            for (int i = 0; i < smoothed.Rotations.Length; i++) {
                SharpDX.Quaternion.Slerp(ref previousSmoothedPose.Rotations[i], ref target.Rotations[i], weight, out smoothed.Rotations[i]);
            }
            poseStore.KeyPose1 = smoothed;
        }
        previousSmoothedPose = poseStore.KeyPose1.Clone();
    }
    /// <summary>
    /// When paused and not yet stopped, it tears down, raises Ticked and returns false; otherwise
    /// it moves to the next frame and suppresses property notifications again.
    /// </summary>
    protected bool TryAdvanceFrame() {
        if (!IsPaused()) {
            currentFrameIndex++;
            context.CurrentFrame = currentFrameIndex;
            context.SuppressPropertyChangedForTracking = true;
            return true;
        } else {
            if (!hasStopped) {
                OnStarted();
                RaiseTicked();
            }
            return false;
        }
    }
    /// <summary>
    /// Finishes the generation only when the filter stopped early, then draws the scene and
    /// refreshes the live metrics.
    /// </summary>
    protected void FinishFiltering() {
        if (!filterPipeline.IsReady()) {
            filterPipeline.FinishGeneration();
        }
        context.SuppressPropertyChangedForTracking = false;
        context.Scene.DrawAndPresent();
        UpdateMetrics();
    }
    /// <summary>
    /// Uses hysteresis. At SystemIdle, more than 10 ms on the clock switches to Normal and restarts
    /// the clock; at Normal, more than 30 ms switches back. The clock runs only between PrepareRun
    /// and OnStarted, so while stopped the priority stays where it is.
    /// </summary>
    protected override System.Windows.Threading.DispatcherPriority GetDispatcherPriority() {
        var elapsed = priorityClock.Elapsed;
        if (currentPriority == System.Windows.Threading.DispatcherPriority.SystemIdle) {
            if (elapsed > NormalPriorityThreshold) {
                currentPriority = System.Windows.Threading.DispatcherPriority.Normal;
                priorityClock.Restart();
            }
        } else {
            if (elapsed > IdlePriorityThreshold) {
                currentPriority = System.Windows.Threading.DispatcherPriority.SystemIdle;
                priorityClock.Restart();
            }
        }
        return currentPriority;
    }
    /// <summary>
    /// The value is passed to the prediction in PublishPose.
    /// </summary>
    internal override int GetExtraCount() {
        return 1;
    }
    /// <summary>
    /// Releases the filter components; the frame source is released separately in ResetScene.
    /// </summary>
    public void Dispose() {
        cytaRia.DisposableHelper.SafeDispose(filterPipeline);
        cytaRia.DisposableHelper.SafeDispose(characterSetup);
        cytaRia.DisposableHelper.SafeDispose(stageSwitch);
    }
    /// <summary>
    /// The components are re-prepared in this order: the stage for the selected model, the scene
    /// binding, the character setup, and then the stage pipeline.
    /// </summary>
    private void ResetFilter() {
        filterPipeline.Reset();
        ConfigureFilterPasses();
        var useExtendedModel = context.Scene.CostFunctionOptions.IsSelected();
        var outputCount = characterSetup.GetOutputCount();
        stageSwitch.DispatchToStage(useExtendedModel, context.Scene.Character3DVisualizer.GaussianModel, outputCount, false);
        context.CurrentFrame = 0;
        sceneBinder.LoadFromSession(context.Scene);
        characterSetup.SetGeneration(true, outputCount);
        characterSetup.Initialize(context.Scene);
        stageSwitch.Prepare(sceneBinder, characterSetup, outputCount);
        stageSwitch.ConfigurePipeline();
        startFrame = context.CurrentFrame;
        firstContinuousFrame = startFrame;
        previousSmoothedPose = null;
        // Scans backwards from startFrame, stopping at a frame where any character lacks KeyPose2,
        // or just after marking a frame where any character has a pose gap. CurrentFrame was set
        // to 0 above, so the scan starts at -1 and runs only when the region's BeginFrame is at
        // most -1.
        for (int frame = startFrame - 1; frame >= context.Project.RegionOfInterest.BeginFrame; frame--) {
            bool missingPose = false;
            for (int character = 0; character < context.CharacterCount; character++) {
                if (context.CharacterMocaps[character].GetFrames()[frame].KeyPose2 == null) {
                    missingPose = true;
                }
            }
            if (missingPose) {
                break;
            }
            firstContinuousFrame = frame;
            bool boundary = false;
            for (int character = 0; character < context.CharacterCount; character++) {
                if (context.CharacterMocaps[character].HasPoseGap(frame)) {
                    boundary = true;
                }
            }
            if (boundary) {
                break;
            }
        }
    }
    /// <summary>
    /// The context's pass count only grows: an existing 3 and a classification of 2 leave it at 3.
    /// </summary>
    protected void ConfigureFilterPasses() {
        filterPasses = PoseSmoother.ClassifyScene(context);
        context.TrajectoryFilterPasses = System.Math.Max(context.TrajectoryFilterPasses, filterPasses);
    }
    /// <summary>
    /// The callback rebinds the scene from the context and re-prepares the setup and the stage at
    /// the current generation size; the action is indexed by the setup's maximum iteration count.
    /// </summary>
    private void SubmitGeneration() {
        var action = new ActionWrapper(characterSetup, stageSwitch, () => {
            sceneBinder.LoadFromScene(context, 0);
            characterSetup.Initialize(context.Scene);
            stageSwitch.Prepare(sceneBinder, characterSetup, characterSetup.GenerationSize);
        }) {
            GenerationSize = characterSetup.GenerationSize
        };
        action.SetIndex(characterSetup.GetMaxIterations());
        filterPipeline.Assign(action, null);
    }
    /// <summary>
    /// Each key pose gets its own clone, so later smoothing writes to KeyPose1 do not change
    /// KeyPose2.
    /// </summary>
    protected void StoreCharacterPose(PoseStore poseStore, evveTix.CharacterAnimation.Pose3D pose) {
        poseStore.KeyPose2 = pose.Clone();
        poseStore.KeyPose3 = null;
        poseStore.KeyPose1 = pose.Clone();
    }
    /// <summary>
    /// Accepts scores inside the window and clears the loss flag. For the window [-0.2, -0.0025], a
    /// score of -0.05 is accepted, while -0.001 or -0.5 sets trackingLost. A score of exactly 0
    /// leaves the flag unchanged and returns null.
    /// </summary>
    protected evveTix.CharacterAnimation.Pose3D ResolvePose(out float score) {
        score = filterPipeline.GetFirstSample();
        if (score <= maxAcceptedScore && score >= minAcceptedScore) {
            trackingLost = false;
            // The pose comes from the first particle's root renderer when one exists, otherwise
            // from the character setup.
            if (filterPipeline.GetFirst() != null) {
                return ((SkeletonRenderer)filterPipeline.GetFirst().GetRoot()).GetPose();
            } else {
                return characterSetup.GetPose();
            }
        } else if (score != 0f) {
            trackingLost = true;
        }
        return null;
    }
    /// <summary>
    /// Appends the store for the next frame and then fills it. Prediction is used only when the
    /// last two timestamps are one frame apart after rounding: at 30 fps, a gap of 0.033 s rounds
    /// to 1, while 0.067 s rounds to 2 and copies the current frame's KeyPose2. Frame 0 gets the
    /// T-pose.
    /// </summary>
    protected void PublishPose() {
        var poseStore = new PoseStore();
        AppendPose(poseStore);
        if (currentFrameIndex > 0) {
            // AppendPose may already have lowered currentFrameIndex by trimming, so these reads
            // use the trimmed index.
            var previousTime = context.Project.GetCharacters()[0].FramesTimeSpans[currentFrameIndex - 1][0];
            var currentTime = context.Project.GetCharacters()[0].FramesTimeSpans[currentFrameIndex][0];
            if (System.Math.Round((currentTime - previousTime).TotalSeconds * context.Project.FrameRate) == 1) {
                poseSmoother.ApplyPrediction(GetExtraCount(), (currentFrameIndex > (firstContinuousFrame + 3)), context, currentFrameIndex);
            } else {
                var pose = context.Project.GetFrames()[currentFrameIndex].KeyPose2;
                poseStore.KeyPose2 = pose.Clone();
                poseStore.KeyPose1 = pose.Clone();
            }
        } else {
            poseStore.KeyPose2 = context.Character3D.TPose.Clone();
            poseStore.KeyPose1 = context.Character3D.TPose.Clone();
        }
    }
    /// <summary>
    /// The T-pose is cloned once more for each key pose, so the stored poses share no instance with
    /// the character's T-pose.
    /// </summary>
    private void AddInitialPose() {
        var poseStore = new PoseStore();
        var tPose = context.Character3D.TPose.Clone();
        poseStore.KeyPose2 = tPose.Clone();
        poseStore.KeyPose1 = tPose.Clone();
        poseStore.KeyPose3 = null;
        AppendPose(poseStore);
    }
    /// <summary>
    /// Outside recording, the frame list is capped at 10000: a count of 10000 gives an excess of 1,
    /// so frame 0 is removed and currentFrameIndex drops by one. The region start time moves back
    /// one frame only when BeginFrame is above 0.
    /// </summary>
    private void AppendPose(PoseStore poseStore) {
        context.Project.AddCharacterFrame(poseStore);
        if (context.Project.GetFrames().Count >= 10000 && !context.LiveStatus.IsRecording) {
            int excess = context.Project.GetFrames().Count - 10000 + 1;
            for (int i = 0; i < excess; i++) {
                context.Project.RemoveFrameFromAll(0);
                if (context.Project.RegionOfInterest.BeginFrame > 0) {
                    context.Project.RegionOfInterest.BeginTime -= context.Project.GetTimePerFrame();
                }
                currentFrameIndex--;
            }
        }
        context.UpdateStatistics();
    }
    /// <summary>
    /// The comparison is strict, so a sample exactly on the sphere is dropped.
    /// </summary>
    private bool IsWithinRadius(ref SharpDX.Vector4 center, float radiusSquared, ref FloatQuad sample) {
        return (new SharpDX.Vector3(center.X - sample.X, center.Y - sample.Y, center.Z - sample.Z)).LengthSquared() < radiusSquared;
    }
    /// <summary>
    /// Zeroes processedFrames and both stopwatches so that the rates in UpdateMetrics start fresh.
    /// </summary>
    protected void ResetMetrics() {
        fpsCalculator.Reset();
        runStopwatch.Reset();
        totalStopwatch.Reset();
        processedFrames = 0;
        context.LiveStatus.Show();
    }
    protected void UpdateMetrics() {
        var runTime = runStopwatch.Elapsed;
        var totalTime = totalStopwatch.Elapsed;
        context.LiveStatus.ElapsedTime = totalTime;
        // A negative rate from the sampler falls back to the camera rate.
        context.LiveStatus.NetworkFramesPerSecond = frameRateSampler.GetFrameRate() >= 0 ? frameRateSampler.GetFrameRate() : context.LiveStatus.CameraFramesPerSecond;
        fpsCalculator.RegisterValue(processedFrames, runTime.TotalSeconds);
        // The smoothed rate is used once it is warmed up and positive; otherwise it falls back to
        // the plain average (120 frames in 4 s gives 30), and a run time of 1 µs or less shows 0.
        context.LiveStatus.TrackingFramesPerSecond = fpsCalculator.IsWarmedUp && fpsCalculator.SmoothVelocity > 0 ? fpsCalculator.SmoothVelocity : (runTime.TotalSeconds > 0.000001d) ? (processedFrames / runTime.TotalSeconds) : 0d;
    }
    protected void HideLiveStatus() {
        context.LiveStatus.Hide();
    }
    private void OnFramesPerSecond(object sender, FramesPerSecondEventArgs e) {
        context.Scene.DrawAndPresent();
    }

    /// <summary>
    /// Both fields overlap at offset 0, so they hold the same array reference. Only Vectors is
    /// assigned, and writes through Samples land in that same array, which the visualizer and GPU
    /// upload read as Vector4.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    private struct SampleStorage {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public SharpDX.Vector4[] Vectors;
        [System.Runtime.InteropServices.FieldOffset(0)]
        public FloatQuad[] Samples;
    }

    /// <summary>
    /// Keeps the kept samples on the CPU together with per-camera offsets, and owns a GPU
    /// structured buffer of the same capacity.
    /// </summary>
    private sealed class GpuSampleBuffer : IRenderTarget, IIndexSource {
        private DepthTrackingSession.SampleStorage storage;
        private readonly SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice;
        private int sampleTotal;
        private readonly uint[] indices;
        private SharpDX.Toolkit.Graphics.Buffer buffer;
        public GpuSampleBuffer(SharpDX.Toolkit.Content.ContentManager contentManager, int capacity, int cameraCount, int componentCount) {
            this.storage.Vectors = new SharpDX.Vector4[capacity];
            // Holds one more entry than there are cameras. indices[0] stays 0 and indices[c + 1]
            // is the running count after camera c. With two cameras keeping 100 and 50 samples, it
            // holds [0, 100, 150].
            this.indices = new uint[cameraCount + 1];
            this.graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(contentManager);
        }
        public DepthTrackingSession.SampleStorage GetSampleStore() {
            return this.storage;
        }
        /// <summary>
        /// Packs the kept samples camera by camera from index 0. If more samples are kept than the
        /// capacity allows, the array write throws IndexOutOfRangeException.
        /// </summary>
        public void CollectSamples(SkeletonFrameBuffer frame, System.Func<FloatQuad, bool> filter) {
            var count = 0;
            for (var camera = 0; camera < this.GetIndices().Length - 1; camera++) {
                var chunk = frame.kinectFrames[camera];
                for (var i = chunk.Start; i < chunk.End; i++) {
                    if (filter(chunk.Data[i])) {
                        this.storage.Samples[count++] = chunk.Data[i];
                    }
                }
                this.GetIndices()[camera + 1] = (uint)count;
            }
            // The total is the last offset, which is the count of every sample kept across all
            // cameras.
            this.SetSampleTotal(unchecked((int)this.GetIndices()[this.GetIndices().Length - 1]));
        }
        public int GetCapacity() {
            return this.storage.Vectors.Length;
        }
        public int GetSampleTotal() {
            return this.sampleTotal;
        }
        public void SetSampleTotal(int total) {
            this.sampleTotal = total;
        }
        public uint[] GetIndices() {
            return this.indices;
        }
        public int GetCount() {
            return 8;
        }
        /// <summary>
        /// Creates the GPU buffer that Flush fills, one Vector4 per sample of the capacity.
        /// </summary>
        public void Begin() {
            this.SetBuffer(SharpDX.Toolkit.Graphics.Buffer.Structured.New<SharpDX.Vector4>(this.graphicsDevice, this.GetCapacity(), false));
        }
        public int GetIndexCount() {
            return this.GetSampleTotal();
        }
        public int GetIndexOffset() {
            return 0;
        }
        public void SetVisible(bool visible) { }
        /// <summary>
        /// Uploads the whole Vectors array with Discard, not only sampleTotal entries; Begin must
        /// have created the buffer first.
        /// </summary>
        public void Flush() {
            this.GetBuffer().SetData<SharpDX.Vector4>(this.storage.Vectors, 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);
        }
        public SharpDX.Toolkit.Graphics.Buffer GetBuffer() {
            return this.buffer;
        }
        private void SetBuffer(SharpDX.Toolkit.Graphics.Buffer value) {
            this.buffer = value;
        }
        /// <summary>
        /// Disposes the GPU buffer created by Begin; the CPU arrays stay usable.
        /// </summary>
        public void Release() {
            cytaRia.DisposableHelper.SafeDispose(this.GetBuffer());
        }
        /// <summary>
        /// Returns null, since this target has no texture.
        /// </summary>
        public SharpDX.Toolkit.Graphics.Texture2DBase GetTexture() {
            return null;
        }
    }
}
