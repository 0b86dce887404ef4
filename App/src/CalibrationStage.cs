/*
 * Builds and runs an ordered list of calibration steps for a motion capture session, on top of
 * WeightedProgressTask. The constructor checks the region of interest and records camera 0's
 * distance from the origin. It can reset camera sync and positions, and then queues steps through
 * AddStep according to the camera count and CalibrationSettings flags. Every step shares one
 * PointCloudGrouping created in the constructor. Execute either cancels, firing closeHandler and
 * hiding progress, or applies statistics and runs the base pipeline. NotifyHandlers updates camera
 * quality while running and fires closeHandler when it sees isStopped set.
 */
using System;
using evveTix.MotionCapture;
using evveTix.Optics;
using evveTix.SceneGraph;

internal sealed class CalibrationStage : WeightedProgressTask
{
    /// <summary>
    /// Starts as the stage handler passed to the constructor. It is invoked when Execute cancels
    /// and from NotifyHandlers whenever isStopped is set. OnCloseHandler and OffCloseHandler change
    /// it atomically.
    /// </summary>
    EventHandler closeHandler;
    /// <summary>
    /// Конструктор объекта CalibrationStage
    /// </summary>
    /// <param name="document">Текущий документ.</param>
    /// <param name="stageHandler">Обработчик смены фазы захвата.</param>
    public CalibrationStage(MotionCaptureSession document, EventHandler stageHandler, int Stage)
        : base(document, Stage <= 1 ? "CalibrationProcessingHelper" : string.Concat(ResourceStrings4.GetString(-194636422), Stage.ToString(), ResourceStrings4.GetString(-194636426), Stage.ToString()))
    {
        // Stage only affects the title given to the base: 1 or less gives a fixed title, and
        // higher values join resource strings with the stage number twice.
        this.closeHandler = stageHandler;
        var project = document.Project;
        if (project == null) throw new ArgumentNullException("project");
        if (project.RegionOfInterest == null) throw new ArgumentNullException("Regin of interest should be set before calibration");
        // GetFrameMargin requires 200 frames with one marker per frame and 100 otherwise. For
        // example, a region of 150 frames passes with two markers per frame but throws with one.
        if (project.RegionOfInterest.FramesCount < GetFrameMargin(project))
            throw new ArgumentOutOfRangeException("project.RoiInputBuffer.FramesCount");
        // From here on, Project is the property that reads host.Project, while the checks above
        // use document.Project.
        var header = Project.GetCalibrationHeader();
        // Indexing camera 0 requires at least one camera. The stored value is the length of that
        // camera's position vector.
        var ereasorPos = Project.GetCameras()[0].Position;
        header.DistanceFromCamera0ToOrigin = ereasorPos.Length();

        if (document.CalibrationSettings.DebugCalibrationStageReset)
        {
            // Set when any single camera reaches the threshold. In that case the positions of all
            // cameras are reset, not only that camera's.
            bool FromCircle = false;
            foreach (Camera camera in Project.GetCameras())
            {
                //default parameter sync
                camera.SyncDelay = 0;
                // With PreClibrationCircleCount at 90, a camera at 92 percent triggers the full
                // circle reset even if every other camera is at 10 percent.
                if (camera.Stats.BadMarkerPercentCalibrated >= PreClibrationCircleCount) FromCircle = true;
            }

            if (FromCircle)
            {
                document.ResetCameraPositions(ResetCameraPositionsMode.FullCircle);
                // After the positions are rearranged, camera 0 becomes the selected camera.
                document.SelectCamera(0);
            }

            // Runs whenever the reset flag is on, whether or not the circle reset happened.
            ReprojectionAnalyzer.ResetFrameFlags(Project);
        }
        if (document.CalibrationSettings.DebugCalibrationStageFindMisdetections)
        {
            // BadDetectRange (25) is passed as the error limit.
            ReprojectionAnalyzer.ComputeBadMarkerPercent(Project, BadDetectRange, 1, 10);
        }

        // Steps are added in this constructor only when there are more than two cameras.
        if (Project.GetCameras().Count > 2)
        {
            // One grouping sized by camera count, frame count and markers per frame is shared by
            // all steps. Groups added in the triple loop below are therefore seen by every later
            // step that takes CalibrationFrameSet.
            PointCloudGrouping CalibrationFrameSet = new PointCloudGrouping(Project.GetCameras().Count, Project.FramesCount, Project.GetMarkersPerFrame());
            // Compared with the else branch, this path adds a CameraFovAverager per triple. Its
            // old algorithm uses standard and relaxed passes instead of compact ones, and it
            // passes true instead of false as BundleAdjustmentAllCamera's third argument.
            if (document.CalibrationSettings.AutoAdjustFOV)
            {
                if (document.CalibrationSettings.DebugCalibrationStageTrifocal)
                {
                    // Walks consecutive camera triples. With 5 cameras, i runs 0, 1, 2, giving
                    // groups {0,1,2}, {1,2,3}, {2,3,4}.
                    for (int i = 0; i < Project.GetCameras().Count - 2; i++)
                    {
                        // When AutoDetectInitialCamera is set, a CameraSyncAligner step is queued
                        // and no group is added here. This step is the only one added with false
                        // as the last AddStep argument.
                        if (document.CalibrationSettings.AutoDetectInitialCamera) AddStep(new CameraSyncAligner(Project, Scene, CalibrationFrameSet, 8, BundleAdjustmentRange * 2, 10000), 1, false); else CalibrationFrameSet.AddGroup(new int[] { i, i + 1, i + 2 });
                        AddStep(new RelativeCalibration(Project, Scene, BundleAdjustmentRange * 2, CalibrationFrameSet, i), 1, true);
                        // The first triple copies its field of view to every camera (CopySelected) and later
                        // triples average with it (Average).
                        AddStep(new CameraFovAverager(Project, Scene, BundleAdjustmentRange, CalibrationFrameSet, i, i == 0 ? CameraFovAverager.FovBlendMode.CopySelected : CameraFovAverager.FovBlendMode.Average), 1, true);
                    }

                    // After all triples, occlusion is updated and GroundPlaneDetector runs with
                    // false; the scale and ground block later runs it with true.
                    AddStep(new CalibrationOcclusionUpdater(Project, Scene, CalibrationFrameSet), 1, true);
                    AddStep(new GroundPlaneDetector(Project, Scene, false), 1, true);
                }
                if (document.CalibrationSettings.DebugCalibrationStageFine)
                {
                    if (document.CalibrationSettings.UseOldCalibrationAlgorithm)
                    {
                        AddStep(new CameraSetupStep(Project, CalibrationFrameSet), 1, true);
                        CalibrationMode calibrationMode = document.CalibrationSettings.CalibrationMode;

                        // Range values: BundleAdjustmentRange * 2 is 0.0625, BundleAdjustmentRange
                        // is 0.03125 and BundleAdjustmentOneRange is 0.0078125. Segment 0 gets
                        // four passes, going from the widest range to the narrowest.
                        AddStep(CalibrationBase2.CreateStandard(Project, Scene, calibrationMode, BundleAdjustmentRange * 2, true, CalibrationFrameSet, 0), 1, true);
                        AddStep(CalibrationBase2.CreateRelaxed(Project, Scene, calibrationMode, BundleAdjustmentRange, true, CalibrationFrameSet, 0), 1, true);
                        AddStep(CalibrationBase2.CreateStandard(Project, Scene, calibrationMode, BundleAdjustmentOneRange, true, CalibrationFrameSet, 0), 1, true);
                        AddStep(CalibrationBase2.CreateRelaxedCompact(Project, Scene, calibrationMode, BundleAdjustmentOneRange, true, CalibrationFrameSet, 0), 1, true);
                        int subStep;
                        // Covers segments 1 to CountSegments - 2. If CountSegments returns 4,
                        // subStep takes 1 and 2, and the loop leaves it at 3. If CountSegments
                        // returns 2 or less, the loop body never runs and subStep stays 1.
                        for (subStep = 1; subStep < CalibrationBase2.CountSegments(Project.GetCameras().Count, calibrationMode) - 1; subStep++)
                        {
                            AddStep(new CalibrationOcclusionUpdater(Project, Scene, CalibrationFrameSet), 1, true);
                            AddStep(CalibrationBase2.CreateStandard(Project, Scene, calibrationMode, BundleAdjustmentRange * 2, true, CalibrationFrameSet, subStep), 1, true);
                            AddStep(CalibrationBase2.CreateRelaxed(Project, Scene, calibrationMode, BundleAdjustmentRange, true, CalibrationFrameSet, subStep), 1, true);
                            AddStep(CalibrationBase2.CreateStandard(Project, Scene, calibrationMode, BundleAdjustmentOneRange, true, CalibrationFrameSet, subStep), 1, true);
                            AddStep(CalibrationBase2.CreateRelaxedCompact(Project, Scene, calibrationMode, BundleAdjustmentOneRange, true, CalibrationFrameSet, subStep), 1, true);
                        }
                        // The closing passes are added only if the loop ran at least once. They
                        // use the subStep value left after the loop and pass false as the fifth
                        // argument.
                        if (subStep > 1)
                        {
                            AddStep(CalibrationBase2.CreateRelaxed(Project, Scene, calibrationMode, BundleAdjustmentOneRange * 2, false, CalibrationFrameSet, subStep), 1, true);
                            AddStep(CalibrationBase2.CreateRelaxedCompact(Project, Scene, calibrationMode, BundleAdjustmentOneRange, false, CalibrationFrameSet, subStep), 1, true);
                        }
                    }
                    else
                    {
                        // The newer path queues one BundleAdjustmentAllCamera step, passing
                        // through the time shift and solver script settings.
                        AddStep(new BundleAdjustmentAllCamera(Project, Scene, true, document.CalibrationSettings.DebugCalibrationCalibrateTimeShift, document.CalibrationSettings.DebugCalibrationSolverOverrideCalibrationScript,
                            document.CalibrationSettings.DebugCalibrationSolverCalibrationScript, document.CalibrationSettings.DebugCalibrationSolverExtendedMode,
                            document.CalibrationSettings.DebugCalibrationSolverExtendedParams), 1, true);
                    }
                }
            }
            else
            {
                // This is the same triple loop as above, without the FOV averaging steps.
                if (document.CalibrationSettings.DebugCalibrationStageTrifocal)
                {
                    for (int i = 0; i < Project.GetCameras().Count - 2; i++)
                    {
                        if (document.CalibrationSettings.AutoDetectInitialCamera) AddStep(new CameraSyncAligner(Project, Scene, CalibrationFrameSet, 8, BundleAdjustmentRange * 2, 10000), 1, false); else CalibrationFrameSet.AddGroup(new int[] { i, i + 1, i + 2 });
                        AddStep(new RelativeCalibration(Project, Scene, BundleAdjustmentRange * 2, CalibrationFrameSet, i), 1, true);
                    }

                    AddStep(new CalibrationOcclusionUpdater(Project, Scene, CalibrationFrameSet), 1, true);
                    AddStep(new GroundPlaneDetector(Project, Scene, false), 1, true);
                }
                if (document.CalibrationSettings.DebugCalibrationStageFine)
                {
                    if (document.CalibrationSettings.UseOldCalibrationAlgorithm)
                    {
                        AddStep(new CameraSetupStep(Project, CalibrationFrameSet), 1, true);
                        CalibrationMode calibrationMode = document.CalibrationSettings.CalibrationMode;

                        // Segment 0 gets a compact pass with false, then two relaxed compact
                        // passes with true.
                        AddStep(CalibrationBase2.CreateCompact(Project, Scene, calibrationMode, BundleAdjustmentRange * 2, false, CalibrationFrameSet, 0), 1, true);
                        AddStep(CalibrationBase2.CreateRelaxedCompact(Project, Scene, calibrationMode, BundleAdjustmentRange, true, CalibrationFrameSet, 0), 1, true);
                        AddStep(CalibrationBase2.CreateRelaxedCompact(Project, Scene, calibrationMode, BundleAdjustmentOneRange, true, CalibrationFrameSet, 0), 1, true);
                        int subStep;
                        // This loop has the same segment bounds as the other branch but three
                        // passes per segment. The closing block below is identical to the other
                        // branch.
                        for (subStep = 1; subStep < CalibrationBase2.CountSegments(Project.GetCameras().Count, calibrationMode) - 1; subStep++)
                        {
                            AddStep(new CalibrationOcclusionUpdater(Project, Scene, CalibrationFrameSet), 1, true);
                            AddStep(CalibrationBase2.CreateCompact(Project, Scene, calibrationMode, BundleAdjustmentRange * 2, false, CalibrationFrameSet, subStep), 1, true);
                            AddStep(CalibrationBase2.CreateRelaxedCompact(Project, Scene, calibrationMode, BundleAdjustmentRange, true, CalibrationFrameSet, subStep), 1, true);
                            AddStep(CalibrationBase2.CreateRelaxedCompact(Project, Scene, calibrationMode, BundleAdjustmentOneRange, true, CalibrationFrameSet, subStep), 1, true);
                        }
                        if (subStep > 1)
                        {
                            AddStep(CalibrationBase2.CreateRelaxed(Project, Scene, calibrationMode, BundleAdjustmentOneRange * 2, false, CalibrationFrameSet, subStep), 1, true);
                            AddStep(CalibrationBase2.CreateRelaxedCompact(Project, Scene, calibrationMode, BundleAdjustmentOneRange, false, CalibrationFrameSet, subStep), 1, true);
                        }
                    }
                    else
                    {
                        // Same as the other branch except that the third argument is false.
                        AddStep(new BundleAdjustmentAllCamera(Project, Scene, false, document.CalibrationSettings.DebugCalibrationCalibrateTimeShift, document.CalibrationSettings.DebugCalibrationSolverOverrideCalibrationScript,
                            document.CalibrationSettings.DebugCalibrationSolverCalibrationScript, document.CalibrationSettings.DebugCalibrationSolverExtendedMode,
                            document.CalibrationSettings.DebugCalibrationSolverExtendedParams), 1, true);
                    }
                }
            }
            if (document.CalibrationSettings.DebugCalibrationStageScaleAndSetGround)
            {
                // Ground detection with true always runs in this block. Height calibration is
                // added only when there is more than one marker per frame.
                AddStep(new GroundPlaneDetector(Project, Scene, true), 1, true);
                if (Project.GetMarkersPerFrame() > 1)
                {
                    AddStep(new HeightCalibrationJob(Project, Scene), 1, true);
                }
            }
        }
    }

