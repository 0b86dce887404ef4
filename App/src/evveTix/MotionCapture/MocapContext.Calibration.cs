/*
 * Starts and finishes the calibration runs for a motion capture session and holds the state and
 * settings they share. TryStartCalibration and TryStartKinectCalibration check their
 * preconditions, clear the Kinect statistics and start a first step. Completion handlers then
 * either chain the next step or publish a CalibrationEventArgs through affl. Only one calibration
 * task is held at a time, in affm, and it is set back to null when a run ends. The same partial
 * class also manages live sources, capture saving, smoothing and tracking settings stored in the
 * registry, and the destination file name for captures.
 */
using System;
using System.IO;
using System.Linq;
using cytaRia;
using evveTix.Optics;

namespace evveTix.MotionCapture
{
    public sealed partial class MocapContext : ContextBase, IDisposable
    {
        /// <summary>
        /// Returns true once a run has started, or when ShouldAbortTracking stops it early. When a
        /// precondition fails it throws ApplicationException if showError is set, and otherwise
        /// returns false. StopAllTracking runs before any check, so tracking stops even if the call
        /// then fails.
        /// </summary>
        public bool TryStartCalibration(bool showError)
        {
            var handler = new ModeSwitchHandler();
            handler.Owner = this;
            StopAllTracking();

            // Only machine-learning scenes keep the scale and floor requirements; other scene
            // types clear both before calibrating.
            if (this.ProjectDescriptor.IsMachineLearningSceneType() == false)
            {
                RequireScaleSetting = false;
                RequireFloorSetting = false;
            }

            if (!IsKinectCalibrationRequired())
            {
                if (showError)
                    throw new ApplicationException(StringLookup.Get(-2113652765));
                return false;
            }
            // PrepareMarkerPass(true) may drop stale marker data. A true result means a marker
            // detection pass has to run first.
            bool hasMarkers = PrepareMarkerPass(true);
            if (hasMarkers == true || ProjectDescriptor.IsMachineLearningSceneType())
            {
                if (IsVideoOpen == false)
                {
                    if (showError)
                        throw new ApplicationException(Strings.VideoNotOpen());
                    return false;
                }
            }

            // Needs a region of interest of at least 200 frames. The Kinect path below needs only
            // 100.
            const int minFramesCount = 200;
            if (Project.RegionOfInterest == null ||
                Project.RegionOfInterest.FramesCount < minFramesCount)
            {
                if (showError)
                    throw new ApplicationException(string.Format(Strings.TooFewFrames(), minFramesCount));
                return false;
            }

            var entry = ProjectDescriptor.IsMachineLearningSceneType() ? Catalog.StatisticsKinectMarker : Catalog.StatisticsMarker;
            if (ShouldAbortTracking(entry))
                return true;

            KinectBoardCalibrationStatistics = CalibrationSummary.Empty;
            KinectMarkerCalibrationStatistics = KinectMarkerStatistics.Empty;
            KinectSkeletonCalibrationStatistics = KinectSkeletonStatistics.Empty;

            // Counts the passes so each step can be labelled. The base pass is 1, plus 1 for
            // markers and 1 for the skeleton, so a run that needs both gives 3, and the first step
            // is named from (0, 3).
            handler.WorkCount = 1;
            handler.RunSkeletonPass = ShouldRunSkeletonPass();
            if (hasMarkers)
                ++handler.WorkCount;
            if (handler.RunSkeletonPass)
                ++handler.WorkCount;

            if (hasMarkers)
            {
                var color = CalibrationSettings.MarkerColor;
                // In machine-learning scenes the marker pass gets a numbered capture name and
                // hands on to handler.OnFrameSelected. Other scenes use the plain marker step,
                // which hands on to handler.OnPlaybackReset.
                if (ProjectDescriptor.IsMachineLearningSceneType())
                {
                    SetCurrentJob(new MarkerCalibrationStep(this, BuildCaptureName(0, handler.WorkCount))
                    {
                        MarkerColor = color,
                    });
                    GetCurrentJob().AddFinishedHandler(new EventHandler<ActionEventArgs>(handler.OnFrameSelected));
                }
                else
                {
                    SetCurrentJob(new MarkerOnlyStep(this)
                    {
                        MarkerColor = color
                    });
                    GetCurrentJob().AddFinishedHandler(new EventHandler<ActionEventArgs>(handler.OnPlaybackReset));
                }
                // Every marker job forwards per-frame progress through handler.RaiseRequest,
                // whichever finished handler it got.
                GetCurrentJob().AddFrameHandler(new EventHandler<ActionEventArgs>(handler.RaiseRequest));
                GetCurrentJob().StartOrResume();
            }
            else if (ProjectDescriptor.IsMachineLearningSceneType())
            {
                // With no marker pass, a machine-learning scene goes straight to the camera step
                // when the skeleton pass applies, and to the skeleton step otherwise. Both are
                // started as work item 0.
                if (handler.RunSkeletonPass)
                {
                    StartCameraCalibration(0, handler.WorkCount);
                }
                else
                {
                    StartSkeletonCalibration(0, handler.WorkCount);
                }
            }
            else
            {
                // Non-machine-learning scenes with marker data already present go straight to the
                // full calibration pipeline, with floorSpecified false.
                RunCalibrationPipeline(false);
            }

            return true;
        }

