/*
 * Keeps the capture session's 3D scene, takes, region of interest and retargeted characters in
 * step with the project and the open video. UpdateSceneFromProject copies cameras, gyro sensors,
 * light, tracking options and visualizer bindings from the project into the scene, and
 * LoadProjectFile2 reaches it through SyncSceneFromProject. InitializeTakes turns the video's take
 * data into timeline clips and seeds untouched frames with poses built from recorded skeletons.
 * The region helpers grow the region of interest toward the current frame and snap it to take
 * boundaries. Target-character members swap the retargeting slot, clear cached KeyPose4 results
 * and refresh bound properties, so UpdateCharacterPose retargets again.
 */
using System.Linq;

public sealed partial class MotionCaptureSession : VideoPlayerBase, System.IDisposable, ITrackingSession, IPositionTracker
{
    public int LevelOfDetail
    {
        get
        {
            return Project.GetOptions().LevelOfDetail;
        }
        set
        {
            // Runs only on a real change. Tracking jobs are reset before the option changes, then
            // the visualizer and cost-function selection follow the new value and the scene
            // redraws.
            if (value != LevelOfDetail)
            {
                ResetTrackingJobs();
                Project.GetOptions().LevelOfDetail = value;
                scene.CharacterArrayVisualizer.LevelOfDetail = value;
                // Any level above zero marks the cost-function options selected; zero clears them.
                scene.CostFunctionOptions.SetSelected(value > 0);
                scene.DrawAndPresent();
                RaisePropertyChanged(ResourceStrings4.GetString(-194622941));
            }
        }
    }

    public bool IsNotReleaseLogic
    {
        get
        {
            return false;
        }
    }

    public ExportProfile TargetCharacterDescriptor
    {
        get
        {
            // With no actor collection there is no slot to read, so callers get null.
            if (actorCollection == null)
            {
                return null;
            }

            return actorCollection[SelectedCharacterIndex].GetTarget();
        }
    }

    public evveTix.EulerAngles.EulerAngles123 TargetCharacterOrientation
    {
        get
        {
            // Without a retargeting filter the getter yields default Euler angles and the setter
            // silently ignores the value.
            if (!HasMotionTransferProfile)
            {
                evveTix.EulerAngles.EulerAngles123 result = default(evveTix.EulerAngles.EulerAngles123);
                return result;
            }

            return actorCollection[SelectedCharacterIndex].GetFilter().GetRootRotation();
        }
        set
        {
            if (HasMotionTransferProfile)
            {
                actorCollection[SelectedCharacterIndex].GetFilter().SetRootRotation(value);
                // The rotation is written to the selected slot's filter first, then the animation
                // editor's End is called and the change is announced.
                animationEditor.End();
                RaisePropertyChanged(ResourceStrings4.GetString(-194618996));
            }
        }
    }

    public evveTix.CharacterAnimation.MotionTransfer.EditableBoneMap EditableBoneMap
    {
        get
        {
            if (!HasMotionTransferProfile)
            {
                return null;
            }

            return actorCollection[SelectedCharacterIndex].GetFilter().EditableBoneMap;
        }
    }

    public bool HasMotionTransferProfile
    {
        get
        {
            // False whenever the actor collection is missing; otherwise it asks the selected
            // character's slot.
            if (actorCollection != null)
            {
                return actorCollection[SelectedCharacterIndex].HasFilter();
            }

            return false;
        }
    }

    public bool AdvancedMotionTransferEnabled
    {
        get
        {
            return advancedTransfer;
        }
        set
        {
            // The flag is stored even without an actor collection, but it reaches the slots, is
            // committed and refreshes panels only when one exists. The notification is raised on
            // every set, changed or not.
            advancedTransfer = value;
            if (actorCollection != null)
            {
                actorCollection.SetEnabled(value);
                actorCollection.Commit();
                RefreshAllPanels();
            }

            RaisePropertyChanged(ResourceStrings4.GetString(-194618963));
        }
    }

    public bool SideBySideEnabled
    {
        get
        {
            return canToggleHandTracking;
        }
        set
        {
            // The field behind this property drives only the target visualizer's world matrix,
            // through UpdateSideBySideMatrix.
            if (canToggleHandTracking != value)
            {
                canToggleHandTracking = value;
                UpdateSideBySideMatrix();
                RaisePropertyChanged(ResourceStrings4.GetString(-194618943));
            }
        }
    }

