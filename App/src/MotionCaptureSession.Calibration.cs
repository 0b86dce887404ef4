/*
 * Drives camera-system calibration for a motion capture session: it checks prerequisites, picks
 * and chains the marker, skeleton and pose passes, and applies their results to the project's
 * calibration header, cameras and scene. The Try methods validate settings and the region of
 * interest, then either queue a job with progress handlers or start an active operation.
 * Completion handlers compare the sender with the current operation, then apply ground-plane
 * fitting or floor reset, report statistics and clear the operation. Scale, ground height and
 * world transforms edit the shared calibration header, then go through ApplyCalibrationChanges so
 * that cameras, triangulation and bound properties are refreshed together.
 */
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using evveTix.Optics;
using evveTix.SceneGraph;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
    /// <summary>
    /// Clears every ground-plane flag on every calibration frame, for marker slots 0 to
    /// GetMarkersPerFrame() - 1. Nothing happens when there are no calibration frames.
    /// </summary>
    public void ClearGroundPlanes()
    {
        if (Project.GetCalibrationFrames() != null && Project.GetCalibrationFrames().Length != 0)
        {
            // The undo history is reset once before the loop, so the undo points recorded below
            // hold only the states from just before this clear.
            ResetUndoHistory();
            for (int i=0; i < Project.GetCalibrationFrames().Length; i++)
            {
                // An undo point is recorded for frame i before its flags change, so each frame's
                // previous ground markings can be restored.
                RecordUndoPoint(i);
                for (int j=0; j < Project.GetMarkersPerFrame(); j++)
                {
                    Project.GetCalibrationFrames()[i].IsGroundPlane[j] = false;
                }
            }
            // With either debug stage flag set, ground fitting runs again right away on the
            // cleared data, with keepLastFrame false.
            if (CalibrationSettings.DebugCalibrationStageReset || CalibrationSettings.DebugCalibrationStageScaleAndSetGround)
            {
                BeginCalibrationPass(keepLastFrame: false);
            }
        }
    }
    /// <summary>
    /// Moves the selection to the first ground-plane marker after CurrentFrame. Within a frame the
    /// lowest marker index wins, so if the current frame is 5 and only marker 2 of frame 8 is
    /// flagged, the result is frame 8, marker 2. If nothing matches, CurrentFrame and
    /// CurrentMarkerIndex stay as they were.
    /// </summary>
    public void FindNextGroundPlane()
    {
        if (Project.GetCalibrationFrames() != null && Project.GetCalibrationFrames().Length != 0)
        {
            for (int i=CurrentFrame + 1; i < Project.GetCalibrationFrames().Length; i++)
            {
                bool[] isGroundPlane=Project.GetCalibrationFrames()[i].IsGroundPlane;
                for (int j=0; j < isGroundPlane.Length; j++)
                {
                    if (isGroundPlane[j])
                    {
                        CurrentFrame=i;
                        CurrentMarkerIndex=j;
                        return;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Mirror of FindNextGroundPlane: it walks back from CurrentFrame - 1 to frame 0 and takes the
    /// lowest flagged marker index in the first frame that has one.
    /// </summary>
    public void FindPreviousGroundPlane()
    {
        if (Project.GetCalibrationFrames() != null && Project.GetCalibrationFrames().Length != 0)
        {
            for (int i=CurrentFrame - 1; i >= 0; i--)
            {
                bool[] isGroundPlane=Project.GetCalibrationFrames()[i].IsGroundPlane;
                for (int j=0; j < isGroundPlane.Length; j++)
                {
                    if (isGroundPlane[j])
                    {
                        CurrentFrame=i;
                        CurrentMarkerIndex=j;
                        return;
                    }
                }
            }
        }
    }
    private GroundPlaneFitter GetCalibrator()
    {
        return calibrator;
    }
    /// <summary>
    /// Every assignment, including null, raises a change notification, so bindings that depend on
    /// the active fitter refresh when calibration starts or ends.
    /// </summary>
    private void SetCalibrator(GroundPlaneFitter value)
    {
        calibrator=value;
        RaisePropertyChanged(ResourceStrings4.GetString(-194625264));
    }
    public void StartCalibration()
    {
        // This fitter gets HandleProjectChanged as its callback and false for its last flag. It
        // only marks ground markers here, while BeginCalibrationPass builds a fitter to run the
        // full calibration.
        SetCalibrator(new GroundPlaneFitter(project, Scene, new EventHandler(HandleProjectChanged), false));
        GetCalibrator().MarkGroundMarkers();
    }
    /// <summary>
    /// With includeGroundPlaneCalibration true, it drops all 2D detections and misdetect data in
    /// the region of interest. With false, it clears only one camera's column, and
    /// project.currentMarkerIndex is taken as that camera index. In both cases the 3D results and
    /// occlusion data of the affected frames are reset.
    /// </summary>
    public void ClearCameraMarkers(bool includeGroundPlaneCalibration)
    {
        CalibrationFrame representCalibration;
        int num=-1;
        if (!includeGroundPlaneCalibration)
        {
            num=project.currentMarkerIndex;
            // If the selected index is not a valid camera, the method returns before touching any
            // frame.
            if (num < 0 || num >= project.GetCameras().Count)
            {
                return;
            }
        }
        // The frame loop is limited both by the region of interest and by FramesCount, so an
        // EndFrame past the recorded frames is never indexed.
        for (int i=project.RegionOfInterest.BeginFrame; i <= project.RegionOfInterest.EndFrame && i < project.FramesCount; i++)
        {
            if (project.GetCalibrationFrames() == null)
            {
                continue;
            }
            representCalibration=project.GetCalibrationFrames()[i];
            if (representCalibration == null||representCalibration.MarkerPositions2D == null)
            {
                continue;
            }
            // The marker count is read before MarkerPositions2D may be set to null below, because
            // the later 3D reset loop still needs it.
            int getLenth = representCalibration.MarkerPositions2D.GetLength(1);
            if (includeGroundPlaneCalibration)
            {
                representCalibration.MarkerPositions2D = null;
                representCalibration.Misdetect = null;
            }
            else
            {
                for (int j=0; j < getLenth; j++)
                {
                    representCalibration.MarkerPositions2D[num, j] = Vector2.Zero;
                    if (representCalibration.Misdetect != null)
                    {
                        representCalibration.Misdetect[num, j] = true;
                    }
                    else
                    {
                        // When Misdetect is missing, it is created during the first marker j.
                        // Column j is filled so that only row num is true, and later markers find
                        // the array already there and take the branch above. Example: 3 cameras,
                        // num = 1 gives column 0 as false, true, false.
                        representCalibration.Misdetect = new bool[project.GetCameras().Count, getLenth];
                        for (int k=0; k < representCalibration.Misdetect.GetLength(0); k++)
                        {
                            representCalibration.Misdetect[k, j] = k == num;
                        }
                    }
                }
            }
            // The per-marker 3D position, its valid flag and its inlier flag are cleared for every
            // marker of the frame, because they were computed from the 2D data that was just
            // removed.
            for (int l=0; l < getLenth; l++)
            {
                representCalibration.MarkerPosition3D[l] = Vector3.Zero;
                representCalibration.MarkerPosition3DValid[l] = false;
                representCalibration.IsInlier[l] = false;
            }
            representCalibration.Occlusion = null;
        }
    }
    /// <summary>
    /// Runs ground-plane fitting at once, through a fitter whose event is forwarded by an
    /// EventForwarder that carries the owner and the keepLastFrame flag.
    /// </summary>
    private void BeginCalibrationPass(bool keepLastFrame)
    {
        EventForwarder forwarder=new EventForwarder();
        forwarder.owner=this;
        forwarder.flag=keepLastFrame;
        SetCalibrator(new GroundPlaneFitter(project, Scene, new EventHandler(forwarder.OnEvent), forwarder.flag));
        bool report;
        GetCalibrator().RunCalibration(out report);
        // RunCalibration gives back a report flag; when it is false, the user is asked to set the
        // floor.
        RequireFloorSetting = !report;
    }
    /// <summary>
    /// Ends a fitting pass and clears the active fitter. Only when no floor setting is pending
    /// already and keepLastFrame is true does the fitter's camera-layout check decide
    /// RequireFloorSetting. The non-short-circuit &amp; evaluates both operands, which are plain
    /// reads.
    /// </summary>
    private void CompleteCalibration(object sender, EventArgs e, bool keepLastFrame)
    {
        if (!RequireFloorSetting & keepLastFrame)
        {
            RequireFloorSetting=GetCalibrator().HasValidCameraLayout();
        }
        SetCalibrator(null);
        ApplyCalibrationChanges(showCoordinateSystem: false, updateStatistics: true);
        RaisePropertyChanged(ResourceStrings4.GetString(-194623329));
        RaisePropertyChanged(ResourceStrings4.GetString(-194630344));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625245));
        RaisePropertyChanged(ResourceStrings4.GetString(-194623376));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625204));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625169));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625151));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625111));
    }

    /// <summary>
    /// Refreshes the same calibration state and notifications as CompleteCalibration, but with no
    /// fitter involved, and it always clears the floor-setting request.
    /// </summary>
    private void ResetFloorCalibration()
    {
        RequireFloorSetting = false;
        ApplyCalibrationChanges(showCoordinateSystem: false, updateStatistics: true);
        RaisePropertyChanged(ResourceStrings4.GetString(-194623329));
        RaisePropertyChanged(ResourceStrings4.GetString(-194630344));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625245));
        RaisePropertyChanged(ResourceStrings4.GetString(-194623376));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625204));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625169));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625151));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625111));
    }

    /// <summary>
    /// The ground height is stored as the Y component of the camera system translation, so changing
    /// it moves the whole camera rig up or down.
    /// </summary>
    public float GroundHeightCorrection
    {
        get { return Project.GetCalibrationHeader().CameraSystemTranslation.Y; }
        set
        {
            // Comparing with the current value means that setting the same height causes no
            // refresh and no notification.
            if (value != GroundHeightCorrection)
            {
                Project.GetCalibrationHeader().CameraSystemTranslation.Y=value;
                RefreshCameraView();
                RaisePropertyChanged(ResourceStrings4.GetString(-194623405));
            }
        }
    }
    /// <summary>
    /// Re-applies the camera transform after a header change. It first checks whether the scene
    /// view currently matches the selected camera's view by translation, forward and up vectors.
    /// Only in that case is the camera selected again, so the viewport follows the moved camera,
    /// while a view the user moved freely is left alone.
    /// </summary>
    private void RefreshCameraView()
    {
        Matrix view=Project.GetCameras()[project.currentMarkerIndex].View;
        Matrix view1=Scene.View;
        bool num=view.TranslationVector == view1.TranslationVector && view.Forward == view1.Forward && view.Up == view1.Up;
        Project.ApplyCameraTransform(false);
        RaisePropertyChanged(ResourceStrings4.GetString(-194623243));
        if (num)
        {
            SelectCamera(project.currentMarkerIndex);
        }
    }
    /// <summary>
    /// Raises the last five of the notifications raised by CompleteCalibration and
    /// ResetFloorCalibration, without re-applying any calibration.
    /// </summary>
    private void RaiseStateChanged()
    {
        RaisePropertyChanged(ResourceStrings4.GetString(-194623376));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625204));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625169));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625151));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625111));
    }
    public bool RequireFloorSetting
    {
        get { return floorSettingRequired; }
        set
        {
            if (value != floorSettingRequired)
            {
                floorSettingRequired=value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194625102));
            }
        }
    }
    /// <summary>
    /// Maps each calibration frame and its position through a cached delegate and keeps the results
    /// that pass IsValidIndex. Without calibration frames it returns an empty list, not null.
    /// </summary>
    public List<int> GroundPointsFrameIndices
    {
        get
        {
            if (Project.GetCalibrationFrames() == null)
            {
                return new List<int>(0);
            }
            return Project.GetCalibrationFrames().Select(new Func<CalibrationFrame, int, int>(DelegateCache.Instance.GetGroundPlaneIndex)).Where(new Func<int, bool>(DelegateCache.Instance.IsValidIndex)).ToList();
        }
    }
    public float CameraSystemScale
    {
        get { return Project.GetCalibrationHeader().CameraSystemScale; }
        set { ApplyCameraScale(value); }
    }
    /// <summary>
    /// Applies a new camera system scale. The isApplyingScale guard stops re-entry while
    /// SkeletonHeight is updated, and the finally block also clears it on the early return when the
    /// scale is unchanged.
    /// </summary>
    private void ApplyCameraScale(float value)
    {
        if (isApplyingScale)
        {
            return;
        }
        isApplyingScale=true;
        try
        {
            if (Project.GetCalibrationHeader().CameraSystemScale == value)
            {
                return;
            }
            // Setting a scale directly meets the pending scale request, so it is cleared before
            // the header changes.
            RequireScaleSetting=false;
            Project.GetCalibrationHeader().CameraSystemScale=value;
            ApplyCalibrationChanges(showCoordinateSystem: false, updateStatistics: true);
            float num2=Project.GetCalibrationHeader().CalibrationSettings.SkeletonHeightToScaleFactor;
            // The skeleton height is derived from the scale only for a positive factor, which
            // avoids dividing by zero. Example: scale 1.8 with factor 0.9 gives a skeleton height
            // of 2.
            if (num2 > 0f)
            {
                SkeletonHeight=value / num2;
            }
        }
        finally
        {
            isApplyingScale=false;
        }
    }
    /// <summary>
    /// Central refresh after any calibration edit. It pushes the header into the cameras, raises
    /// the camera and ground-related notifications, and syncs the per-camera calibrations.
    /// updateStatistics also selects the current camera again.
    /// </summary>
    private void ApplyCalibrationChanges(bool showCoordinateSystem, bool updateStatistics)
    {
        Project.ApplyCameraTransform(showCoordinateSystem);
        // Frames are triangulated again only when there is more than one camera, calibration
        // frames exist and the header reports an incomplete result.
        if (Project.GetCameras().Count > 1 && Project.GetCalibrationFrames() != null && Project.GetCalibrationHeader().CalibrationResultIncomplete())
        {
            ReprojectionAnalyzer analyzer=new ReprojectionAnalyzer(Project);
            analyzer.TriangulateFrames();
        }
        RaisePropertyChanged(ResourceStrings4.GetString(-194623243));
        RaisePropertyChanged(ResourceStrings4.GetString(-194623405));
        RaisePropertyChanged(ResourceStrings4.GetString(-194623329));
        RaisePropertyChanged(ResourceStrings4.GetString(-194630344));
        RaisePropertyChanged(ResourceStrings4.GetString(-194625245));
        SyncCameraCalibrations(false);
        if (updateStatistics)
        {
            SelectCamera(project.currentMarkerIndex);
        }
    }
    public bool RequireScaleSetting
    {
        get { return isPlaybackPaused; }
        set
        {
            if (value != isPlaybackPaused)
            {
                isPlaybackPaused=value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194625060));
            }
        }
    }
    /// <summary>
    /// Both tool flags are read from the editor's current selection and raise no notification of
    /// their own, so callers must use RefreshToolState after the selection changes.
    /// </summary>
    public bool CoordinateSystemMoveToolActivated
    {
        get { return AnimationEditor.GetSelection() == AnimationMode.FloorAdjust; }
    }
    public void RefreshToolState()
    {
        RaisePropertyChanged(ResourceStrings4.GetString(-194625050));
    }
    public bool MovementDirectionToolActivated
    {
        get
        {
            return AnimationEditor.GetSelection() == AnimationMode.Jump;
        }
    }
    public void RaiseTransformChanged()
    {
        RaisePropertyChanged(ResourceStrings4.GetString(-194625506));
    }
    /// <summary>
    /// Moves the scene so the first key pose of the current frame lines up with the character's
    /// T-pose: their relative motion goes through ApplyWorldTransform, and the matrix that comes
    /// back is handed to the editor. With no frames the editor gets the identity.
    /// </summary>
    public void UpdateAnimationPose()
    {
        if (Project.FramesCount > 0)
        {
            Vector3 translation;
            Quaternion rotation;
            PoseUtilities.ComputeRelativeMotion(Character3D.TPose, CurrentMocapFrame.KeyPose1, out translation, out rotation);
            Matrix delta=ApplyWorldTransform(translation, rotation);
            AnimationEditor.SetTransform(delta);
        }
        else
        {
            AnimationEditor.SetTransform(Matrix.Identity);
        }
    }
    /// <summary>
    /// Applies a rigid change to the whole world. The vector parameter is used as a translation and
    /// the quaternion as a rotation, whatever their names say. Poses, both lights, the header's
    /// rotation and translation, and the scene view are all updated with the same matrix.
    /// </summary>
    private Matrix ApplyWorldTransform(Vector3 kinectBoardGroundRotationAxis, Quaternion kinectBoardGroundRotationAngle)
    {
        // An undo step is recorded only outside live sessions.
        if (!ProjectDescriptor.IsLiveSession)
        {
            undoHistory.ApplyTransform(this, kinectBoardGroundRotationAxis, kinectBoardGroundRotationAngle);
        }
        ResetUndoHistory();
        // onlySceneCharacters true leaves each character's T-pose untouched, so it stays the fixed
        // reference used by UpdateAnimationPose.
        Matrix matrix=TransformPoses(kinectBoardGroundRotationAxis, kinectBoardGroundRotationAngle, true);
        UpdateCurrentFramePoses();
        Project.GetLight().Position=Vector3.TransformCoordinate(Project.GetLight().Position, matrix);
        keyLight.Position=Vector3.TransformCoordinate(keyLight.Position, matrix);
        // The rotation is pre-multiplied onto the existing header rotation and the translation is
        // added, so repeated calls add up in the header.
        Project.GetCalibrationHeader().CameraSystemRotation =kinectBoardGroundRotationAngle* Project.GetCalibrationHeader().CameraSystemRotation;
        Project.GetCalibrationHeader().CameraSystemTranslation += kinectBoardGroundRotationAxis;
        // Pre-multiplying the view by the inverse world matrix cancels the change for the viewer:
        // a point p moved to pM is seen through M⁻¹V, giving pV as before, so the picture on
        // screen does not jump.
        scene.View=Matrix.Invert(matrix) * scene.View;
        // Camera calibration is re-applied only when cameras exist and a video is loaded, with the
        // coordinate system shown and the statistics selection skipped.
        if (Project.GetCameras() != null && Project.HasVideoFile())
        {
            ApplyCalibrationChanges(showCoordinateSystem: true, updateStatistics: false);
        }
        return matrix;
    }
    /// <summary>
    /// Handles an editor pose delta by applying the negated translation and the inverted rotation
    /// through ApplyWorldTransform, then gives the resulting matrix back to the editor.
    /// </summary>
    private void OnTransformDelta(object sender, PoseEventArgs actualResidualGroundRotation)
    {
        Quaternion quaternion=actualResidualGroundRotation.Rotation;
        quaternion.Invert();
        Matrix matrix=ApplyWorldTransform(-actualResidualGroundRotation.Translation, quaternion);
        AnimationEditor.SetTransform(matrix);
    }
    /// <summary>
    /// Builds Translation(axis) * Rotation(rotation). In SharpDX's row-vector convention this
    /// translates first and then rotates, and the result is applied to every non-null key pose of
    /// every frame of every character. Example: axis (0,1,0) with the identity rotation lifts every
    /// pose by one unit.
    /// </summary>
    internal Matrix TransformPoses(Vector3 axis, Quaternion rotationAngle, bool onlySceneCharacters)
    {
        Matrix matrix=Matrix.Translation(axis) * Matrix.RotationQuaternion(rotationAngle);
        for (int i=0; i < CharacterCount; i++)
        {
            CharacterHeader characterHeader=Project.GetCharacters()[i];
            Character3D character3D=characterMocaps[i].GetCharacter();
            for (int j=0; j < characterHeader.Frames.Count; j++)
            {
                foreach (Pose3D pose3D in characterHeader.Frames[j].EnumerateKeyPoses())
                {
                    if (pose3D != null && (!onlySceneCharacters || pose3D != character3D.TPose))
                    {
                        pose3D.Transform(matrix, rotationAngle);
                    }
                }
            }
        }
        return matrix;
    }
    /// <summary>
    /// Resets the scene's camera placement first and then clears the calibration header.
    /// </summary>
    public void ResetCameraPositions(ResetCameraPositionsMode camPosMode)
    {
        scene.ResetCameraPositions(camPosMode);
        Project.GetCalibrationHeader().Reset();
    }
    /// <summary>
    /// Starts a full calibration run and returns whether it could start. Failed prerequisites
    /// either throw with a localized message or return false, depending on
    /// throwExceptionOnPrerequisiteError. Tracking is stopped first, and scale and floor requests
    /// are cleared when calibration is not allowed.
    /// </summary>
    public bool TryStartCalibration(bool throwExceptionOnPrerequisiteError)
    {
        NewCalibrationState state=new NewCalibrationState();
        state.viewer=this;
        StopTracking();
        if (!ProjectDescriptor.IsCalibrationAllowed())
        {
            RequireScaleSetting=false;
            RequireFloorSetting=false;
        }
        if (!ValidateKinectSettings())
        {
            if (throwExceptionOnPrerequisiteError)
            {
                throw new ApplicationException(ResourceStrings4.GetString(-194625485));
            }
            return false;
        }
        if (CalibrationSettings.DebugCalibrationUseDnnJointsFromFile)
        {
            if (throwExceptionOnPrerequisiteError)
            {
                throw new ApplicationException(ResourceStrings4.GetString(-194625429));
            }
            return false;
        }
        // This mode works with one marker per frame. The joint calibration instead uses
        // CalibrationJointCount.
        Project.SetMarkersPerFrame(1);
        bool runMarkerPass=ShouldRunMarkerPass(true);
        // A video must be open when a marker pass will run or when calibration is allowed.
        if (runMarkerPass || ProjectDescriptor.IsCalibrationAllowed())
        {
            if (!IsVideoOpen)
            {
                if (throwExceptionOnPrerequisiteError)
                {
                    throw new ApplicationException(LocalizedStrings3.GetResourceText15());
                }
                return false;
            }
        }
        // The region of interest must hold at least the frame margin that CalibrationStage
        // requires. Example: with a margin of 30, a 20-frame region is refused, and the message is
        // formatted with 30.
        int minimumFrames=CalibrationStage.GetFrameMargin(project);
        if (Project.RegionOfInterest == null||Project.RegionOfInterest.FramesCount < minimumFrames)
        {
            if (throwExceptionOnPrerequisiteError)
            {
                throw new ApplicationException(string.Format(LocalizedStrings3.GetResourceText6(), minimumFrames));
            }
            return false;
        }
        INamedItem action=ProjectDescriptor.IsCalibrationAllowed() ? ActionCatalog.TertiaryToggle : ActionCatalog.PrimaryToggle;
        // When CheckTrackingPermission returns true, the method returns true at once and starts no
        // job.
        if (CheckTrackingPermission(action))
        {
            return true;
        }
        KinectBoardCalibrationStatistics=CalibrationSummary.Empty;
        KinectMarkerCalibrationStatistics=CalibrationResult.Empty;
        KinectSkeletonCalibrationStatistics=CalibrationReport.Instance;
        // state.index holds the total number of passes: 1, plus one for a marker pass, plus one
        // when skeleton calibration is available. Marker and skeleton both give 3, so the labels
        // read as pass 1 of 3 and so on.
        state.index=1;
        state.useSkeleton=IsSkeletonCalibrationAvailable();
        if (runMarkerPass)
        {
            state.index++;
        }
        if (state.useSkeleton)
        {
            state.index++;
        }
        // The marker pass runs as a queued job with a tick handler and a completion handler on the
        // shared state. The handler type depends on whether calibration is allowed, and Flush
        // starts the queue.
        if (runMarkerPass)
        {
            SharpDX.Color color=CalibrationSettings.MarkerColor;
            if (ProjectDescriptor.IsCalibrationAllowed())
            {
                SetCurrentJob(new MarkerCalibrator(this, FormatPassLabel(0, state.index))
                {
                    MarkerColor = color
                });
                GetCurrentJob().AddTicked(new EventHandler<FramesPerSecondEventArgs>(state.OnPrimaryChanged));
            }
            else
            {
                SetCurrentJob(new MarkerStage(this)
                {
                    MarkerColor = color
                });
                GetCurrentJob().AddTicked(new EventHandler<FramesPerSecondEventArgs>(state.OnSecondaryChanged));
            }
            GetCurrentJob().AddCompleted(new EventHandler<FramesPerSecondEventArgs>(state.RaiseStatusChanged));
            GetCurrentJob().Flush();
        }
        else if (ProjectDescriptor.IsCalibrationAllowed())
        {
            // Without a marker pass, the skeleton pass is preferred and the pose pass is the
            // fallback, both as pass 0 of the total.
            if (state.useSkeleton)
            {
                StartSkeletonPass(0, state.index);
            }
            else
            {
                StartDnnPass(0, state.index);
            }
        }
        else
        {
            // When calibration is not allowed and no marker pass is needed, the marker stage
            // starts directly with a pass count of 1.
            StartMarkerPass(1);
        }
        return true;
    }
    /// <summary>
    /// Starts the joint-based calibration, with the same prerequisite handling as
    /// TryStartCalibration. With the debug option for poses from file, the user confirms first. A
    /// cancel returns false; a confirmed load that fails always throws, whatever
    /// throwExceptionOnPrerequisiteError says.
    /// </summary>
    public bool TryStartJointCalibration(bool throwExceptionOnPrerequisiteError)
    {
        CalibrationStartState state=new CalibrationStartState();
        state.Owner=this;
        if (!ValidateKinectSettings())
        {
            if (throwExceptionOnPrerequisiteError)
            {
                throw new ApplicationException(ResourceStrings4.GetString(-194625485));
            }
            return false;
        }
        bool useDnnJointsFromFiles=false;
        if (CalibrationSettings.DebugCalibrationUseDnnJointsFromFile)
        {
            if (System.Windows.MessageBox.Show(ResourceStrings4.GetString(-194625372), ResourceStrings4.GetString(-194625325), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                if (!ApplyPoseResults())
                {
                    throw new ApplicationException(ResourceStrings4.GetString(-194625307));
                }
                useDnnJointsFromFiles=true;
            }
            else
            {
                return false;
            }
        }
        // Tracking is stopped only after the optional file prompt, so cancelling that prompt
        // leaves tracking running.
        StopTracking();
        if (!ProjectDescriptor.IsCalibrationAllowed())
        {
            RequireScaleSetting=false;
            RequireFloorSetting=false;
        }
        Project.SetMarkersPerFrame(CalibrationJointCount);
        // Time-shift calibration is always turned off for this mode.
        CalibrationSettings.DebugCalibrationCalibrateTimeShift=false;
        // Poses loaded from file make the marker-detection pass unnecessary. NeedsMarkerPass is
        // not called in that case, so its side effects on the calibration frames do not happen.
        bool flag=!useDnnJointsFromFiles && NeedsMarkerPass();
        if (flag && !IsVideoOpen)
        {
            if (throwExceptionOnPrerequisiteError)
            {
                throw new ApplicationException(LocalizedStrings3.GetResourceText15());
            }
            return false;
        }
        int numMinimumRequiredSolverIterations=CalibrationStage.GetFrameMargin(project);
        if (Project.RegionOfInterest == null||Project.RegionOfInterest.FramesCount < numMinimumRequiredSolverIterations)
        {
            if (throwExceptionOnPrerequisiteError)
            {
                throw new ApplicationException(string.Format(LocalizedStrings3.GetResourceText6(), numMinimumRequiredSolverIterations));
            }
            return false;
        }
        // state.Argument counts the passes: 1, or 2 when a detection job runs first. It is passed
        // on as the total for the stage that follows.
        state.Argument=1;
        if (flag)
        {
            state.Argument++;
            if (ProjectDescriptor.IsCalibrationAllowed())
            {
                SetCurrentJob(new SkeletonCalibration(this));
                GetCurrentJob().AddTicked(new EventHandler<FramesPerSecondEventArgs>(state.SetModeFlagged));
            }
            else
            {
                SetCurrentJob(new CalibrationPoseStep(this));
                GetCurrentJob().AddTicked(new EventHandler<FramesPerSecondEventArgs>(state.SetMode));
            }
            GetCurrentJob().AddCompleted(new EventHandler<FramesPerSecondEventArgs>(state.RaiseStatusChanged));
            GetCurrentJob().Flush();
        }
        else if (ProjectDescriptor.IsCalibrationAllowed())
        {
            StartDnnPass(0, state.Argument);
        }
        else
        {
            StartMarkerPass(state.Argument);
        }
        return true;
    }
    /// <summary>
    /// Builds a pass label such as "n of m" from a localized format, showing the index one-based.
    /// Example: (0, 3) is formatted with 1 and 3, while a total of 1 or less gives an empty string,
    /// so single passes have no counter.
    /// </summary>
    private string FormatPassLabel(int useKinectDataNow, int useKinectDataTotal)
    {
        int num=useKinectDataTotal;
        string result=string.Empty;
        if (num > 1)
        {
            result=string.Format(ResourceStrings4.GetString(-194624747), useKinectDataNow + 1, useKinectDataTotal);
        }
        return result;
    }
    /// <summary>
    /// Returns false without changes when a marker pass is still needed. Otherwise it copies the
    /// configured marker size and color into the values used for detection and returns true.
    /// </summary>
    private bool PrepareMarkerDetection()
    {
        if (ShouldRunMarkerPass(false))
        {
            return false;
        }
        evveTix.MotionCapture.CalibrationSettings settings = CalibrationSettings;
        settings.CalibrationMarkerSizeUsedForDetection=CalibrationSettings.CalibrationMarkerSize;
        CalibrationSettings.MarkerColorUsedForDetection=CalibrationSettings.MarkerColor;
        return true;
    }
    /// <summary>
    /// Runs the calibration stage as the active operation. Its completion goes to
    /// OnMarkerPassCompleted, which runs ground fitting when the scale-and-set-ground debug flag is
    /// on and a floor reset when it is off.
    /// </summary>
    private void StartMarkerPass(int passCount)
    {
        SetActiveOperation(new CalibrationStage(this, new EventHandler(HandleSessionEnded), passCount));
        GetActiveOperation().AddHandler(new EventHandler((object sender, EventArgs e) =>
        {
            OnMarkerPassCompleted(sender, !CalibrationSettings.DebugCalibrationStageScaleAndSetGround);
        }));
        // Exceptions are handled only while an operation is active. The error is shown, recovery
        // is enabled and the operation is stopped. Returning true marks the exception as handled.
        GetActiveOperation().SetExceptionFilter(new Func<Exception, bool>((Exception exception) =>
        {
            if (GetActiveOperation() == null)
            {
                return false;
            }
            MessageDialog.ShowError(ResourceStrings4.GetString(-194620185), exception.Message);
            GetActiveOperation().EnableRecovery();
            GetActiveOperation().Stop();
            return true;
        }));
        GetActiveOperation().Execute();
    }
    /// <summary>
    /// Completion handler for the stage. Events from an operation that is no longer the active one
    /// are ignored. When the operation did not report IsDone, the outcome is applied and cloned
    /// per-camera statistics are added to the event. The active operation is cleared at the end in
    /// every case.
    /// </summary>
    private void OnMarkerPassCompleted(object sender, bool asRollingDetectionForCalibration)
    {
        if (sender != GetActiveOperation())
        {
            return;
        }
        if (!GetActiveOperation().IsDone())
        {
            ApplyCalibrationOutcome(asRollingDetectionForCalibration);
        }
        if (CalibrationCompleted != null)
        {
            CalibrationEventArgs calibrationEventArgs = new CalibrationEventArgs();
            calibrationEventArgs.SetElapsed(GetActiveOperation().GetElapsedTime());
            if (!GetActiveOperation().IsDone())
            {
                calibrationEventArgs.SetStatistics(from cam in CameraCalibrations
                                                   select cam.Stats.Clone());
            }
            CalibrationCompleted(this, calibrationEventArgs);
        }
        SetActiveOperation(null);
    }
    /// <summary>
    /// Either runs a ground-fitting pass that keeps the last frame or simply resets the floor
    /// state. A visible RGB statistics panel then also asks the user to set the scale.
    /// </summary>
    private void ApplyCalibrationOutcome(bool asRollingDetectionForCalibration)
    {
        if (!asRollingDetectionForCalibration)
        {
            BeginCalibrationPass(keepLastFrame: true);
        }
        else
        {
            ResetFloorCalibration();
        }
        if (RGBCameraCalibrationStatisticsIsVisible)
        {
            RequireScaleSetting=true;
        }
        RaisePropertyChanged(ResourceStrings4.GetString(-194625245));
    }
    /// <summary>
    /// Runs the skeleton pass as the active operation. The pass index and the total go into a
    /// PassState whose tick handler receives the operation's events.
    /// </summary>
    private void StartSkeletonPass(int useKinectDataNow, int useKinectDataTotal)
    {
        PassState state=new PassState();
        state.viewer=this;
        state.passIndex=useKinectDataNow;
        state.passCount=useKinectDataTotal;
        SetActiveOperation(new DualSensorGroup(this, clipLoader, FormatPassLabel(state.passIndex, state.passCount)));
        GetActiveOperation().AddHandler(new EventHandler(state.OnPlaybackTick));
        GetActiveOperation().Execute();
    }
    /// <summary>
    /// Runs the pose-based stage as the active operation, with HandleTrackingChanged for its events
    /// and TryRecoverFromException as its exception filter.
    /// </summary>
    private void StartDnnPass(int useKinectDataNow, int useKinectDataTotal)
    {
        SetActiveOperation(new KinectCalibrationStage(this, FormatPassLabel(useKinectDataNow, useKinectDataTotal)));
        GetActiveOperation().AddHandler(new EventHandler(HandleTrackingChanged));
        GetActiveOperation().SetExceptionFilter(new Func<Exception, bool>(TryRecoverFromException));
        GetActiveOperation().Execute();
    }
    /// <summary>
    /// Like OnMarkerPassCompleted, but it reports the marker and skeleton statistics from the
    /// session instead of per-camera statistics, and it applies no outcome itself.
    /// </summary>
    private void OnDnnPassCompleted(object sender)
    {
        if (sender != GetActiveOperation())
        {
            return;
        }
        if (CalibrationCompleted != null)
        {
            CalibrationEventArgs calibrationEventArgs = new CalibrationEventArgs();
            calibrationEventArgs.SetElapsed(GetActiveOperation().GetElapsedTime());
            if (!GetActiveOperation().IsDone())
            {
                calibrationEventArgs.SetCalibration(KinectMarkerCalibrationStatistics);
                calibrationEventArgs.SetOptions(KinectSkeletonCalibrationStatistics);
            }
            CalibrationCompleted(this, calibrationEventArgs);
        }
        SetActiveOperation(null);
    }
    /// <summary>
    /// True when calibration frames are missing or any frame in the region of interest lacks
    /// skeletons or body ids. An empty region, with BeginFrame after EndFrame, gives false.
    /// </summary>
    private bool HasMissingFrameData()
    {
        for (int frameIndex=Project.RegionOfInterest.BeginFrame; frameIndex <= Project.RegionOfInterest.EndFrame; frameIndex++)
        {
            if (Project.GetCalibrationFrames() == null)
            {
                return true;
            }
            if (Project.GetCalibrationFrames()[frameIndex].KinectSkeletons == null || Project.GetCalibrationFrames()[frameIndex].KinectSkeletonBodyIds == null)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// When calibration is not allowed the settings always pass. The old algorithm needs marker
    /// solving on and skeleton solving off. Otherwise at least one of the two solver inputs must be
    /// on.
    /// </summary>
    private bool ValidateKinectSettings()
    {
        if (!ProjectDescriptor.IsCalibrationAllowed())
        {
            return true;
        }
        if (CalibrationSettings.UseOldCalibrationAlgorithmKinect)
        {
            return CalibrationSettings.DebugCalibrationSolverUseMarkerKinect && !CalibrationSettings.DebugCalibrationSolverUseSkeletonKinect;
        }
        if (!CalibrationSettings.DebugCalibrationSolverUseMarkerKinect && !CalibrationSettings.DebugCalibrationSolverUseSkeletonKinect)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Decides whether marker detection must run, and may change the calibration frames while doing
    /// so. The checks run in a fixed order: poses from file skip the pass, a forced pass discards
    /// all frames, and a skipped pass fills in placeholders.
    /// </summary>
    private bool NeedsMarkerPass()
    {
        if (CalibrationSettings.DebugCalibrationUseDnnJointsFromFile)
        {
            return false;
        }
        if (CalibrationSettings.DebugCalibrationStageForceMarkerPass)
        {
            Project.SetCalibrationFrames(null);
            return true;
        }
        if (CalibrationSettings.DebugCalibrationStageSkipMarkerPass)
        {
            if (Project.GetCalibrationFrames() == null)
            {
                Project.InitCalibrationFrames();
            }
            for (int i=Project.RegionOfInterest.BeginFrame; i <= Project.RegionOfInterest.EndFrame; i++)
            {
                if (Project.GetCalibrationFrames()[i].MarkerPositions2D == null)
                {
                    // Frames with no detections get placeholder arrays with one marker per camera,
                    // and every camera is marked as misdetected. The Length of a [cameras, 1]
                    // array equals the camera count, so each row is set.
                    Project.GetCalibrationFrames()[i].MarkerPositions2D = new Vector2[Project.GetCameras().Count, 1];
                    bool[,] misdetect=new bool[Project.GetCameras().Count, 1];
                    for (int j=0; j < misdetect.Length; j++)
                    {
                        misdetect[j, 0] = true;
                    }
                    Project.GetCalibrationFrames()[i].Misdetect = misdetect;
                }
            }
            return false;
        }
        for (int i=Project.RegionOfInterest.BeginFrame; i <= Project.RegionOfInterest.EndFrame; i++)
        {
            if (Project.GetCalibrationFrames() == null)
            {
                return true;
            }
            // Any frame in the region missing 2D markers, or missing 3D camera positions while
            // calibration is allowed, needs the pass. The frames are kept as they are.
            if (Project.GetCalibrationFrames()[i].MarkerPositions2D == null || ProjectDescriptor.IsCalibrationAllowed() && Project.GetCalibrationFrames()[i].CameraPositions3D == null)
            {
                return true;
            }
            // A frame without pose data makes the method discard all calibration frames before
            // asking for the pass, so detection starts again from scratch.
            if (Project.GetCalibrationFrames()[i].DnnPoses == null)
            {
                Project.SetCalibrationFrames(null);
                return true;
            }
        }
        return false;
    }
}