        /// <summary>
        /// A label is only produced when there are two or more work items. For workCount 3 and
        /// currentWork 0, the format receives 1 and 3. For a single item the result is
        /// string.Empty.
        /// </summary>
        private string BuildCaptureName(int currentWork, int workCount)
        {
            if (workCount < 2)
                return string.Empty;
            return string.Format(StringLookup.Get(-2113652789), currentWork + 1, workCount);
        }

        /// <summary>
        /// Returns false while a marker pass is still needed. Otherwise it records the marker size
        /// and colour as the ones used for detection, so the next PrepareMarkerPass(true) does not
        /// regenerate the data.
        /// </summary>
        private bool ApplyDetectionSettings()
        {
            if (PrepareMarkerPass(false))
                return false;

            CalibrationSettings.CalibrationMarkerSizeUsedForDetection = CalibrationSettings.CalibrationMarkerSize;
            CalibrationSettings.MarkerColorUsedForDetection = CalibrationSettings.MarkerColor;
            return true;
        }

        /// <summary>
        /// The completed handler reads DebugCalibrationStageScaleAndSetGround when the task
        /// completes, not when it is built. It passes the negated value as floorSpecified.
        /// </summary>
        private void RunCalibrationPipeline(bool floorSpecified)
        {
            SetCalibrationTask(new CalibrationStep(this, new EventHandler(HandleCurrentDeviceRemoved), floorSpecified));
            GetCalibrationTask().AddCompletedHandler(new EventHandler((sender, e) =>
            {
                RaiseCalibrationCompleted(sender, !CalibrationSettings.DebugCalibrationStageScaleAndSetGround);
            }));
            GetCalibrationTask().SetErrorHandler(new Func<Exception, bool>(HandleError));
            GetCalibrationTask().StartOrResume();
        }

        /// <summary>
        /// Completions from any task other than the current one are ignored. This keeps a replaced
        /// or finished task from publishing results. The task is cleared at the end, which lets
        /// GoToFrame work again.
        /// </summary>
        private void RaiseCalibrationCompleted(object sender, bool floorSpecified)
        {
            if (sender != GetCalibrationTask())
                return;
            // Floor and scale handling is applied only for runs that were not cancelled. Listeners
            // are still notified with the status either way.
            if (!GetCalibrationTask().WasCancelled())
            {
                ApplyCalibrationSteps(floorSpecified);
            }
            if (affl != null)
            {
                var args = new CalibrationEventArgs();
                args.SetStatus(GetCalibrationTask().GetStatus());
                if (!GetCalibrationTask().WasCancelled())
                {
                    // Per-camera statistics are cloned, so the event arguments do not share the
                    // live Stats objects.
                    args.SetCameraStatistics(CameraCalibrations.Select(t => t.Stats.Clone()));
                }
                affl.Invoke(this, args);
            }
            SetCalibrationTask(null);
        }

        /// <summary>
        /// floorSpecified false rebuilds the ground plane through RefreshGroundPlaneSolver(true);
        /// true resets the floor setting instead. Scale setting becomes required again whenever RGB
        /// camera statistics have a known quality.
        /// </summary>
        private void ApplyCalibrationSteps(bool floorSpecified)
        {
            if (floorSpecified == false)
            {
                RefreshGroundPlaneSolver(true);
            }
            else
            {
                ResetFloorSetting();
            }
            if (RGBCameraCalibrationStatisticsIsVisible)
                this.RequireScaleSetting = true;
        }