    public bool IsBetaVersion
    {
        get
        {
            return false;
        }
    }

    public void ExportDiagnostics()
    {
        // Passes this session as the single argument of a call resolved through ResourceLoader's
        // invoker and resource stream.
        object[] array = new object[1] { this };
        global::ResourceLoader.GetInvoker().een(global::ResourceLoader.GetResourceStream(), "`O<4aYd(L3", array);
    }

    private void OnProjectChanged(object sender, System.EventArgs e)
    {
        // Change events that arrive while no project is set are ignored.
        if (Project != null)
        {
            SyncSceneFromProject();
        }
    }

    public bool IsDisposed
    {
        get
        {
            return disposed;
        }
        private set
        {
            disposed = value;
        }
    }

    public void Dispose()
    {
        // Resources are released only on the first call. Later calls skip the block and just set
        // the flag again.
        if (!IsDisposed)
        {
            if (GetVideoPlayer() != null)
            {
                GetVideoPlayer().Dispose();
            }

            if (frameTimer != null)
            {
                frameTimer.Dispose();
            }

            if (contentLoader != null)
            {
                contentLoader.Dispose();
            }

            // After the player, timer and loader are disposed, the helper teardown, tracking-state
            // reload, box-tracker reset and graphics flush run in this order.
            DisposeLiveStatusHelper();
            ReloadTrackingState();
            ResetBoxTracker();
            GraphicsExtensions.Flush();
        }

        IsDisposed = true;
    }

    protected override void OnVideoClosed()
    {
        // All four primary and secondary textures are cleared, so the scene keeps nothing from the
        // closed player.
        scene.PrimaryBackground = null;
        scene.PrimaryForeground = null;
        scene.SecondaryBackground = null;
        scene.SecondaryForeground = null;
    }

    protected override IVideoSession CreatePlayer(string fileName)
    {
        // Unsupported files yield null instead of a player.
        if (VideoPlayer.IsSupportedFile(fileName))
        {
            return new VideoPlayer(fileName, contentManager, Dispatcher, clipLoader);
        }

        return null;
    }

    private evveTix.CharacterAnimation.Pose3D CreateTPoseForCharacter(int characterIndex)
    {
        // The clone leaves the character's shared T-pose untouched.
        evveTix.CharacterAnimation.Pose3D pose3D = scene.GetCharacter3D(characterIndex).TPose.Clone();
        // Characters are spread 0.5 units apart on X around the origin. (Length - 1) is integer
        // math before the float division. With three characters the centre is 1, so indices 0, 1
        // and 2 move by -0.5, 0 and +0.5. With two, the centre is 0.5 and the offsets are -0.25
        // and +0.25.
        pose3D.Translation += new SharpDX.Vector3(0.5f * (characterIndex - ((Project.GetCharacters().Length - 1) / 2f)), 0f, 0f);
        return pose3D;
    }

    /// <summary>
    /// Makes each frame's cached poses fit the character's current bone count and returns true if
    /// any frame changed.
    /// </summary>
    private bool EnsurePoseCache(CharacterPoseController controller)
    {
        bool result = false;
        int count = controller.GetCharacter().Bones.Count;
        foreach (PoseStore item in controller.GetFrames())
        {
            // A missing or too-short KeyPose1 is replaced with a T-pose clone. KeyPose2 and
            // KeyPose3 are dropped instead of rebuilt. Arrays with at least as many rotations as
            // bones are kept.
            if (item.KeyPose1 == null || item.KeyPose1.Rotations.Length < count)
            {
                item.KeyPose1 = controller.GetCharacter().TPose.Clone();
                result = true;
            }

            if (item.KeyPose2 != null && item.KeyPose2.Rotations.Length < count)
            {
                item.KeyPose2 = null;
                result = true;
            }

            if (item.KeyPose3 != null && item.KeyPose3.Rotations.Length < count)
            {
                item.KeyPose3 = null;
                result = true;
            }
        }

        return result;
    }