    /// <summary>
    /// 0.5 / 16 = 0.03125. BundleAdjustmentOneRange is a quarter of it, 0.0078125.
    /// </summary>
    static readonly float BundleAdjustmentRange = 0.5f / 16;
    static readonly float BundleAdjustmentOneRange = BundleAdjustmentRange / 4;
    const float PreClibrationCircleCount = 90; //процент выбывших маркеров при котором культурная костановка позиций всех камер в круг
    const double BadDetectRange = 25; //максимальная ошибка

    /// <summary>
    /// Reads host.Project on each access and caches nothing.
    /// </summary>
    MotionProject Project
    {
        get
        {
            return host.Project;
        }
    }

    CharacterViewport Scene
    {
        get
        {
            return host.Scene;
        }
    }

    /// <summary>
    /// Adds a delegate without locking. It combines the new delegate with a snapshot, then
    /// publishes the result with CompareExchange. If another thread replaced the field in between,
    /// it retries with the newer value so that neither change is lost.
    /// </summary>
    private void OnCloseHandler(EventHandler value)
    {
        EventHandler _oldClosEventHandler = closeHandler;
        EventHandler _newCloseEvenHandler;
        do
        {
            _newCloseEvenHandler = _oldClosEventHandler;
            EventHandler _value = (EventHandler)System.Delegate.Combine(_newCloseEvenHandler, value);
            _oldClosEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref closeHandler, _value, _newCloseEvenHandler);
        } while (_oldClosEventHandler != _newCloseEvenHandler);
    }
    /// <summary>
    /// Uses the same retry loop with Delegate.Remove. Removing a delegate that is not present
    /// leaves the field unchanged, and removing the last one leaves it null.
    /// </summary>
    private void OffCloseHandler(EventHandler value)
    {
        EventHandler _oldClosEventHandler = closeHandler;
        EventHandler _newCloseEvenHandler;
        do
        {
            _newCloseEvenHandler = _oldClosEventHandler;
            EventHandler _value = (EventHandler)System.Delegate.Remove(_newCloseEvenHandler, value);
            _oldClosEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref closeHandler, _value, _newCloseEvenHandler);
        } while (_oldClosEventHandler != _newCloseEvenHandler);
    }
    /// <summary>
    /// Предварительная обработка данных перед процессом.
    /// </summary>
    public override void Execute()
    {
        // If ConfirmBadMarkers returns false, no queued step runs. Listeners are told through
        // closeHandler and the progress display is hidden.
        if (!CalibrationReport2.ConfirmBadMarkers(Project))
        {
            if (closeHandler != null) closeHandler(this, new EventArgs());
            host.ProcessingProgress.Hide(true);
            return;
        }
        // Statistics are applied before base.Execute starts the queued steps.
        CalibrationReport2.ApplyCalibrationStatistics(host);
        base.Execute();
    }
    /// <summary>
    /// Проверка процесса после выполнения некоторого шага в цикле.
    /// </summary>
    protected override void NotifyHandlers()
    {

        // Camera quality is refreshed only while the task is still running.
        if (!isStopped) CalibrationReport2.UpdateCameraQuality(host);

        base.NotifyHandlers();

        // Fires after the base notification, so listeners run after the base handlers have seen
        // the final state.
        if (isStopped && closeHandler != null) closeHandler(this, new EventArgs());
    }

    /// <summary>
    /// The constructor uses this as the minimum region length.
    /// </summary>
    public static int GetFrameMargin(MotionProject proj)
    {
        if (proj.GetMarkersPerFrame() == 1)
            return 200;
        else
            return 100;
    }
}