        /// <summary>
        /// Wraps the work position and total in a ConnectionRetryHandler, whose OnSourceChanged
        /// receives the task's completion.
        /// </summary>
        private void StartCameraCalibration(int currentWork, int workCount)
        {
            var handler = new ConnectionRetryHandler();
            handler.Owner = this;
            handler.Attempt = currentWork;
            handler.Limit = workCount;
            SetCalibrationTask(new SkeletonCalibrationStep(this, resourceOptions, BuildCaptureName(handler.Attempt, handler.Limit)));
            GetCalibrationTask().AddCompletedHandler(new EventHandler(handler.OnSourceChanged));
            GetCalibrationTask().StartOrResume();
        }

        private void StartSkeletonCalibration(int currentWork, int workCount)
        {
            SetCalibrationTask(new SkeletonStep(this, BuildCaptureName(currentWork, workCount)));
            GetCalibrationTask().AddCompletedHandler(new EventHandler(HandleDeviceSelected));
            // The error handler returns false when no task is current. Otherwise it shows the
            // message, cancels and releases the task, and returns true.
            GetCalibrationTask().SetErrorHandler(new Func<Exception, bool>(e =>
            {
                if (GetCalibrationTask() == null)
                    return false;
                MessageService.ShowError(StringLookup.Get(-2113655680), e.Message);
                GetCalibrationTask().Cancel();
                GetCalibrationTask().Release();
                return true;
            }));
            GetCalibrationTask().StartOrResume();
        }

        /// <summary>
        /// Mirrors RaiseCalibrationCompleted for the marker and skeleton steps. The stale-sender
        /// check is the same, marker and skeleton statistics are published only when the run was
        /// not cancelled, and the task is cleared afterwards.
        /// </summary>
        private void OnCalibrationStepFinished(object sender)
        {
            if (sender != GetCalibrationTask())
                return;
            if (affl != null)
            {
                var args = new CalibrationEventArgs();
                args.SetStatus(GetCalibrationTask().GetStatus());
                if (!GetCalibrationTask().WasCancelled())
                {
                    args.SetMarkerStatistics(KinectMarkerCalibrationStatistics);
                    args.SetSkeletonStatistics(KinectSkeletonCalibrationStatistics);
                }
                affl.Invoke(this, args);
            }
            SetCalibrationTask(null);
        }

        /// <summary>
        /// Returns true if no marker data exists, or if any frame in [BeginFrame, EndFrame) lacks
        /// depth markers or a depth skeleton. An empty region returns false.
        /// </summary>
        private bool HasIncompleteFrames()
        {
            for (int f = Project.RegionOfInterest.BeginFrame; f < Project.RegionOfInterest.EndFrame; ++f)
            {
                if (Project.GetMarkers() == null) return true;
                if (Project.GetMarkers()[f].DepthMarkers == null || Project.GetMarkers()[f].DepthSkeleton == null) return true;
            }
            return false;
        }

        /// <summary>
        /// Every non-machine-learning scene qualifies. With the old Kinect algorithm, the marker
        /// solver must be on and the skeleton solver off. Otherwise either solver being on is
        /// enough.
        /// </summary>
        private bool IsKinectCalibrationRequired()
        {
            if (!ProjectDescriptor.IsMachineLearningSceneType())
                return true;
            if (CalibrationSettings.UseOldCalibrationAlgorithmKinect)
                return CalibrationSettings.DebugCalibrationSolverUseMarkerKinect && !CalibrationSettings.DebugCalibrationSolverUseSkeletonKinect;
            return CalibrationSettings.DebugCalibrationSolverUseMarkerKinect || CalibrationSettings.DebugCalibrationSolverUseSkeletonKinect;
        }