    private void InitializeTakes()
    {
        // With no take data, or an empty first take list, playback just starts at frame 0.
        if (GetVideoPlayer().ActorAndTakeData == null)
        {
            FixedCurrentFrame = 0;
            return;
        }

        System.Collections.Generic.IReadOnlyList<zalleLixSkeletonModels.TakeData> readOnlyList = GetVideoPlayer().ActorAndTakeData.GetTake(0);
        if (readOnlyList == null || readOnlyList.Count == 0)
        {
            FixedCurrentFrame = 0;
            return;
        }

        int takeIndex = 0;
        foreach (zalleLixSkeletonModels.TakeData item in readOnlyList)
        {
            // takeIndex counts only the takes that were accepted, so skipped short takes leave no
            // gap in the takes track.
            AddTakeClips(item, ref takeIndex);
        }

        // The region of interest takes the first entry's range after clipping, whether or not that
        // entry was long enough to become a clip.
        Project.RegionOfInterest.SetBeginFrame(readOnlyList[0].BeginFrameIndex);
        Project.RegionOfInterest.SetEndFrame(readOnlyList[0].EndFrameIndex);
        FixedCurrentFrame = Project.RegionOfInterest.BeginFrame;
    }

    private void AddTakeClips(zalleLixSkeletonModels.TakeData take, ref int takeIndex)
    {
        // The take is clipped to the project's frame range before its length is checked.
        take.Clip(0, Project.FramesCount);
        // Takes spanning fewer than 10 frames are skipped. A take from 100 to 105 adds no clip and
        // does not advance takeIndex.
        if (take.EndFrameIndex - take.BeginFrameIndex >= 10)
        {
            // Existing clips are reused by position. A new clip is appended only when the track is
            // too short, named with the resource prefix and a 1-based number.
            if (takeIndex >= Project.GetTakesTrack().Count)
            {
                Project.GetTakesTrack().Add(new evveTix.CharacterAnimation.TimelineClip(ResourceStrings4.GetString(-194530289) + (takeIndex + 1)));
            }

            Project.GetTakesTrack()[takeIndex].SetBeginFrame(take.BeginFrameIndex);
            Project.GetTakesTrack()[takeIndex].SetEndFrame(take.EndFrameIndex);
            RefreshSkeletonPoses(take.BeginFrameIndex);
            takeIndex++;
        }
    }

    private void OnRegionChanged(object sender, System.EventArgs e)
    {
        RefreshSkeletonPoses(Project.RegionOfInterest.BeginFrame);
    }

    /// <summary>
    /// Seeds KeyPose1 and KeyPose2 at the given frame for each character whose KeyPose1 still
    /// equals its T-pose, ignoring translation, so frames that already hold a pose are kept.
    /// </summary>
    public void RefreshSkeletonPoses(int frame)
    {
        int fixedCurrentFrame = FixedCurrentFrame;
        // FixedCurrentFrame is moved to the target frame while the poses are built and restored
        // afterwards.
        FixedCurrentFrame = frame;
        zalleLixSkeletonModels.Kinect2.K2SkeletonFrame[] skeletons = GetVideoPlayer()?.Skeletons;
        if (skeletons != null && skeletons.Length != 0 && skeletons[0] != null && skeletons[0].Bodies != null)
        {
            // Body i feeds character i. The loop stops at whichever runs out first, characters or
            // bodies in the first skeleton frame.
            for (int i = 0; i < Project.GetCharacters().Length && skeletons[0].Bodies.Length > i; i++)
            {
                if (evveTix.CharacterAnimation.Pose3D.IsSamePoseExcludingTranslation(scene.GetCharacter3D(i).TPose, Project.GetCharacters()[i].Frames[frame].KeyPose1))
                {
                    // The pose is built from the first skeleton frame's body against the first
                    // project camera and the scene's joint-limit type.
                    evveTix.CharacterAnimation.Pose3D pose3D = PoseBuilder.BuildPose(skeletons[0].Bodies[i], false, scene.GetCharacter3D(i), Project.GetCameras()[0], Scene.JointLimitsType, false);
                    // Separate clones are stored, so KeyPose1 and KeyPose2 never share one
                    // instance.
                    Project.GetCharacters()[i].Frames[frame].KeyPose1 = pose3D.Clone();
                    Project.GetCharacters()[i].Frames[frame].KeyPose2 = pose3D.Clone();
                }
            }
        }

        FixedCurrentFrame = fixedCurrentFrame;
    }

