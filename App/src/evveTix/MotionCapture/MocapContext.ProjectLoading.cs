/*
 * Loads a motion-capture project into the context and keeps the ground-plane and camera-system
 * calibration in step with edits. LoadProject resets and recomputes the calibration statistics,
 * builds the optional hand-track handlers, applies the project to the scene, and then either
 * queues character setup or calls OnProjectLoaded directly. Ground editing flags calibration
 * frames, then rebuilds a GroundPlaneSolver whose callback (OnProjectRefreshed) drops the solver
 * and calls RefreshCalibration. Scale, ground height and coordinate-system transforms write into
 * Project.MocapSessionCameraSystem and then re-derive camera positions through RefreshCalibration
 * or ApplyGroundHeight. Most changes end in property-change notifications, so bound views re-read
 * the derived values.
 */
namespace evveTix.MotionCapture
{
    using velveMex;
    using cytaRia;
    using evveTix.CharacterAnimation;
    using evveTix.MotionCapture.Calibration;
    using evveTix.MotionCapture.Persistence;
    using evveTix.ModelData;
    using evveTix.Optics;
    using evveTix.SceneGraph;
    using zalleLixMath;
    using Quaternion = SharpDX.Quaternion;
    using zalleLixSkeletonModels;
    using zensaNix;
    using zensaNix.ProcessingProgressBar;
    using SharpDX;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;

    public sealed partial class MocapContext : ContextBase, IDisposable
    {
        /// <summary>
        /// Order matters here: master camera parameters and statistics come first, then scene
        /// application, visibility and calibration pasting, and last the frame sync and load
        /// completion. A null source skips ApplyCalibrationSettings and clears the scale and floor
        /// requirement flags; a non-null source marks the load as a change in ProjectEventArgs.
        /// </summary>
        private void LoadProject(ProjectSource source, bool pasteCalibration)
        {
            MultiCameraSystem.SetMasterRGBCameraParameters(Project.ImageWidth, Project.ImageHeight);

            // Each statistic is first set to its empty or default value and then recomputed from
            // the project below, so a computation that throws leaves the default rather than the
            // previous project's values.
            KinectBoardCalibrationStatistics = CalibrationSummary.Empty;
            KinectMarkerCalibrationStatistics = KinectMarkerStatistics.Default;
            KinectSkeletonCalibrationStatistics = KinectSkeletonStatistics.Default;
            RGBCameraCalibrationStatistics = CalibrationFactory.Get(this.Project);

            KinectMarkerCalibrationStatistics = KinectMarkerStatistics.FromProject(this.Project);
            KinectSkeletonCalibrationStatistics = KinectSkeletonStatistics.FromProject(this.Project);
            KinectBoardCalibrationStatistics = CalibrationSummary.Compute(this.Project);

            ProcessingProgress.HasTimePerFrame = this.Project.Kind == ProjectSubKind.Action;

            OnPropertyChanged("KinectMarkerCalibrationStatistics");
            OnPropertyChanged("KinectSkeletonCalibrationStatistics");

            if (source == null)
            {
                RequireScaleSetting = false;
                RequireFloorSetting = false;
                // A calibration project loaded without a source and with no stored ground height
                // turns ground height correction on in the scene.
                if (Project.Kind == ProjectSubKind.Calibration)
                {
                    ProjectDescriptor2 descriptor = ProjectDescriptor;
                    if (!descriptor.HasGroundHeight)
                    {
                        scene.GroundHeightCorrectionOn = true;
                    }
                }
            }

            lastLight = RenderContext.CreatePointLight();

            // Hand key-frame handlers exist only when the descriptor enables other tracks;
            // otherwise both are nulled, so code that uses them must handle null.
            if (ProjectDescriptor.EnableOtherTracks)
            {
                // hand tracks (right)
                RHandKeyFrameHandler = new FrameHandler(this,
                    h => h.RHandTrack,
                    Character3D.RHand.Name,
                    h => h.ShowRHandTrackPoints,
                    (h, v) => { h.ShowRHandTrackPoints = v; });

                // hand tracks (left)
                LHandKeyFrameHandler = new FrameHandler(this,
                    h => h.LHandTrack,
                    Character3D.LHand.Name,
                    h => h.ShowLHandTrackPoints,
                    (h, v) => { h.ShowLHandTrackPoints = v; });

                RHandKeyFrameHandler.UpdateInterpolationCurves();
                LHandKeyFrameHandler.UpdateInterpolationCurves();
            }
            else
            {
                RHandKeyFrameHandler = null;
                LHandKeyFrameHandler = null;
            }

            ApplyProjectToScene2();

            ActorProperties.OnChanged();

            OnPropertyChanged("Project");

            ApplyVisibilitySettings();

            // SupressAutoPlay is set before OnProjectLoaded runs, so the idle-priority
            // ClearRegionOfInterest in OnProjectLoaded is skipped on this path.
            SupressAutoPlay = true;
            if (source != null)
            {
                ApplyCalibrationSettings(source, pasteCalibration);
            }

            ApplyProjectToScene();

            RefreshAllViews2();

            DelegateHelper.RaiseEvent(this, ProjectChanged);

            // Both the fixed frame and the camera system start at the frame stored in the project.
            FixedCurrentFrame = Project.CurrentFrame;
            MultiCameraSystem.CurrentFrame = Project.CurrentFrame;
            // For standard sessions, character setup and OnProjectLoaded are queued as one
            // command, so they run after this method returns and after the bodyTracker and
            // actionRecorder refreshes below; other sessions complete loading synchronously.
            if (Project.ProjectDescriptor.IsStandardSession(source != null))
            {
                QueueCommand((sender, e) =>
                {
                    InitializeCharacters();
                    OnProjectLoaded(sender, new ProjectEventArgs { IsChanged = source != null });
                });
            }
            else
            {
                OnProjectLoaded(this, new ProjectEventArgs { IsChanged = source != null });
            }

            bodyTracker.Refresh();
            actionRecorder.Refresh();
        }