        /// <summary>
        /// Checks input data for Owl/Marker based calibration
        /// </summary>
        /// <param name="regenerateMarkerData">Regenerate data even if it is already present</param>
        private bool PrepareMarkerPass(bool regenerateMarkerData)
        {
            // Returns true when a marker pass must run. In machine-learning scenes with the marker
            // solver off, it always returns false.
            if (ProjectDescriptor.IsMachineLearningSceneType() && !CalibrationSettings.DebugCalibrationSolverUseMarkerKinect)
                return false;

            if (regenerateMarkerData && !CalibrationSettings.DebugCalibrationStageSkipMarkerPass)
            { /* regenerate marker data if user wishes marker pass to be run */
                // Changing the marker size or colour since the last detection invalidates the
                // stored marker data.
                if (CalibrationSettings.CalibrationMarkerSize != CalibrationSettings.CalibrationMarkerSizeUsedForDetection
                    || CalibrationSettings.MarkerColor != CalibrationSettings.MarkerColorUsedForDetection)
                {
                    Project.SetMarkerProcessingData(null);
                    return true;
                }
            }
            // The force flag discards marker data only when regeneration was requested, so
            // ApplyDetectionSettings, which passes false, is not affected.
            if (regenerateMarkerData && CalibrationSettings.DebugCalibrationStageForceMarkerPass)
            {
                Project.SetMarkerProcessingData(null);
                return true;
            }

            // When the marker pass is skipped, frames without positions get one empty 2D slot per
            // camera, with every camera flagged as misdetected. Later stages then see complete
            // data with no detections.
            if (CalibrationSettings.DebugCalibrationStageSkipMarkerPass)
            { /* create empty entries */
                if (Project.GetMarkers() == null)
                {
                    Project.CreateMarkerData();
                }
                for (int f = Project.RegionOfInterest.BeginFrame; f < Project.RegionOfInterest.EndFrame; ++f)
                {
                    if (Project.GetMarkers()[f].MarkerPositions2D == null)
                    {
                        Project.GetMarkers()[f].MarkerPositions2D = new SharpDX.Vector2[Project.GetCameras().Count];
                        var missing = new bool[Project.GetCameras().Count];
                        for (int i=0; i < missing.Length; ++i)
                        {
                            missing[i] = true;
                        }
                        Project.GetMarkers()[f].Misdetect = missing;
                    }
                }
                return false;
            }

            // Without skip or force, a pass is needed if marker data is absent or any frame in the
            // region has no 2D positions.
            for (int f = Project.RegionOfInterest.BeginFrame; f < Project.RegionOfInterest.EndFrame; ++f)
            {
                if (Project.GetMarkers() == null) return true;
                if (Project.GetMarkers()[f].MarkerPositions2D == null) return true;
            }
            return false;
        }

        /// <summary>
        /// True only in machine-learning scenes with the skeleton solver enabled, and then only if
        /// SkeletonCalibrationStep.CanRun accepts the project.
        /// </summary>
        private bool ShouldRunSkeletonPass()
        {
            if (ProjectDescriptor.IsMachineLearningSceneType() && CalibrationSettings.DebugCalibrationSolverUseSkeletonKinect)
                return SkeletonCalibrationStep.CanRun(project);
            return false;
        }

        private CalibrationTask GetCalibrationTask()
        {
            return affm;
        }

        /// <summary>
        /// Raises a property change on every assignment, including the reset to null, so bindings
        /// can follow whether calibration is in progress.
        /// </summary>
        private void SetCalibrationTask(CalibrationTask task)
        {
            affm = task;
            OnPropertyChanged(StringLookup.Get(-2113654532));
        }

        /// <summary>
        /// Follows the same contract as TryStartCalibration. It requires open video and at least
        /// 100 frames in the region of interest, then clears the three Kinect statistics before
        /// starting.
        /// </summary>
        public bool TryStartKinectCalibration(bool showError)
        {
            StopAllTracking();

            if (!IsVideoOpen)
            {
                if (showError)
                    throw new ApplicationException(Strings.VideoNotOpen());
                return false;
            }

            const int minFramesCount = 100;
            if (Project.RegionOfInterest == null ||
                Project.RegionOfInterest.FramesCount < minFramesCount)
            {
                if (showError)
                    throw new ApplicationException(string.Format(Strings.TooFewFrames(), minFramesCount));
                return false;
            }

            var entry = Catalog.StatisticsKinect;
            if (ShouldAbortTracking(entry))
                return true;

            KinectBoardCalibrationStatistics = CalibrationSummary.Empty;
            KinectMarkerCalibrationStatistics = KinectMarkerStatistics.Empty;
            KinectSkeletonCalibrationStatistics = KinectSkeletonStatistics.Empty;

            // Incomplete depth data starts a marker job first. Complete data goes straight to post
            // calibration with loadKinect false.
            if (HasIncompleteFrames())
            {
                SetCurrentJob(new KinectMarkerStep(this));
                GetCurrentJob().StartOrResume();
                GetCurrentJob().AddFinishedHandler(new EventHandler<ActionEventArgs>(OnKinectMarkerFinished));
                GetCurrentJob().AddFrameHandler(new EventHandler<ActionEventArgs>(RaiseFrameUpdated));
            }
            else
            {
                StartPostCalibration(false);
            }

            return true;
        }