    private void UpdateSceneFromProject()
    {
        // With a video open, calibration projects show the calibration background textures and
        // others the normal ones. With no video, both backgrounds are null.
        TextureBuffer[] primaryBackground = (IsVideoOpen ? ((Project.GetSubKind() != evveTix.MotionCapture.ProjectSubKind.Calibration) ? GetVideoPlayer().PrimaryBackgroundTextures : GetVideoPlayer().PrimaryCalibrationBackgroundTextures) : null);
        scene.PrimaryBackground = primaryBackground;
        scene.SecondaryBackground = ((!IsVideoOpen) ? null : ((Project.GetSubKind() != evveTix.MotionCapture.ProjectSubKind.Calibration) ? GetVideoPlayer().SecondaryBackgroundTextures : GetVideoPlayer().SecondaryCalibrationBackgroundTextures));
        velveMex.IDepthToColorApproximation[] depthToColorApproximations = (IsVideoOpen ? GetVideoPlayer().DepthToColorApproximations : null);
        velveMex.IDepthToCameraSpaceTable[] depthToCameraSpaceTables = (IsVideoOpen ? GetVideoPlayer().DepthToCameraSpaceTables : null);
        IDepthSensorInfo[] depthCameraCalibrations = (IsVideoOpen ? GetVideoPlayer().DepthCameraCalibrations : null);
        // The depth tables are passed together. All three are null when no video is open.
        scene.SetCalibrationTables(depthToColorApproximations, depthToCameraSpaceTables, depthCameraCalibrations);
        UpdateCameras();
        UpdateGyroSensors();
        scene.Light = Project.GetLight();
        scene.NotifyPending();
        // Foot and head tracking are on only when their mode is Track. Ground collisions are the
        // inverse of the disabled flag.
        scene.FootTrackingEnabled = Project.GetOptions().FootTrackingMode == evveTix.MotionCapture.TrackingMode.Track;
        scene.GroundCollisionsEnabled = !Project.GetOptions().GroundCollisionsDisabled;
        scene.ShoulderTrackingEnabled = Project.GetOptions().ShoulderTrackingEnabled;
        scene.SpineFlexibility = Project.GetOptions().SpineFlexibility;
        scene.HeadTrackingEnabled = Project.GetOptions().HeadTrackingMode == evveTix.MotionCapture.TrackingMode.Track;
        scene.UseOldTrackingAlgorithm = Project.GetOptions().UseOldTrackingAlgorithm;
        scene.UseGaussianCostForTracking = Project.GetOptions().UseGaussianCostForTracking;
        scene.JointLimitsType = Project.GetOptions().JointLimitsType;
        scene.PredictionType = Project.GetOptions().PredictionType;
        // Every body part is switched on for tracking, whatever the options say.
        scene.TrackTorso = true;
        scene.TrackHead = true;
        scene.TrackLeftArm = true;
        scene.TrackRightArm = true;
        scene.TrackLeftLeg = true;
        scene.TrackRightLeg = true;
        scene.MarkerLayer.Project = Project;
        scene.SkeletonLayer.Project = Project;
        scene.CameraArrayVisualizer.TrackedObjects = Project.GetFrames();
        scene.BoneDirectionsLayer.Animation = Project;
        scene.BoneDirectionsLayer.Character = Character3D;
        scene.BoneDirectionsLayer.HighlightClip = scene.CharacterArrayVisualizer.GetStrobeRange();
        scene.CharacterArrayVisualizer.GetStrobeRange().Parent = MainTimelineTrack;
        // The strobe range gets the main timeline track as parent and zero duration, and it also
        // serves as the bone-direction layer's highlight clip.
        scene.CharacterArrayVisualizer.GetStrobeRange().Duration = System.TimeSpan.Zero;
        scene.CharacterArrayVisualizer.SetHighlightRange(Project.RegionOfInterest);
        // Each call adds another redraw handler to the highlight range and a property-change
        // handler per character.
        scene.CharacterArrayVisualizer.GetHighlightRange().PropertyChanged += delegate
        {
            scene.DrawAndPresent();
        };
        for (int j = 0; j < project.GetCharacters().Length; j++)
        {
            scene.CharacterArrayVisualizer[j].Frames = Project.GetCharacters()[j].Frames;
            scene.CharacterArrayVisualizer[j].ActorProperties.PropertyChanged += delegate
            {
                RaisePropertyChanged(ResourceStrings4.GetString(-194619028));
            };
        }

        scene.Kinect3DBoardVisualizer.Project = Project;
        scene.ResetSelection();
        // Selection is cleared and the first character selected after every rebuild.
        SelectedCharacterIndex = 0;
    }

