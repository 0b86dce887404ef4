using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using brideRo;
using cytaRia;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Realtime;
using evveTix.Optics;
using zalleLixMath;
using SharpDX.Toolkit.Graphics;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
  #region Live Capture Marker Calibration
  private bool ShouldRunMarkerPass(bool validateCalibration)
  {
    // When calibration is allowed, the marker pass runs only if the marker-sensor debug switch is
    // on. Otherwise it returns false before any of the later checks.
    if (this.ProjectDescriptor.IsCalibrationAllowed() && !CalibrationSettings.DebugCalibrationSolverUseMarkerKinect)
      return false;

    // If marker size has changed, we need to re-calibrate
    if (validateCalibration && !CalibrationSettings.DebugCalibrationStageSkipMarkerPass)
      if (CalibrationSettings.CalibrationMarkerSize != CalibrationSettings.CalibrationMarkerSizeUsedForDetection ||
          CalibrationSettings.MarkerColor != CalibrationSettings.MarkerColorUsedForDetection)
      {
        // reset
        this.Project.SetCalibrationFrames(null);
        return true;
      }

    // Run tracking again?
    if (validateCalibration && CalibrationSettings.DebugCalibrationStageForceMarkerPass)
    {
      this.Project.SetCalibrationFrames(null);
      return true;
    }

    // In skip mode, every frame in the region of interest still needs a Misdetect array. The
    // single-column arrays mark each camera as having missed, so later stages treat the frame as
    // empty.
    if (CalibrationSettings.DebugCalibrationStageSkipMarkerPass)
    {
      if (this.Project.GetCalibrationFrames() == null) this.Project.InitCalibrationFrames();
      // ReSharper disable once ForCanBeConvertedToForeach
      for (int fi = this.Project.RegionOfInterest.BeginFrame; fi <= this.Project.RegionOfInterest.EndFrame; fi++)
      {
        if (this.Project.GetCalibrationFrames()[fi].MarkerPositions2D == null)
        {
          // Actual marker data does not need to exist, only misdetect flags
          this.Project.GetCalibrationFrames()[fi].MarkerPositions2D = new Vector2[this.Project.GetCameras().Count, 1];
          var misdetect = new bool[this.Project.GetCameras().Count, 1];

          for (int i = 0; i < misdetect.Length; i++)
          {
            misdetect[i, 0] = true;
          }

          this.Project.GetCalibrationFrames()[fi].Misdetect = misdetect;
        }
      }

      return false;
    }

    // ReSharper disable once ForCanBeConvertedToForeach
    for (int fi = this.Project.RegionOfInterest.BeginFrame; fi <= this.Project.RegionOfInterest.EndFrame; fi++)
    {
      // Do we have any calibration frames?
      if (this.Project.GetCalibrationFrames() == null)
        return true;

      // Did we observe any markers yet?
      if (this.Project.GetCalibrationFrames()[fi].MarkerPositions2D == null) return true;

      // A joint counts as seen when at least one camera holds a non-zero position for it.
      // Vector2.Zero is the "not detected" value, as ClearMarkerSample and ApplyPoseResults write
      // it.
      for (int jointIdx = 0; jointIdx < this.Project.GetMarkersPerFrame(); jointIdx++)
      {
        // Did we see this joint at least once
        bool notFound = true;
        for (int camIdx = 0; camIdx < this.Project.GetCameraCount(); camIdx++)
          if (this.Project.GetCalibrationFrames()[fi].MarkerPositions2D[camIdx, jointIdx] != Vector2.Zero)
          {
            notFound = false;
            break;
          }

        if (notFound)
          return true;
      }
    }

    // Reached only when every frame in the region has marker data and every joint was seen
    // somewhere, so the stored detections can be reused.
    return false;
  }
  #endregion

  #region Live Capture Solver
  private bool IsSkeletonCalibrationAvailable()
  {
    if (this.ProjectDescriptor.IsCalibrationAllowed() && CalibrationSettings.DebugCalibrationSolverUseSkeletonKinect)
      return DualSensorGroup.IsSupported(this.project);

    return false;
  }
  #endregion

  #region Data model & variables
  private WeightedProgressTask GetActiveOperation()
  {
    return activeOperation;
  }

  private void SetActiveOperation(WeightedProgressTask value)
  {
    activeOperation = value;
    RaisePropertyChanged(ResourceStrings4.GetString(-194625264));
  }

  public bool TryStartCalibration2(bool async)
  {
    // Calibration needs at least 100 frames in the region of interest. With fewer, or with no
    // region at all, the async path throws and the sync path returns false.
    const int minRoiSize = 100;

    this.StopTracking();

    if (!IsVideoOpen)
    {
      if (async) throw new ApplicationException(LocalizedStrings3.GetResourceText15());
      else return false;
    }

    //when there are no frames
    if (this.Project.RegionOfInterest == null || this.Project.RegionOfInterest.FramesCount < minRoiSize)
    {
      if (async) throw new ApplicationException(string.Format(LocalizedStrings3.GetResourceText6(), minRoiSize));
      else return false;
    }

    INamedItem item = ActionCatalog.SecondaryToggle;
    // Returning true here reports success without starting any work.
    if (CheckTrackingPermission(item)) return true;

    this.KinectBoardCalibrationStatistics = CalibrationSummary.Empty;
    this.KinectMarkerCalibrationStatistics = CalibrationResult.Empty;
    this.KinectSkeletonCalibrationStatistics = CalibrationReport.Instance;

    // Missing frame data is filled first by a separate job. OnOperationCompleted starts the solver
    // once nothing is missing, so the solver never runs on incomplete frames.
    if (this.HasMissingFrameData())
    {
      SetCurrentJob(new CalibrationStage2(this));
      GetCurrentJob().Flush();
      GetCurrentJob().AddTicked(new EventHandler<FramesPerSecondEventArgs>(this.OnOperationCompleted));
      GetCurrentJob().AddCompleted(new EventHandler<FramesPerSecondEventArgs>(this.RaiseErrorRaised));
    }
    else
    {
      this.StartOperation(false);
    }
    return true;
  }

  private void OnOperationCompleted(object sender, EventArgs e)
  {
    if (!this.HasMissingFrameData())
      this.StartOperation(true);
  }

  private void StartOperation(bool async)
  {
    SetActiveOperation(new CalibrationSetup(this, async));
    GetActiveOperation().AddHandler(new EventHandler(this.RaiseExportCompleted));
    //To notify after done
    GetActiveOperation().AddHandler((px, ex) =>
    {
      // Only the operation still current clears itself. An older operation completing late does
      // not null out a newer one.
      if (px == GetActiveOperation())
      {
        SetActiveOperation(null);
      }
    });
    GetActiveOperation().Execute();
  }

  /// <summary>
  /// Index of marker-calibration frame and marker number being manually edited
  /// </summary>
  public int CurrentMarkerIndex
  {
    get { return this.Project.defaultIndex; }
    private set
    {
      this.Project.defaultIndex = value;
      RaisePropertyChanged(ResourceStrings4.GetString(-194624707));
    }
  }
  #endregion

  #region Manual editing of marker calibration data
  public void SeekFrameAndMarker(int frameIndex, int markerIndex)
  {
    // Editing is refused while an operation is running, because the operation owns the calibration
    // frames.
    if (frameIndex < 0 || frameIndex >= FramesCount || GetActiveOperation() != null)
    {
      System.Console.Beep();
      return;
    }

    this.StopTracking();

    CurrentFrame = frameIndex;
    CurrentMarkerIndex = markerIndex;
  }

  public void QueueBoxTracking(bool calibrationSucceeded)
  {
    this.StopTracking();

    DispatcherBase initializer = new DepthVideoInitializer(this, calibrationSucceeded ? 0 : -1);
    App.Views.MessageDialog.ShowPrompt(initializer, ResourceStrings4.GetString(-194624698));
  }

  private void QueueBoxTrackingWithHandler(EventHandler handler)
  {
    this.StopTracking();

    DispatcherBase initializer = new DepthVideoInitializer(this, -1);
    if (handler != null)
      initializer.AddHandler(handler);
    App.Views.MessageDialog.ShowPrompt(initializer, ResourceStrings4.GetString(-194624698));
  }

  /// <summary>
  /// Settings of the stereo calibration: four different pattern settings and timeout settings
  /// </summary>
  public CalibrationSettings CalibrationSettings
  {
    get
    {
      if (this.Project == null)
        return new CalibrationSettings();
      else
        return this.Project.GetCalibrationHeader().CalibrationSettings;
    }
  }

  public CalibrationSummary KinectBoardCalibrationStatistics
  {
    get { return boardStatistics; }
    set
    {
      this.boardStatistics = value;
      this.RaisePropertyChanged(ResourceStrings4.GetString(-194624666));
    }
  }

  public CalibrationResult KinectMarkerCalibrationStatistics
  {
    get { return markerStatistics; }
    set
    {
      this.markerStatistics = value;
      this.RaisePropertyChanged(ResourceStrings4.GetString(-194624611));
      this.RaisePropertyChanged(ResourceStrings4.GetString(-194624587));
      this.RaisePropertyChanged(ResourceStrings4.GetString(-194624554));
    }
  }

  public CalibrationReport KinectSkeletonCalibrationStatistics
  {
    get { return cameraMode; }
    set
    {
      this.cameraMode = value;
      this.RaisePropertyChanged(ResourceStrings4.GetString(-194624523));
      this.RaisePropertyChanged(ResourceStrings4.GetString(-194624587));
      this.RaisePropertyChanged(ResourceStrings4.GetString(-194624554));
    }
  }

  public bool KinectCalibrationPerformed
  {
    get
    {
      return this.KinectMarkerCalibrationStatistics.HasInliers || this.KinectSkeletonCalibrationStatistics.HasFrames;
    }
  }
  public MultiCameraSystemCalibrationStatistics.Quality KinectCalibrationQuality
  {
    get
    {
      // With only one kind of statistics present, its quality is used as it stands. With neither,
      // the result is Failed.
      if (!this.KinectMarkerCalibrationStatistics.HasInliers || !this.KinectSkeletonCalibrationStatistics.HasFrames)
        return
            this.KinectMarkerCalibrationStatistics.HasInliers ?
            this.KinectMarkerCalibrationStatistics.CalibrationQuality :
            this.KinectSkeletonCalibrationStatistics.HasFrames ?
            this.KinectSkeletonCalibrationStatistics.CalibrationQuality :
            MultiCameraSystemCalibrationStatistics.Quality.Failed;

      // With both kinds present, the better calibration quality is capped by the worse error
      // quality.
      return MultiCameraSystemCalibrationStatistics.Min(MultiCameraSystemCalibrationStatistics.Max(this.KinectMarkerCalibrationStatistics.CalibrationQuality, this.KinectSkeletonCalibrationStatistics.CalibrationQuality),
                                                        MultiCameraSystemCalibrationStatistics.Min(this.KinectMarkerCalibrationStatistics.ErrorQuality, this.KinectSkeletonCalibrationStatistics.MeanErrorQuality));
    }
  }

  public bool RGBCameraCalibrationStatisticsIsVisible
  {
    get
    {
      return this.RGBCameraCalibrationStatistics.CalibrationQuality != default(MultiCameraSystemCalibrationStatistics.Quality);
    }
  }

  public MultiCameraSystemCalibrationStatistics RGBCameraCalibrationStatistics
  {
    get { return this.calibrationStatistics; }
    set
    {
      this.calibrationStatistics = value;
      this.RaisePropertyChanged(ResourceStrings4.GetString(-194624977));
      this.RaisePropertyChanged(ResourceStrings4.GetString(-194624956));
      this.RaisePropertyChanged(ResourceStrings4.GetString(-194625245));
    }
  }
  #endregion

  private bool ApplyPoseResults()
  {
    if (this.Project.GetCalibrationFrames() == null) this.Project.InitCalibrationFrames();

    //resize
    this.Project.SetMarkersPerFrame(GetJointIndices().Length);
    this.Project.SetHasMarkerData(true);

    int jointIndex;
    CalibrationFrame data;
    int camIdx;

    var rda = new PoseFileReader();
    // The reader's joint count must equal the number of cameras, because the frame arrays are
    // sized by it per camera.
    if (this.Project.GetCameras().Count != rda.GetJointCount())
      throw new ArgumentException(ResourceStrings4.GetString(-194624910));

    int okCount = 0;
    while (rda.ReadPoseData(out var frameIndex, out var dnnPoses2, out var dnnPoses3, out var poseData3, out var skeleton3d))
    {
      if (frameIndex.HasValue)
      {
        okCount++;
        // Each frame read replaces the stored frame, so any earlier data for that index is
        // discarded.
        data = new CalibrationFrame(rda.GetJointCount(), this.CalibrationJointCount);

        // assign the data to the correct frame
        this.Project.GetCalibrationFrames()[frameIndex.Value] = data;


        // calibration frame for perspective cameras
        for (jointIndex = 0; jointIndex < this.CalibrationJointCount; jointIndex++)
        {
          for (camIdx = 0; camIdx < dnnPoses2.Length; camIdx++)
          {
            var poseData2 = dnnPoses2[camIdx];

            if (poseData2 != null)
            {
              data.MarkerPositions2D[camIdx, jointIndex] = VectorConversions.ToSharpDXVector2(poseData2.JointPositionsPx[GetJointIndices()[jointIndex]]);
              // IsInlier is written for each camera in turn, and then overwritten by the 3D
              // branch. The final flag therefore reflects only whether 3D pose data exists.
              data.IsInlier[jointIndex] = true;
            }
            else
            {
              data.MarkerPositions2D[camIdx, jointIndex] = Vector2.Zero;
              data.Misdetect[camIdx, jointIndex] = true;
              data.IsInlier[jointIndex] = false;
            }
          }

          if (poseData3 != null)
          {
            data.MarkerPosition3D[jointIndex] = VectorConversions.ToSharpDXVector3(poseData3.JointPositionsM[GetJointIndices()[jointIndex]]);
            data.MarkerPosition3DValid[jointIndex] = true;
            data.IsInlier[jointIndex] = true;
          }
          else
          {
            data.MarkerPosition3D[jointIndex] = Vector3.Zero;
            data.MarkerPosition3DValid[jointIndex] = false;
            data.IsInlier[jointIndex] = false;
          }
        }
      }
    }

    // False means the file held no frame with an index, although frame storage has still been
    // initialised and resized.
    return okCount > 0;
  }

  #region Joints names & indices
  /// <summary>
  /// When Marker based calibration is used, will provide number of joints in calibration process
  /// </summary>
  public int CalibrationJointCount
  {
    get
    {
      return GetJointIndices().Length;
    }
  }

  public static int[] GetHeelToeJointIndices()
  {
    return new int[]
    {
      GetBodyJointIndex(PoseModel.BodyNvar34.JointIndicies.LeftHeel),
      GetBodyJointIndex(PoseModel.BodyNvar34.JointIndicies.LeftBigToe),
      GetBodyJointIndex(PoseModel.BodyNvar34.JointIndicies.LeftSmallToe),
      GetBodyJointIndex(PoseModel.BodyNvar34.JointIndicies.RightHeel),
      GetBodyJointIndex(PoseModel.BodyNvar34.JointIndicies.RightBigToe),
      GetBodyJointIndex(PoseModel.BodyNvar34.JointIndicies.RightSmallToe)
    };
  }

  private int[] GetJointIndices()
  {
    // Depth video uses the depth skeleton numbering and other video uses the body model numbering.
    // All index-based accessors below map through this choice.
    if (this.project.GetVideoLayout().HasDepth)
      return boneIds;
    return bodyJointIndices;
  }
  #endregion

  #region 2D position for joint from PoseData
  /// <summary>
  /// Returns position of the joint from extended pose model using the intrinsic calibration model numbering of jonits
  /// </summary>
  /// <param name="idx">index of the joint, according to the calibration model joint sequence</param>
  /// <param name="p2">data for current frame from one camera</param>
  /// <returns>2D point in pixels</returns>
  public Vector2 GetJointPosition2D(int idx, PoseData2 p2)
  {
    return VectorConversions.ToSharpDXVector2(p2.JointPositionsPx[GetJointIndices()[idx]]);
  }

  /// <summary>
  /// Returns probability of correct positioning of the joint from extended pose model using the intrinsic calibration model numbering of jonits
  /// </summary>
  /// <param name="idx">index of the joint, according to the calibration model joint sequence</param>
  /// <param name="p2">data for current frame from one camera</param>
  /// <returns>probability</returns>
  public float GetJointConfidence(int idx, PoseData2 p2)
  {
    return p2.JointConfidences[GetJointIndices()[idx]];
  }

  /// <summary>
  /// Returns weight of the joint for 3D reconstruction in the markerless DNN-based model
  /// </summary>
  /// <param name="idx">index of the joint, according to the calibration model joint sequence</param>
  /// <returns>float number</returns>
  public float GetJointWeight(int idx)
  {
    return jointWeights[idx];
  }

  public Tuple<int, int> GetJointPair(int idx)
  {
    int fullIdx = GetJointIndices()[idx];

    return Tuple.Create<int, int>(fullIdx, jointIndexMap[GetJointIndices()[idx]]);

  }
  #endregion
  #region Operations and conversion from DNN-based model
  private static int IndexOfJoint(int idl, int[] array)
  {
    // Returns -1 when the id is absent, which callers using the result as an array index must
    // check.
    for (int i = 0; i < array.Length; i++) if (array[i] == idl) return i;
    return -1;
  }

  public static int GetDepthJointIndex(int idl)
  {
    return IndexOfJoint(idl, boneIds);
  }

  public static int GetBodyJointIndex(int cmi)
  {
    return IndexOfJoint(cmi, bodyJointIndices);
  }
  #endregion

  #region BoundingBoxTracker processing & wrapper
  public bool EnsureBoxTracker()
  {
    if (boxTracker != null)
    {
      return true;
    }

    string modelDir;
    if (!TryApplyNvAR(out modelDir)) return false;

    try
    {
      // Only the two listed runtime versions are accepted. Any other version is reported through
      // the status event, and no tracker is created.
      if (TrackerBase.RuntimeVersion != GpuSupport.AppVersion
          && TrackerBase.RuntimeVersion != GpuSupport.LegacyVersion)
      {
        this.RaiseNvArStatusChanged(TrackerBase.RuntimeVersion);
        return false;
      }

      if ((boxTracker == null))
      {
        boxTracker = CreateBoxTracker(modelDir);
      }
    }
    catch (Exception ex)
    {
      MessageBox.Show(ResourceStrings4.GetString(-194623196) + Environment.NewLine + ex.Message, ResourceStrings4.GetString(-194621619), MessageBoxButton.OK, MessageBoxImage.Error);
      return false;
    }

    return true;
  }

  private BoxTrackerBase CreateBoxTracker(string tracker_input)
  {

    // Up to 8 boxes per camera. The tracker resets itself after junk output, so a bad frame does
    // not poison later ones.
    var boxTrackerOptions = new BoxTrackingOptions() { MaxBoundingBoxesCount = 8, ModelDir = tracker_input, AutoResetAfterJunkOutput = true };
    IList<evveTix.Optics.Camera> cams = (Scene.IsDepthVideo) ? (this.Project.GetCameraList()) : (this.Project.GetCameras());
    return new BoxTrackerD3D11(boxTrackerOptions, cams.Select((i) => DelegateCache.Instance.ToCameraParameters(i)).ToArray());
  }

  public BoxTrackerBase boxTracker
  {
    get { return boxTracker2; }
    private set { boxTracker2 = value; }
  }

  public void TryTrackBoxes(int cameraIndex, out BoxOutput newPoses)
  {
    Texture2DBase tex = Scene.IsDepthVideo ? this.scene.SecondaryForeground[cameraIndex] : this.scene.PrimaryForeground[cameraIndex]; // selecting the right mask texture for the neural net
    try
    {
      if (!this.boxTracker.TryEnqueue(tex, cameraIndex)) throw new ApplicationException(ResourceStrings4.GetString(-194621469));
      // Waits at most 10000 ms for a result. A timeout is handled like any failure: an error box
      // is shown, and newPoses is null.
      if (!this.boxTracker.TryPopResult(out newPoses, 10000)) throw new ApplicationException(ResourceStrings4.GetString(-194621951));
    }
    catch (Exception ex)
    {
      MessageBox.Show(ResourceStrings4.GetString(-194621905) + Environment.NewLine + ex.Message, ResourceStrings4.GetString(-194621619), MessageBoxButton.OK, MessageBoxImage.Hand);
      newPoses = null;
    }
  }


  private void ResetBoxTracker()
  {
    DisposeBoxTracker();
  }

  private void DisposeBoxTracker()
  {
    boxTracker?.Dispose();
    boxTracker = null;
  }

  #endregion

  #region ProcessData
  /// <summary>
  /// Sets entries in markers for one frame to zero as not detected
  /// </summary>
  /// <param name="cf">data for one frame</param>
  /// <param name="camIdx">camera index</param>
  /// <param name="jointIndex">joint index</param>
  public static void ClearMarkerSample(CalibrationFrame cf, int camIdx, int jointIndex)
  {
    cf.MarkerPositions2D[camIdx, jointIndex] = Vector2.Zero;

    // CameraPositions3D exists only for some sources, so it is cleared only when present.
    if (cf.CameraPositions3D != null)
      cf.CameraPositions3D[camIdx, jointIndex] = Vector3.Zero;

    cf.Misdetect[camIdx, jointIndex] = true;
    cf.Occlusion[camIdx, jointIndex] = true;
    cf.IsInlier[jointIndex] = false;
  }

  /// <summary>
  /// Sets entries in markers for all joints of one camera in one frame to zero
  /// </summary>
  /// <param name="cf">data for one frame</param>
  public void ClearMarkerSample(CalibrationFrame cf, int camIdx)
  {
    for (int jointIndex = 0; jointIndex < this.Project.GetMarkersPerFrame(); jointIndex++)
      ClearMarkerSample(cf, camIdx, jointIndex);
  }

  /// <summary>
  /// Clean noisy detections based on unsupervised learning
  /// </summary>
  internal void RejectOutlierMarkers()
  {
    // We do cleaning per camera
    for (int camIdx = 0; camIdx < this.Project.GetCameraCount(); camIdx++)
    {
      // Only frames with a bounding box and a valid 2D pose are added, so frames without either
      // are never cleared by this pass.
      var featuresList = new List<double[]>();
      var indices = new List<int>();

      var w = this.Project.GetCameras()[camIdx].ResolutionWidth;
      var h = this.Project.GetCameras()[camIdx].ResolutionHeight;

      // Only use valid and high confidence ones for cleaning (Good for other purpose)
      for (int frameIdx = this.Project.RegionOfInterest.BeginFrame; frameIdx <= this.Project.RegionOfInterest.EndFrame; frameIdx++)
      {
        var cf = this.Project.GetCalibrationFrames()[frameIdx];
        if (cf.DnnPoses == null) continue;

        var dnnOutput = cf.DnnPoses[camIdx];
        if (!dnnOutput.BoundingBox.HasValue) continue;
        if (!IsValidPose2D(dnnOutput.Pose2)) continue;

        var box = dnnOutput.BoundingBox.Value;
        var features = new double[] { (box.X + box.Width / 2f) / w , (box.Y + box.Height / 2f) / h, box.Width / w, box.Height / h };
        featuresList.Add(features);
        indices.Add(frameIdx);
      }

      // cluster noisy data (invalid detections) and get their respective cluster ceters
      var cc = new KMeansClustering(8, featuresList.ToArray(), 100);
      double[] errors;
      int[] ids;
      double[][] centroids;
      var clusters = cc.Cluster(10, out ids, out centroids, out errors);

      // Wipe out detections in any frame where they are close to cluster center of invalid detections
      for (int ci = 0; ci < clusters.Length; ci++)
      {
        // The 0.02 threshold is compared against that same normalised feature space, so it does
        // not depend on camera resolution. Every frame whose cluster falls under it loses all
        // joints for this camera.
        if (errors[clusters[ci]] < 0.02)
        {
          // indices runs parallel to featuresList, so ci maps a clustered sample back to its frame
          // in the region of interest.
          ClearMarkerSample(this.Project.GetCalibrationFrames()[indices[ci]], camIdx);
        }
      }
    }
  }
  #endregion

  #region DNN
  public void LoadProjectFile(string file)
  {
    liveStatusHelper.LoadRecording(file);
    SetCurrentJob(liveStatusHelper);
    GetCurrentJob().Flush();
  }

  public void SaveProjectFile(bool throwOnError)
  {
    var starter = new BroadcastStarter();
    starter.Owner = this;
    // Broadcasting needs at least one bound source. If none is ready, the sources are stopped
    // before the error is shown, so none is left running.
    if (!busyGate.AnyBindingReady())
    {
      busyGate.StopSources();
      MessageDialog.ThrowOrShowError(ResourceStrings4.GetString(-194624824), ResourceStrings4.GetString(-194624801), throwOnError);
      return;
    }

    // Settings are stored before the broadcast starts, so they persist even if the start fails.
    SaveSettings();
    starter.Failed = false;
    starter.ErrorMessage = null;
    starter.DispatcherAction = new Action(starter.TryStartBroadcast);
    App.Views.StatusWindow.ShowAndInvoke(new Action(starter.InvokeOnDispatcher), ResourceStrings4.GetString(-194624793), false, true);
    if (starter.Failed)
    {
      busyGate.StopSources();
      string message = ResourceStrings4.GetString(-194618108);
      if (!string.IsNullOrEmpty(starter.ErrorMessage))
        message = message + ResourceStrings4.GetString(-194560952) + starter.ErrorMessage;
      MessageDialog.ThrowOrShowError(ResourceStrings4.GetString(-194618073), message, throwOnError);
      return;
    }

    SetCurrentJob(liveStatusHelper);
    GetCurrentJob().Flush();
  }

  private Vector3d ToVector3d(Vector3 v)
  {
    return new Vector3d(v.X, v.Y, v.Z);
  }

  public void ResetProjectState()
  {
    try
    {
      busyGate.RefreshSources();
      busyGate.StopSources();
      busyGate.RemoveStatusChanged(new EventHandler(OnLiveSourceUpdated));
    }
    catch (Exception)
    {
      System.Console.Beep();
    }
  }

  public void RefreshView()
  {
    UpdateAllCharacterPoses();
  }
  #endregion

  #region Live Status Viewmodel
  public LiveStatusViewModel LiveStatus
  {
    get { return liveStatusModel; }
    private set
    {
      liveStatusModel = value;
    }
  }

  private LiveStatusViewModel CreateLiveStatus()
  {
    return new LiveStatusViewModel(this);
  }

  private void InitializeLiveStatus()
  {
    this.LiveStatus = CreateLiveStatus();
  }

  private void CreateLiveStatusHelper()
  {
    this.liveStatusHelper = new DepthTrackingSession(this);
  }

  private void DisposeLiveStatusHelper()
  {
    DisposableHelper.SafeDispose(liveStatusHelper);
  }

  public int LiveFilterSmoothingCoeff
  {
    get { return frameIndex; }
    set
    {
      // Clamped to 0..75; for example 120 is stored as 75 and -3 as 0.
      frameIndex = Math.Min(Math.Max(value, 0), 75);
      RaisePropertyChanged(ResourceStrings4.GetString(-194618048));
    }
  }
  #endregion

  #region Live capture user settings
  private void LoadSettings()
  {
    this.EnsureDestinationFileName();
    // Saved settings are applied only when the registry value exists, so defaults are kept on
    // first run.
    string result = RegistryHelper.RestoreStringValue(ResourceStrings4.GetString(-194618001), null);
    if (result != null)
    {
      this.ApplySavedSettings(result);
    }
  }

  private void SaveSettings()
  {
    RegistryHelper.StoreValueForCurrentUser(ResourceStrings4.GetString(-194618001), this.SerializeSettings());
  }

  private string SerializeSettings()
  {
    // Argument order must match the placeholders in the template and the parsing in
    // ApplySavedSettings.
    string templateString = ResourceStrings4.GetString(-194617973);
    return string.Format(templateString,
                         FootTrackingEnabled.ToString(),
                         GroundCollisionsEnabled.ToString(),
                         HeadTrackingEnabled.ToString(),
                         ShoulderTrackingEnabled.ToString(),
                         SpineFlexibility.ToString(),
                         LevelOfDetail.ToString(),
                         LiveFilterSmoothingCoeff.ToString());
  }
  #endregion
}