        /// <summary>
        /// Post calibration starts only if the marker job left every frame complete; otherwise
        /// nothing further runs.
        /// </summary>
        private void OnKinectMarkerFinished(object sender, EventArgs eventArgs)
        {
            if (!HasIncompleteFrames())
            {
                StartPostCalibration(true);
            }
        }

        private void StartPostCalibration(bool loadKinect)
        {
            SetCalibrationTask(new PostCalibrationStep(this, loadKinect));
            GetCalibrationTask().AddCompletedHandler(new EventHandler(RaiseFrameUpdatedWithProject));
            GetCalibrationTask().AddCompletedHandler(new EventHandler(HandleDeviceDisconnected));
            GetCalibrationTask().StartOrResume();
        }

        /// <summary>
        /// Frames outside [0, FramesCount) are rejected with a beep. So is any request while a
        /// calibration task is held.
        /// </summary>
        public void GoToFrame(int frame)
        {
            if (frame < 0 || frame >= FramesCount || GetCalibrationTask() != null)
            {
                System.Console.Beep();
                return;
            }
            StopAllTracking();
            CurrentFrame = frame;
        }

        /// <summary>
        /// shouldDetach picks 0 or -1 as the FrameCaptureStep argument. The step is queued on the
        /// shared scheduler, not run inline.
        /// </summary>
        public void RequestCapture(bool shouldDetach)
        {
            StopAllTracking();
            ActorWardrobe.TaskScheduler.Schedule(new FrameCaptureStep(this, shouldDetach ? 0 : -1), StringLookup.Get(-2113652957));
        }

        /// <summary>
        /// Same capture step as RequestCapture with -1. The optional action is attached as its
        /// completion handler before scheduling.
        /// </summary>
        private void QueueCommand(EventHandler action)
        {
            StopAllTracking();
            FrameCaptureStep onFrameUpdateAction = new FrameCaptureStep(this, -1);
            if (action != null)
                onFrameUpdateAction.AddCompletedHandler(action);
            ActorWardrobe.TaskScheduler.Schedule(onFrameUpdateAction, StringLookup.Get(-2113652957));
        }

        /// <summary>
        /// With no project, each read returns a new default instance, so changes made to it are not
        /// kept.
        /// </summary>
        public CalibrationSettings CalibrationSettings
        {
            get
            {
                if (this.Project == null)
                    return new CalibrationSettings();
                return this.Project.EnsureViewSettings().CalibrationSettings;
            }
        }

        /// <summary>
        /// Kinect specific
        /// </summary>
        public CalibrationSummary KinectBoardCalibrationStatistics
        {
            get { return boardStatistics; }
            set
            {
                boardStatistics = value;
                OnPropertyChanged(StringLookup.Get(-2113652989));
            }
        }

        /// <summary>
        /// Kinect specific
        /// </summary>
        public KinectMarkerStatistics KinectMarkerCalibrationStatistics
        {
            // Raises three notifications. The last two are shared with the skeleton statistics
            // setter, so dependents of either statistic refresh.
            get { return affo; }
            set
            {
                affo = value;
                OnPropertyChanged(StringLookup.Get(-2113652888));
                OnPropertyChanged(StringLookup.Get(-2113652912));
                OnPropertyChanged(StringLookup.Get(-2113653069));
            }
        }

        /// <summary>
        /// Kinect specific
        /// </summary>
        public KinectSkeletonStatistics KinectSkeletonCalibrationStatistics
        {
            get { return kinectSkeletonStatistics; }
            set
            {
                kinectSkeletonStatistics = value;
                OnPropertyChanged(StringLookup.Get(-2113653104));
                OnPropertyChanged(StringLookup.Get(-2113652912));
                OnPropertyChanged(StringLookup.Get(-2113653069));
            }
        }