    private void UpdateCameras()
    {
        if (IsVideoOpen && GetVideoPlayer().CameraModelNames != null)
        {
            // Model names from the player are copied onto project cameras by matching index.
            for (int i = 0; i < Project.GetCameras().Count; i++)
            {
                Project.GetCameras()[i].ModelName = GetVideoPlayer().CameraModelNames[i];
            }
        }

        scene.Cameras = Project.GetCameras();
        scene.SetCurrentCameraIndex(0);
        // Calibrations are synced once after the primary cameras are set and again after the
        // secondary camera list changes.
        SyncCameraCalibrations(true);
        MotionProject project = this.project;
        CharacterViewport viewport = scene;
        evveTix.Optics.Camera[] cameras;
        if (IsVideoOpen && GetVideoPlayer().SecondaryVideoHeaders != null)
        {
            System.Collections.Generic.IEnumerable<IVideoConfig> secondaryVideoHeaders = GetVideoPlayer().SecondaryVideoHeaders;
            System.Func<IVideoConfig, int, evveTix.Optics.Camera> selector = BuildCameraFromCalibration;
            // One secondary camera is built per secondary video header, in header order, with the
            // header's position passed as the index.
            cameras = System.Linq.Enumerable.ToArray<evveTix.Optics.Camera>(System.Linq.Enumerable.Select<IVideoConfig, evveTix.Optics.Camera>(secondaryVideoHeaders, selector));
        }
        else
        {
            cameras = null;
        }

        System.Collections.Generic.IList<evveTix.Optics.Camera> secondaryCameras = cameras;
        // The same array, or null when there is no video or no headers, goes to both the viewport
        // and the project.
        viewport.SecondaryCameras = cameras;
        project.SetCameraList(secondaryCameras);
        SyncCameraCalibrations(true);
    }

    private void UpdateGyroSensors()
    {
        // Gyro sensors are built only for the primary track. Other tracks get an empty array.
        if (ProjectDescriptor.IsPrimaryTrack())
        {
            GyroSensorFactory factory = new GyroSensorFactory();
            factory.characters = (from c in CharacterMocaps
                                  select c.GetCharacter()).ToArray();
            factory.headers = Project.GetGyroSensors();
            // Numbers run from 1 to the layout's gyro count, one sensor each. A count of 3 creates
            // sensors for 1, 2 and 3, sharing the characters and the project's sensor headers.
            scene.GyroSensors = System.Linq.Enumerable.Range(1, Project.GetVideoLayout().GyroCount).Select<int, evveTix.MotionCapture.GyroSensor>(factory.CreateGyroSensor).ToArray();
        }
        else
        {
            scene.GyroSensors = new evveTix.MotionCapture.GyroSensor[0];
        }

        // The gyro visualizer shows only while a video is open.
        scene.GyroVisualizer.SetVisible(IsVideoOpen);
    }

    internal void GetRegionFrames(bool fromStart, out int beginFrame, out int endFrame)
    {
        // With fromStart, the begin frame is the current frame and the end is the region's end
        // after expansion. Otherwise the end is the current frame and the begin comes from the
        // region.
        if (fromStart)
        {
            beginFrame = CurrentFrame;
            ExpandRegionStart(beginFrame);
            endFrame = Project.RegionOfInterest.EndFrame;
        }
        else
        {
            endFrame = CurrentFrame;
            ExpandRegionEnd(endFrame);
            beginFrame = Project.RegionOfInterest.BeginFrame;
        }
    }