        /// <summary>
        /// Video-related flags are true only when a video is open and the descriptor enables them,
        /// while opacities are copied unconditionally. Bones and skin follow whether the session is
        /// standard, and all analysis overlays are switched off.
        /// </summary>
        private void ApplyVisibilitySettings()
        {
            VideoOpacity = ProjectDescriptor.VideoOpacity;

            ShowVideo = IsVideoOpen && ProjectDescriptor.ShowVideo;
            DepthOpacity = ProjectDescriptor.DepthOpacity;
            ShowDepth = IsVideoOpen && ProjectDescriptor.ShowDepth;

            Scene.ShowThumbnails = IsVideoOpen && ProjectDescriptor.ShowThumbnails;
            Scene.AlignColorVideoToDepth = IsVideoOpen && ProjectDescriptor.AlignColorVideoToDepth;
            Scene.ShowColoredPointCloudForDepth = IsVideoOpen && ProjectDescriptor.ShowColoredPointCloudForDepth;
            Scene.HideBackground = IsVideoOpen && ProjectDescriptor.HideBackground;
            ShowBones = ProjectDescriptor.IsStandardSession();
            ShowSkin = ProjectDescriptor.IsStandardSession();
            ShowTrajectories = false;
            ShowStrobe = false;
            ShowExtraStrobe = false;
            ShowLimits = false;
            ShowCollisionObjects = false;
            ShowPoseMismatch = false;
            ShowPredictedPose = false;
        }