        /// <summary>
        /// Kinect specific
        /// </summary>
        public bool KinectCalibrationPerformed
        {
            // True when either the marker or the skeleton statistics are valid.
            get
            {
                if (KinectMarkerCalibrationStatistics.IsValid)
                    return true;
                return KinectSkeletonCalibrationStatistics.IsValid;
            }
        }

        /// <summary>
        /// Kinect specific
        /// </summary>
        public MultiCameraSystemCalibrationStatistics.Quality KinectCalibrationQuality
        {
            // With both statistics valid, the result is the lower of two values: the better of the
            // two calibration qualities, and the worse of the two ground point qualities. With one
            // valid, its calibration quality is used. With none, the result is Failed.
            get
            {
                if (KinectMarkerCalibrationStatistics.IsValid
                    && KinectSkeletonCalibrationStatistics.IsValid)
                    return MultiCameraSystemCalibrationStatistics.Min(
                        MultiCameraSystemCalibrationStatistics.Max(KinectMarkerCalibrationStatistics.CalibrationQuality,
                                                                   KinectSkeletonCalibrationStatistics.
                                                                       CalibrationQuality),
                        MultiCameraSystemCalibrationStatistics.Min(KinectMarkerCalibrationStatistics.GroundPointQuality,
                                                                   KinectSkeletonCalibrationStatistics.
                                                                       GroundPointQuality));
                if (KinectMarkerCalibrationStatistics.IsValid)
                    return KinectMarkerCalibrationStatistics.CalibrationQuality;
                if (KinectSkeletonCalibrationStatistics.IsValid)
                    return KinectSkeletonCalibrationStatistics.CalibrationQuality;
                return MultiCameraSystemCalibrationStatistics.Quality.Failed;
            }
        }

        /// <summary>
        /// Visible once the RGB statistics have any quality other than Unknown.
        /// ApplyCalibrationSteps uses this to require scale setting.
        /// </summary>
        public bool RGBCameraCalibrationStatisticsIsVisible
        {
            get
            {
                if (cameraStatistics.CalibrationQuality != MultiCameraSystemCalibrationStatistics.Quality.Unknown)
                    return true;
                return false;
            }
        }
        public MultiCameraSystemCalibrationStatistics RGBCameraCalibrationStatistics
        {
            get
            {
                return cameraStatistics;
            }
            set
            {
                cameraStatistics = value;
                OnPropertyChanged(StringLookup.Get(-2113652998));
                OnPropertyChanged(StringLookup.Get(-2113653215));
            }
        }

        /// <summary>
        /// Starts a live process for the given source on affs and makes affs the current job.
        /// </summary>
        public void SetCaptureName(string liveSource)
        {
            affs.StartLiveProcess(liveSource);
            SetCurrentJob(affs);
            GetCurrentJob().StartOrResume();
        }

        /// <summary>
        /// Nothing starts without live sessions: sources are released and a message is shown, with
        /// silent passed through. Settings are saved before the loading window runs
        /// starter.InvokeOnDispatcher.
        /// </summary>
        public void SaveCapture(bool silent)
        {
            var starter = new BroadcastStarter();
            starter.Owner = this;
            if (!liveSources.HasSessions())
            {
                liveSources.ReleaseSources();
                MessageService.ShowMessage(StringLookup.Get(-2113653233), StringLookup.Get(-2113653148), silent);
                return;
            }

            SaveSettings();

            starter.Failed = false;
            starter.ErrorMessage = null;
            starter.Callback = new Action(starter.Start);
            ActorWardrobe.LoadingWindow.ShowAndRun(new Action(starter.InvokeOnDispatcher), StringLookup.Get(-2113653124), false, true);
            // Failed is read after ShowAndRun returns. On failure the sources are released, and
            // any error text is appended to the message before returning without starting affs.
            if (starter.Failed)
            {
                liveSources.ReleaseSources();
                string message = StringLookup.Get(-2113653157);
                if (!string.IsNullOrEmpty(starter.ErrorMessage))
                    message = message + StringLookup.Get(-2113599660) + starter.ErrorMessage;
                MessageService.ShowMessage(StringLookup.Get(-2113653316), message, silent);
                return;
            }
            SetCurrentJob(affs);
            GetCurrentJob().StartOrResume();
        }