    private void ExpandRegionStart(int frame)
    {
        // Before the region, the begin moves back to the frame. If that frame lies in a different
        // take than the old begin, the end snaps to that take's end. Region 200..300 in take
        // 150..350 with frame 100 in take 50..140 becomes 100..140.
        if (frame < Project.RegionOfInterest.BeginFrame)
        {
            evveTix.CharacterAnimation.TimelineClip at = Takes.GetAt(Project.RegionOfInterest.BeginFrame);
            Project.RegionOfInterest.SetBeginFrame(frame);
            evveTix.CharacterAnimation.TimelineClip at2 = Takes.GetAt(frame);
            if (at2 != null && at2 != at)
            {
                Project.RegionOfInterest.SetEndFrame(at2.EndFrame);
            }
        }
        else
        {
            // A frame inside the region changes nothing.
            if (frame <= Project.RegionOfInterest.EndFrame)
            {
                return;
            }

            // Past the end, the region restarts at the frame and ends where its take ends, or at
            // the last project frame when no take covers it. Region 10..20 with frame 50 in take
            // 40..80 becomes 50..80.
            Project.RegionOfInterest.SetBeginFrame(frame);
            evveTix.CharacterAnimation.TimelineClip at3 = Takes.GetAt(frame);
            if (at3 != null)
            {
                Project.RegionOfInterest.SetEndFrame(at3.EndFrame);
            }
            else
            {
                Project.RegionOfInterest.SetEndFrame(Project.FramesCount - 1);
            }
        }
    }

    private void ExpandRegionEnd(int frame)
    {
        // The mirror of ExpandRegionStart. A later frame pushes the end out and, in a different
        // take, snaps the begin to that take's begin.
        if (frame > Project.RegionOfInterest.EndFrame)
        {
            evveTix.CharacterAnimation.TimelineClip at = Takes.GetAt(Project.RegionOfInterest.EndFrame);
            Project.RegionOfInterest.SetEndFrame(frame);
            evveTix.CharacterAnimation.TimelineClip at2 = Takes.GetAt(frame);
            if (at2 != null && at2 != at)
            {
                Project.RegionOfInterest.SetBeginFrame(at2.BeginFrame);
            }
        }
        else
        {
            if (frame >= Project.RegionOfInterest.BeginFrame)
            {
                return;
            }

            // Before the region, it ends at the frame and begins at its take's start, or at frame
            // 0 when no take covers it.
            Project.RegionOfInterest.SetEndFrame(frame);
            evveTix.CharacterAnimation.TimelineClip at3 = Takes.GetAt(frame);
            if (at3 != null)
            {
                Project.RegionOfInterest.SetBeginFrame(at3.BeginFrame);
            }
            else
            {
                Project.RegionOfInterest.SetBeginFrame(0);
            }
        }
    }

    public bool RequireLightSetting
    {
        get
        {
            // Projects with no layout or with depth data never report this.
            if (Project == null || Project.GetVideoLayout() == null || Project.GetVideoLayout().HasDepth)
            {
                return false;
            }

            if (keyLight == null)
            {
                return true;
            }

            // With a key light stored, this is true only while the project light's position and
            // ambient intensity both equal the key light's.
            return Project.GetLight().Position == keyLight.Position && Project.GetLight().AmbientLightIntensity == keyLight.AmbientLightIntensity;
        }
    }

    public void ResetLightPosition()
    {
        // The light moves to the point unprojected from the viewport centre, one pixel up-left, at
        // depth 0.
        Scene.Light.Position = Scene.Unproject(new SharpDX.Vector3(Scene.DefaultViewport.Width / 2f - 1f, Scene.DefaultViewport.Height / 2f - 1f, 0f));
        Scene.NotifyPending();
        Scene.DrawAndPresent();
    }

    public void LoadProjectFile2(string path)
    {
        // Files in the primary group supply only cameras and light. Any other file is loaded as a
        // full binary project.
        if (FileTypes.PrimaryFileGroup.IsMatchExtension(path))
        {
            Project.LoadCamerasAndLight(path);
        }
        else
        {
            Project.LoadBinary(path);
        }

        UpdateCameras();
        scene.Light = Project.GetLight();
        scene.NotifyPending();
        if (Project.GetSubKind() == evveTix.MotionCapture.ProjectSubKind.Calibration)
        {
            // Calibration projects reset the camera scale to 1 before the scene is synced.
            ApplyCameraScale(1f);
        }

        SyncSceneFromProject();
    }

    private AnimationClipBase LoadMotionResource(string name, string path)
    {
        return (AnimationClipBase)global::ResourceLoader.GetInvoker().ejl(global::ResourceLoader.GetResourceStream(), "agSXeYd(JN", new object[3] { this, name, path });
    }