        /// <summary>
        /// Undo history is always cleared. Frame range and current pose update only for a changed
        /// load. Every call adds one more EditingFinished handler that re-syncs skeleton poses from
        /// the region's begin frame.
        /// </summary>
        private void OnProjectLoaded(object sender, ProjectEventArgs e)
        {
            ClearUndoHistory();
            if (e.IsChanged)
            {
                UpdateFixedFrameRange();
                Character3D.OnCurrentPoseChanged();
            }
            Project.RegionOfInterest.EditingFinished += (s, t) => SyncSkeletonPoses(Project.RegionOfInterest.BeginFrame);

            if (!SupressAutoPlay)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(ClearRegionOfInterest));
            }
        }

        /// <summary>
        /// The document instance comes from ResourceLoader, keyed by the string and given this
        /// context as its only argument; a result of another type fails the cast.
        /// </summary>
        private MocapProject CreateProjectDocument()
        {
            return (MocapProject)ResourceLoader.GetInstance().Invoke(ResourceLoader.GetScope(), "!k=r!Unsrd", new object[] { this });
        }

        private MocapProject CreateFallbackDocument()
        {
            return (MocapProject)ResourceLoader.GetInstance().Invoke(ResourceLoader.GetScope(), "Vn/RsUnsrd", new object[] { this });
        }

        /// <summary>
        /// Builds the scene characters, the state slots and one controller per project character,
        /// all sized from Project.Characters.Length, and then subscribes to each scene character's
        /// property changes.
        /// </summary>
        private void InitializeCharacters()
        {
            ActorAppearance[] appearances = Project.Characters.Select(c => c.Appearance).ToArray();
            scene.LoadCharacters(appearances);
            characterSlots = new CharacterArray(Project.Characters.Length);

            characterMocaps = Enumerable.Range(0, Project.Characters.Length).Select(i => CreateCharacterController(i)).ToArray();

            for (int i = 0; i < scene.CharacterCount; i++)
            {
                scene.GetCharacter(i).PropertyChanged += OnCharacterPropertyChanged;
            }
        }

        /// <summary>
        /// A sender that is no longer in the scene (index -1) is unsubscribed and ignored. Only the
        /// balance-curve drag property acts, and only on a loaded slot; the full view refresh runs
        /// only for the selected character.
        /// </summary>
        private void OnCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Character3D character = (Character3D)sender;
            int i = scene.FindCharacterIndex(character);
            if (i < 0)
            {
                character.PropertyChanged -= OnCharacterPropertyChanged;
                return;
            }
            if (e.PropertyName == "IsDraggingBalanceModeCurve")
            {
                if (characterSlots != null)
                {
                    CharacterState state = characterSlots[i];
                    if (state.IsLoaded)
                    {
                        state.CharacterAnimation.UpdateSlider();
                        if (i == this.SelectedCharacterIndex)
                        {
                            RefreshAllViews2();
                        }
                    }
                }
            }
        }

        public ObservableCollection<CameraCalibration> CameraCalibrations => cameraCalibrations;

        /// <summary>
        /// The current camera falls back to Scene.DefaultCamera when Scene.Cameras is null. A
        /// forced reset rebuilds one calibration entry per scene camera. Otherwise the existing
        /// entries are only re-pointed at the current camera.
        /// </summary>
        private void RebuildCameraCalibrations(bool forceListReset)
        {
            CameraCalibration calibration;
            Camera currentCamera = Scene.Cameras?[Scene.CurrentCameraIndex] ?? Scene.DefaultCamera;
            if (forceListReset)
            {
                CameraCalibrations.Clear();
                if (Scene.Cameras?.Count > 0)
                {
                    foreach (var camera in Scene.Cameras)
                    {
                        calibration = new CameraCalibration(camera);
                        // SetSelectedCamera runs before the handler is attached, so any
                        // PropertyChanged it raises cannot reach OnCameraCalibrationChanged and
                        // rescale the camera system.
                        calibration.SetSelectedCamera(currentCamera);
                        calibration.PropertyChanged += OnCameraCalibrationChanged;
                        CameraCalibrations.Add(calibration);
                    }
                }
            }
            else
            {
                for (int i = 0; i < CameraCalibrations.Count; i++)
                {
                    calibration = CameraCalibrations[i];
                    // The handler is detached around SetSelectedCamera for the same reason:
                    // re-pointing an entry must not be taken as a user distance edit that
                    // multiplies CameraSystemScale.
                    calibration.PropertyChanged -= OnCameraCalibrationChanged;
                    calibration.SetSelectedCamera(currentCamera);
                    calibration.PropertyChanged += OnCameraCalibrationChanged;
                }
            }
        }

        /// <summary>
        /// A user-entered height or distance rescales the whole camera system by the ratio of the
        /// entered value to the current one. For example, a camera at height 2.0 set to 3.0
        /// multiplies CameraSystemScale by 1.5. A zero or negative value on either side leaves the
        /// scale unchanged.
        /// </summary>
        private void OnCameraCalibrationChanged(object sender, PropertyChangedEventArgs e)
        {
            CameraCalibration calibration = (CameraCalibration)sender;
            switch (e.PropertyName)
            {
                case "HeightOverGround":
                    if (calibration.Camera.HeightOverGround > 0 && calibration.HeightOverGround > 0)
                    {
                        CameraSystemScale *= calibration.HeightOverGround / calibration.Camera.HeightOverGround;
                    }
                    break;

                case "DistanceToSelectedCamera":
                    // The distance is measured from this entry's camera to the current scene
                    // camera (or the default camera when there is no camera list), so the ratio
                    // compares like with like.
                    Camera currentCamera = Scene.Cameras?[Scene.CurrentCameraIndex] ?? Scene.DefaultCamera;
                    float selectedDistance = Vector3.Distance(calibration.Camera.Position, currentCamera.Position);
                    if (selectedDistance > 0 && calibration.DistanceToSelectedCamera > 0)
                    {
                        CameraSystemScale *= calibration.DistanceToSelectedCamera / selectedDistance;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the same validity and inlier test as MarkGroundPlane, so a UI bound to this
        /// reflects whether marking would take effect. CurrentFrame is used as an index without a
        /// range check.
        /// </summary>
        public bool CanMarkGroundInCurrentFrame
        {
            get { return Project != null && Project.CalibrationFrames != null && Project.CalibrationFrames.Length > 0 && Project.CalibrationFrames[CurrentFrame].MarkerPosition3DValid && Project.CalibrationFrames[CurrentFrame].IsInlier; }
        }

        public bool IsGroundMarkedInCurrentFrame
        {
            get { return Project != null && Project.CalibrationFrames != null && Project.CalibrationFrames.Length > 0 && Project.CalibrationFrames[CurrentFrame].IsGroundPlane; }
        }

        /// <summary>
        /// With no calibration frames, the Where count is zero, so this and IsFirstGroundPoint are
        /// true; a null project or null frame array gives false.
        /// </summary>
        public bool IsLastGroundPoint
        {
            get { return Project != null && Project.CalibrationFrames != null && Project.CalibrationFrames.Where(GroundPlaneBeforeFrame).Count() == 0; }
        }

        public bool IsFirstGroundPoint
        {
            get { return Project != null && Project.CalibrationFrames != null && Project.CalibrationFrames.Where(GroundPlaneAfterFrame).Count() == 0; }
        }

        public void MarkGroundPlane()
        {
            MarkGroundPlane(CurrentFrame);
        }

        /// <summary>
        /// Only a frame with a valid 3D marker that is an inlier can be marked. Undo history is
        /// cleared, and the solver is rebuilt without delay.
        /// </summary>
        public void MarkGroundPlane(int index)
        {
            if (Project.CalibrationFrames != null && Project.CalibrationFrames.Length > 0 && Project.CalibrationFrames[index].MarkerPosition3DValid && Project.CalibrationFrames[index].IsInlier)
            {
                ClearUndoHistory();
                Project.CalibrationFrames[index].IsGroundPlane = true;
                RefreshGroundPlaneSolver(false);
            }
        }

        public void UnmarkGroundPlane()
        {
            UnmarkGroundPlane(CurrentFrame);
        }

        /// <summary>
        /// Unmarking needs only an inlier, not a valid 3D marker. History is cleared before the
        /// undo point is recorded, so only this unmark can be undone.
        /// </summary>
        public void UnmarkGroundPlane(int index)
        {
            if (Project.CalibrationFrames != null && Project.CalibrationFrames.Length > 0 && Project.CalibrationFrames[index].IsInlier)
            {
                ClearUndoHistory();
                RecordUndoPoint(index);
                Project.CalibrationFrames[index].IsGroundPlane = false;
                RefreshGroundPlaneSolver(false);
            }
        }

        /// <summary>
        /// An undo point is recorded for every frame before its flag is cleared. The solver is
        /// rebuilt only when one of the two CalibrationSettings debug stage flags is set; otherwise
        /// the flags change without re-solving.
        /// </summary>
        public void ClearGroundPlane()
        {
            if (Project.CalibrationFrames != null && Project.CalibrationFrames.Length > 0)
            {
                ClearUndoHistory();
                for (int i = 0; i < Project.CalibrationFrames.Length; i++)
                {
                    RecordUndoPoint(i);
                    Project.CalibrationFrames[i].IsGroundPlane = false;
                }
                if(CalibrationSettings.DebugCalibrationStageReset || CalibrationSettings.DebugCalibrationStageScaleAndSetGround)
                {
                    RefreshGroundPlaneSolver(false);
                }
            }
        }

        /// <summary>
        /// Scans forward from the frame after the current one. If there is no later ground frame,
        /// CurrentFrame stays unchanged; for example, from frame 4 with ground frames 2 and 7 it
        /// moves to 7.
        /// </summary>
        public void SeekNextGroundPoint()
        {
            if (Project.CalibrationFrames != null && Project.CalibrationFrames.Length > 0)
            {
                for (int i = CurrentFrame + 1; i < Project.CalibrationFrames.Length; i++)
                {
                    if (Project.CalibrationFrames[i].IsGroundPlane)
                    {
                        CurrentFrame = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Scans backward from the frame before the current one. With ground frames 2 and 7,
        /// stepping back from frame 4 moves to 2, and from frame 1 nothing changes.
        /// </summary>
        public void SeekPreviousGroundPoint()
        {
            if (Project.CalibrationFrames != null && Project.CalibrationFrames.Length > 0)
            {
                for (int i = CurrentFrame - 1; i >= 0; i--)
                {
                    if (Project.CalibrationFrames[i].IsGroundPlane)
                    {
                        CurrentFrame = i;
                        break;
                    }
                }
            }
        }

        private GroundPlaneSolver GetGroundPlaneSolver()
        {
            return groundPlaneSolver;
        }

        /// <summary>
        /// Every assignment, including null, raises a change notification for the looked-up
        /// property name.
        /// </summary>
        private void SetGroundPlaneSolver(GroundPlaneSolver solver)
        {
            groundPlaneSolver = solver;
            OnPropertyChanged(StringLookup.Get(-2113654532));
        }

        public void BeginGroundCalibration()
        {
            // Passes HandleProjectLoaded as the completion callback and false as the delay flag,
            // then starts ground setup on the newly stored solver.
            SetGroundPlaneSolver(new GroundPlaneSolver(project, Scene, HandleProjectLoaded, false));
            GetGroundPlaneSolver().SetupGround();
        }

        /// <summary>
        /// With clear true, 2D markers and misdetect flags are wiped on every frame in the region
        /// of interest. With clear false, only the current camera's marker is zeroed and flagged as
        /// misdetected; an invalid camera index returns before any change. In both cases the
        /// frame's 3D marker, inlier state and occlusion are reset.
        /// </summary>
        public void ClearGroundMarkers(bool clear)
        {
            int index = -1;
            if (!clear)
            {
                index = project.CurrentCameraIndex;
                if (index < 0 || index >= project.Cameras.Count) return;
            }

            // The loop stops at the region's end frame or at FramesCount, whichever comes first.
            // Frames that are null or have no 2D markers are skipped.
            for (int i = project.RegionOfInterest.BeginFrame; i <= project.RegionOfInterest.EndFrame && i < project.FramesCount; i++)
            {
                if (project.CalibrationFrames != null)
                {
                    var frame = project.CalibrationFrames[i];
                    if (frame != null && frame.MarkerPositions2D != null)
                    {
                        if (clear)
                        {
                            frame.MarkerPositions2D = null;
                            frame.Misdetect = null;
                        }
                        else
                        {
                            frame.MarkerPositions2D[index] = Vector2.Zero;
                            if (frame.Misdetect != null)
                            {
                                frame.Misdetect[index] = true;
                            }
                            else
                            {
                                // A new misdetect array flags only the current camera. With 3
                                // cameras and index 1 it becomes [false, true, false].
                                frame.Misdetect = new bool[project.Cameras.Count];
                                for (int j = 0; j < frame.Misdetect.Length; j++)
                                {
                                    frame.Misdetect[j] = j == index;
                                }
                            }
                        }
                        frame.MarkerPosition3D = Vector3.Zero;
                        frame.MarkerPosition3DValid = false;
                        frame.IsInlier = false;
                        frame.Occlusion = null;
                    }
                }
            }
        }

        /// <summary>
        /// The solver callback carries the delay flag into OnProjectRefreshed as
        /// scaleAndFloorUpdated. A failed Update sets RequireFloorSetting.
        /// </summary>
        private void RefreshGroundPlaneSolver(bool delayed)
        {
            SetGroundPlaneSolver(new GroundPlaneSolver(project, Scene, (sender, e) => OnProjectRefreshed(sender, e, delayed), delayed));
            bool success;
            GetGroundPlaneSolver().Update(out success);
            RequireFloorSetting = !success;
        }

        private void OnProjectRefreshed(object sender, EventArgs e, bool scaleAndFloorUpdated)
        {
            // IsFloorCalibrated is read before the solver is set to null below; reordering these
            // lines would dereference null.
            if (!RequireFloorSetting && scaleAndFloorUpdated)
            {
                RequireFloorSetting = GetGroundPlaneSolver().IsFloorCalibrated;
            }
            SetGroundPlaneSolver(null);
            RefreshCalibration(false, true);
            OnPropertyChanged("GroundPointsFrameIndices");
            OnPropertyChanged("CameraSystemScale");
            OnPropertyChanged("IsGroundMarkedInCurrentFrame");
            OnPropertyChanged("IsLastGroundPoint");
            OnPropertyChanged("IsFirstGroundPoint");
            OnPropertyChanged("IsModified");
        }

        /// <summary>
        /// Gives the same refresh and notifications as OnProjectRefreshed, but without a solver,
        /// and always clears the floor requirement.
        /// </summary>
        private void ResetFloorSetting()
        {
            RequireFloorSetting = false;
            RefreshCalibration(false, true);
            OnPropertyChanged("GroundPointsFrameIndices");
            OnPropertyChanged("CameraSystemScale");
            OnPropertyChanged("IsGroundMarkedInCurrentFrame");
            OnPropertyChanged("IsLastGroundPoint");
            OnPropertyChanged("IsFirstGroundPoint");
            OnPropertyChanged("IsModified");
        }

        /// <summary>
        /// The correction is stored as the Y of the camera-system translation. The setter applies
        /// it and notifies only when the value actually changes.
        /// </summary>
        public float GroundHeightCorrection
        {
            get { return Project.MocapSessionCameraSystem.CameraSystemTranslation.Y; }
            set
            {
                if (value != GroundHeightCorrection)
                {
                    Project.MocapSessionCameraSystem.CameraSystemTranslation.Y = value;
                    ApplyGroundHeight();
                    OnPropertyChanged("GroundHeightCorrection");
                }
            }
        }

        /// <summary>
        /// The camera and scene views are compared before UpdateCameraPositions moves the cameras.
        /// When the scene view matched the current camera exactly, the camera index is re-applied
        /// afterwards so that the view follows the moved camera.
        /// </summary>
        private void ApplyGroundHeight()
        {
            Matrix view = Project.Cameras[project.CurrentCameraIndex].View;
            Matrix otherView = Scene.View;
            bool outOfTouch = (view.TranslationVector == otherView.TranslationVector) && (view.Forward == otherView.Forward) && (view.Up == otherView.Up);

            Project.UpdateCameraPositions(false);
            OnPropertyChanged("CalibrationFrames");
            if (outOfTouch)
            {
                SetCameraIndex(project.CurrentCameraIndex);
            }
        }

        /// <summary>
        /// Raises change notifications only; nothing is recomputed.
        /// </summary>
        private void RefreshAllViews()
        {
            OnPropertyChanged("CameraSystemScale");

            OnPropertyChanged("IsGroundMarkedInCurrentFrame");
            OnPropertyChanged("IsLastGroundPoint");
            OnPropertyChanged("IsFirstGroundPoint");

            OnPropertyChanged("IsModified");
        }

        /// <summary>
        /// Backed by isProjectDirty and notifies only on a real change.
        /// </summary>
        public bool RequireFloorSetting
        {
            get { return isProjectDirty; }
            set
            {
                if (value != isProjectDirty)
                {
                    isProjectDirty = value;
                    OnPropertyChanged("RequireFloorSetting");
                }
            }
        }

        /// <summary>
        /// Lists frame indices that are both marked as ground and hold a valid 3D marker. For flags
        /// [ground+valid, none, ground+invalid, ground+valid] the result is [0, 3]. Without
        /// calibration frames the list is empty.
        /// </summary>
        public List<int> GroundPointsFrameIndices
        {
            get { return (Project.CalibrationFrames == null) ? new List<int>(0) : Project.CalibrationFrames.Select((fr, index) => (fr.IsGroundPlane && fr.MarkerPosition3DValid) ? index : -1).Where(a => a != -1).ToList(); }
        }

        public float CameraSystemScale
        {
            get { return Project.MocapSessionCameraSystem.CameraSystemScale; }
            set
            {
                SetCameraSystemScale(value);
            }
        }

        /// <summary>
        /// An equal value returns without side effects. Any other value clears the scale
        /// requirement, stores the scale and refreshes calibration, including a camera position
        /// reset.
        /// </summary>
        void SetCameraSystemScale(float cameraSystemScale)
        {
            if (Project.MocapSessionCameraSystem.CameraSystemScale == cameraSystemScale) return;

            this.RequireScaleSetting = false;
            Project.MocapSessionCameraSystem.CameraSystemScale = cameraSystemScale;
            RefreshCalibration(false, true);
        }

        /// <summary>
        /// Camera positions are recomputed first, so the checker sees them. The completeness check
        /// runs only with more than one camera and with calibration frames present. The calibration
        /// entries are then re-pointed, not rebuilt.
        /// </summary>
        private void RefreshCalibration(bool delayed, bool resetCameraPositions)
        {
            Project.UpdateCameraPositions(delayed);

            if (Project.Cameras.Count > 1 && Project.CalibrationFrames != null && Project.MocapSessionCameraSystem.CalibrationResultIncomplete())
            {
                CalibrationChecker command = new CalibrationChecker(Project);
                command.Execute();
            }

            OnPropertyChanged("CalibrationFrames");
            OnPropertyChanged("GroundHeightCorrection");
            OnPropertyChanged("GroundPointsFrameIndices");
            RebuildCameraCalibrations(false);

            if (resetCameraPositions)
            {
                SetCameraIndex(project.CurrentCameraIndex);
            }
        }

        /// <summary>
        /// Backed by isSceneDirty and notifies only on a real change.
        /// </summary>
        public bool RequireScaleSetting
        {
            get { return isSceneDirty; }
            set
            {
                if (value != isSceneDirty)
                {
                    isSceneDirty = value;
                    OnPropertyChanged("RequireScaleSetting");
                }
            }
        }

        public bool CoordinateSystemMoveToolActivated
        {
            get { return AnimationEditor.EditorMode == EditorMode.CoordinateSystemMove; }
        }

        public void InvalidateCalibration()
        {
            OnPropertyChanged(StringLookup.Get(-2113652805));
        }

        /// <summary>
        /// With frames, the transform that best fits the T pose onto the current rigid-body pose is
        /// applied to the whole session. With no frames, nothing is applied, but the editor still
        /// receives the identity matrix.
        /// </summary>
        public void AlignToTPose()
        {
            Vector3 translation;
            Quaternion rotation;
            Matrix matrix;
            if (Project.FramesCount > 0)
            {
                PoseMath.GetBestFittedTransform(Character3D.TPose, CurrentMocapFrame.RigidBodyPose, out translation, out rotation);
                matrix = ApplyTransform(translation, rotation);
            }
            else
            {
                matrix = Matrix.Identity;
            }
            AnimationEditor.CoordinateTransformMatrixChanged(matrix);
        }

        /// <summary>
        /// Non-live sessions queue the transform in eventQueue before anything changes. All poses
        /// except T poses, the trajectory builder, the light and the camera-system rotation and
        /// translation move together. The scene view is pre-multiplied by the inverse matrix, so
        /// that a point p moved to p·M still projects as p·V and the picture stays put on screen.
        /// </summary>
        Matrix ApplyTransform(Vector3 translation, Quaternion rotation)
        {
            if (!ProjectDescriptor.IsLiveSession)
            {
                eventQueue.Push(this, translation, rotation);
            }
            ClearUndoHistory();
            Matrix matrix = TransformPoses(translation, rotation, true);
            UpdateCurrentFramePoses();
            Project.MarkerTrajectoryBuilder.Position = Vector3.TransformCoordinate(Project.MarkerTrajectoryBuilder.Position, matrix);
            lastLight.Position = Vector3.TransformCoordinate(lastLight.Position, matrix);
            // The new rotation is composed on the left of the stored one, and translations
            // accumulate, so repeated calls stack.
            Project.MocapSessionCameraSystem.CameraSystemRotation = rotation * Project.MocapSessionCameraSystem.CameraSystemRotation;
            Project.MocapSessionCameraSystem.CameraSystemTranslation += translation;
            this.scene.View = (Matrix.Invert(matrix) * scene.View);
            // The delayed calibration refresh, which leaves the camera index alone, runs only when
            // the project has cameras with user-defined positions.
            if (Project.Cameras != null)
            {
                if (Project.HasUserDefinedCameraPositions())
                {
                    RefreshCalibration(true, false);
                }
            }
            return matrix;
        }

        /// <summary>
        /// Applies the request with its translation negated and its rotation inverted, then reports
        /// the resulting matrix to the editor.
        /// </summary>
        private void OnTransformRequested(object sender, TransformArgs e)
        {
            Quaternion rotation = e.Rotation;
            rotation.Invert();
            Matrix matrix = ApplyTransform(-e.Translation, rotation);
            AnimationEditor.CoordinateTransformMatrixChanged(matrix);
        }

        /// <summary>
        /// The matrix is Translation·Rotation, so in SharpDX's row-vector convention points are
        /// translated first and then rotated; the rotation is also passed separately to each pose.
        /// Characters are indexed up to CharacterCount in both Project.Characters and
        /// characterMocaps, so the two must hold at least that many entries.
        /// </summary>
        internal Matrix TransformPoses(Vector3 translation, Quaternion rotation, bool keepTpose)
        {
            Matrix matrix = Matrix.Translation(translation) * Matrix.RotationQuaternion(rotation);
            int i, j;
            for (i = 0; i < CharacterCount; i++)
            {
                CharacterHeader header = Project.Characters[i];
                Character3D c = characterMocaps[i].Character;
                for (j = 0; j < header.Frames.Count; j++)
                {
                    foreach (Pose3D p in header.Frames[j].Poses)
                    {
                        if (p == null) continue;
                        // The character's own T pose is skipped by reference when keepTpose is
                        // set, so it stays the alignment reference.
                        if (keepTpose && p == c.TPose) continue;
                        p.Transform(matrix, rotation);
                    }
                }
            }
            return matrix;
        }

        /// <summary>
        /// The scene cameras are reset first, then the session camera system's stored transform.
        /// </summary>
        public void ResetCameraPositions(ResetCameraPositionsMode mode)
        {
            scene.ResetCameraPositions(mode);
            Project.MocapSessionCameraSystem.Reset();
        }
    }
}