        private zalleLixMath.Vector3d ToVector3d(SharpDX.Vector3 vector)
        {
            return new zalleLixMath.Vector3d(vector.X, vector.Y, vector.Z);
        }

        /// <summary>
        /// Stops and releases all live sources and detaches OnSourceStatusChanged. Any exception is
        /// swallowed with a beep.
        /// </summary>
        public void ResetLiveSources()
        {
            try
            {
                liveSources.StopAll();
                liveSources.ReleaseSources();
                liveSources.RemoveDataChanged(new EventHandler(OnSourceStatusChanged));
            }
            catch (Exception)
            {
                System.Console.Beep();
            }
        }

        public void RefreshAll()
        {
            UpdateAllCharacterPoses();
        }

        public Realtime.LiveStatusViewModel LiveStatus
        {
            get
            {
                return affr;
            }
            private set
            {
                affr = value;
            }
        }

        private Realtime.LiveStatusViewModel CreateLiveStatus()
        {
            return new Realtime.LiveStatusViewModel(this);
        }

        private void InitLiveStatus()
        {
            LiveStatus = CreateLiveStatus();
        }

        /// <summary>
        /// affs is created here and disposed through DisposeStatusReporter; SetCaptureName and
        /// SaveCapture reuse the same job.
        /// </summary>
        private void CreateStatusReporter()
        {
            affs = new BatchTrackingJob(this);
        }

        private void DisposeStatusReporter()
        {
            DisposableHelper.SafeDispose(affs);
        }

        /// <summary>
        /// Values are clamped to [0, 75], so -5 is stored as 0 and 100 as 75.
        /// </summary>
        public int LiveFilterSmoothingCoeff
        {
            get
            {
                return afft;
            }
            set
            {
                afft = Math.Min(Math.Max(value, 0), 75);
                OnPropertyChanged(StringLookup.Get(-2113653353));
            }
        }

        /// <summary>
        /// The destination file name is resolved before the tracking settings. A missing registry
        /// value (null) leaves the current settings unchanged.
        /// </summary>
        private void LoadSettings()
        {
            EnsureDestinationFileName();
            string settingsArray = RegistryHelper.RestoreStringValue(StringLookup.Get(-2113653260), null);
            if (settingsArray != null)
                DeserializeSettings(settingsArray);
        }

        private void SaveSettings()
        {
            RegistryHelper.StoreValueForCurrentUser(StringLookup.Get(-2113653260),
                SerializeSettings());
        }

        /// <summary>
        /// The seven values are formatted in a fixed order, which DeserializeSettings reads back by
        /// position.
        /// </summary>
        private string SerializeSettings()
        {
            return string.Format(StringLookup.Get(-2113653296),
                FootTrackingEnabled.ToString(),
                GroundCollisionsEnabled.ToString(),
                HeadTrackingEnabled.ToString(),
                ShoulderTrackingEnabled.ToString(),
                SpineFlexibility.ToString(),
                LevelOfDetail.ToString(),
                LiveFilterSmoothingCoeff.ToString());
        }

        /// <summary>
        /// All seven fields are parsed before any property is set. A short or malformed string
        /// throws before any assignment and is swallowed, so no setting changes.
        /// </summary>
        private void DeserializeSettings(string settingsArray)
        {
            try
            {
                string[] array = settingsArray.Split(';');
                int index = 0;
                bool footTracking = bool.Parse(array[index++]);
                bool groundCollisions = bool.Parse(array[index++]);
                bool headTracking = bool.Parse(array[index++]);
                bool shoulderTracking = bool.Parse(array[index++]);
                int spineFlexibility = int.Parse(array[index++]);
                int levelOfDetail = int.Parse(array[index++]);
                int smoothingCoeff = int.Parse(array[index++]);
                FootTrackingEnabled = footTracking;
                GroundCollisionsEnabled = groundCollisions;
                HeadTrackingEnabled = headTracking;
                ShoulderTrackingEnabled = shoulderTracking;
                SpineFlexibility = spineFlexibility;
                LevelOfDetail = levelOfDetail;
                LiveFilterSmoothingCoeff = smoothingCoeff;
            }
            // eat exceptions - will fail to restore data, but at least program will work
            catch { }
        }