    public void SetTargetCharacterDescriptor(ExportProfile profile)
    {
        if (actorCollection == null)
        {
            return;
        }

        // The slot is replaced even when no retargeter is created. The target skeleton is then
        // null and the side-by-side matrix is left as it was.
        MotionRetargeter retargeter = profile.CreateProfile(scene.Character3D, GraphicsDevice, GetTrackingDataByName);
        Skeleton skeleton = ((retargeter == null) ? null : retargeter.GetBoneMapping());
        actorCollection[SelectedCharacterIndex] = new CharacterSlot(profile, retargeter);
        scene.SetTargetCharacter(skeleton);
        if (retargeter != null)
        {
            // Going through the property setter commits the retargeter's leg-IK flag to every slot
            // and refreshes the panels.
            AdvancedMotionTransferEnabled = retargeter.enableLegIk;
        }

        if (skeleton != null)
        {
            UpdateSideBySideMatrix();
        }

        for (int i = 0; i < Project.GetFrames().Count; i++)
        {
            // Cached KeyPose4 results are cleared on every project frame, so UpdateCharacterPose
            // retargets KeyPose1 again for the new profile.
            Project.GetFrames()[i].KeyPose4 = null;
        }

        RefreshAllPanels();
    }

    private void RefreshAllPanels()
    {
        RaisePropertyChanged(ResourceStrings4.GetString(-194619377));
        RaisePropertyChanged(ResourceStrings4.GetString(-194618996));
        RaisePropertyChanged(ResourceStrings4.GetString(-194619345));
        RaisePropertyChanged(ResourceStrings4.GetString(-194619339));
        RaisePropertyChanged(ResourceStrings4.GetString(-194618963));
        // After the five property notifications, streaming is stopped.
        StopStreaming();
    }

    private void UpdateCharacterPose(int characterIndex)
    {
        // Only characters whose slot has a retargeting filter get a target pose. Others skip
        // straight to the streaming check.
        if (actorCollection?[characterIndex]?.HasFilter() ?? false)
        {
            Skeleton skeleton = scene.GetTargetCharacter(characterIndex);
            if (Project.GetFrames().Count > 0)
            {
                // A cached KeyPose4 at the current frame is used as it stands. Without it, that
                // frame's KeyPose1 is retargeted each time.
                evveTix.CharacterAnimation.Pose3D pose3D = characterMocaps[characterIndex].GetFrames()[CurrentFrame].KeyPose4;
                if (pose3D == null)
                {
                    evveTix.CharacterAnimation.Pose3D pose3D2 = characterMocaps[characterIndex].GetFrames()[CurrentFrame].KeyPose1;
                    skeleton.CurrentPose = actorCollection[characterIndex].GetFilter().RetargetPose(pose3D2);
                }
                else
                {
                    skeleton.CurrentPose = pose3D;
                }
            }
            else
            {
                // With no project frames, the live character pose is retargeted instead.
                evveTix.CharacterAnimation.Pose3D currentPose = Character3D.CurrentPose;
                skeleton.CurrentPose = actorCollection[characterIndex].GetFilter().RetargetPose(currentPose);
            }
        }

        if (characterIndex == SelectedCharacterIndex)
        {
            // The streaming state is refreshed for the selected character, whether or not it has a
            // filter.
            UpdateStreamingState(false);
        }
    }

    private void UpdateAllCharacterPoses()
    {
        for (int i = 0; i < scene.CharacterCount; i++)
        {
            UpdateCharacterPose(i);
        }
    }

    private void UpdateCurrentFramePoses()
    {
        // A negative current frame means there is no frame to show, so nothing is updated.
        if (CurrentFrame < 0)
        {
            return;
        }

        for (int i = 0; i < characterMocaps.Length; i++)
        {
            // Characters with fewer frames than the current index keep their previous pose.
            if (CurrentFrame < characterMocaps[i].GetFrames().Count)
            {
                characterMocaps[i].GetCharacter().CurrentPose = characterMocaps[i].GetFrames()[CurrentFrame].KeyPose1;
                UpdateCharacterPose(i);
            }
        }
    }

    private void UpdateSideBySideMatrix()
    {
        // Side-by-side mode shifts the target characters one unit along X. Otherwise they overlay
        // the source at identity.
        scene.TargetCharacterArrayVisualizer.SetWorldMatrix((!canToggleHandTracking) ? SharpDX.Matrix.Identity : SharpDX.Matrix.Translation(SharpDX.Vector3.UnitX));
    }
}