        /// <summary>
        /// Uses the stored name only if IsDestinationFileNameValid accepts it. Otherwise it builds
        /// the default folder, the separator and defaultFileName. DestinationFolder returns
        /// defaultFolder while the name is invalid.
        /// </summary>
        private void EnsureDestinationFileName()
        {
            char c = Path.DirectorySeparatorChar;
            DestinationFileName = RegistryHelper.RestoreStringValue(StringLookup.Get(-2113653454), null);
            if (IsDestinationFileNameValid == false)
                this.DestinationFileName = DestinationFolder.TrimEnd(Path.DirectorySeparatorChar,
                                                                          Path.AltDirectorySeparatorChar) +
                                            c.ToString() + defaultFileName;
        }

        /// <summary>
        /// returns concatenated path with the specified folder used...
        /// </summary>
        /// <param name="otherPath"></param>
        public string GetDestinationPath(string otherPath)
        {
            // Path.Combine returns otherPath unchanged when otherPath is rooted.
            return Path.Combine(this.DestinationFolder, otherPath);
        }

        /// <summary>
        /// Destination file name
        /// </summary>
        public string DestinationFileName
        {
            get { return affy; }
            set
            {
                affy = value;
                OnPropertyChanged(StringLookup.Get(-2113653485));
            }
        }

        /// <summary>
        /// Destination folder
        /// </summary>
        public string DestinationFolder
        {
            // The folder comes from the resolved name's full path, or is defaultFolder while the
            // name is invalid.
            get
            {
                if (!IsDestinationFileNameValid)
                    return defaultFolder;
                return Path.GetDirectoryName(Path.GetFullPath(GetResolvedFileName()));
            }
            set
            {
                // file name with extension
                string fileNameWithExtension = defaultFileName;

                // but we want to keep user's file name in case user's DestinationFilename has file name part (%)
                if (IsDestinationFileNameValid)
                {
                    // The directory length is measured on the resolved name but used to cut the
                    // stored name. GetResolvedFileName leaves the directory part untouched, so the
                    // two agree. For "out/take" the length is 3 and the cut starts at 4, giving
                    // "take". Setting "new/" then yields "new/take".
                    int lengthOfPath = Path.GetDirectoryName(GetResolvedFileName()).TrimEnd(Path.DirectorySeparatorChar,
                        Path.AltDirectorySeparatorChar).Length ;
                    int directoryNameLengthWithSeparator = lengthOfPath > 0 ? (lengthOfPath + 1) : 0;
                    fileNameWithExtension = DestinationFileName.Substring(
                        directoryNameLengthWithSeparator);
                }
                DestinationFileName = value.TrimEnd(Path.DirectorySeparatorChar,
                        Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar.ToString() + fileNameWithExtension;
            }
        }

        /// <summary>
        /// Valid only when the name is non-empty, the resolved path has no invalid characters, its
        /// directory exists and the file does not exist yet. Path errors count as invalid.
        /// </summary>
        public bool IsDestinationFileNameValid
        {
            get
            {
                if (String.IsNullOrEmpty(DestinationFileName))
                    return false;
                string destination = GetResolvedFileName();
                if (destination.IndexOfAny(Path.GetInvalidPathChars()) < 0)
                {
                    try
                    {
                        var fileInfo = new FileInfo(destination);
                        return Directory.Exists(fileInfo.DirectoryName) && !fileInfo.Exists;
                    }
                    catch { };
                }
                return false;
            }
        }

        /// <summary>
        /// Passes affx the stored name, the current time in a looked-up format, int.MaxValue as a
        /// count and the index just after the last separator. This keeps the directory part out of
        /// the replacement. For "out/take" that index is 4.
        /// </summary>
        public string GetResolvedFileName()
        {
            string fileName = this.DestinationFileName;
            if (fileName == null)
                return null;
            int dirIndex = fileName.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            int fileNameIndex = (dirIndex < 0) ? 0 : (dirIndex + 1);
            return affx.Replace(fileName, DateTime.Now.ToString(StringLookup.Get(-2113653395)), int.MaxValue, fileNameIndex);
        }

        private bool IsLiveSourcesReady()
        {
            return liveSources.HasSessions();
        }
    }
}
