/*
 * Holds the movement direction of the selected timeline take, along with helpers for tracking
 * algorithms, the biomech tab, frame export and calibration events. The selected take is kept in
 * MovementDirectionSelectedTake. MovementDirectionValue returns that take's stored angle, or
 * derives one from the KeyPose1 translations at its begin and end frames. Writing the value copies
 * it between the take and the project's region of interest. Both setters raise property-change
 * notifications and invoke the movement-direction handlers, which IPositionTracker clients
 * subscribe to through lock-free attach and detach helpers. ResetMovementDirectionToCurrentFrame
 * reselects the take under the current frame and then fires the selection handlers, which the
 * tracker interface exposes as its lost event.
 */
using evveTix.Biomech.Editor;
using zensaNix.ProcessingProgressBar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Calibration;
using evveTix.Optics;
using cytaRia;
using SharpDX.Toolkit.Graphics;
using Vector3 = SharpDX.Vector3;
using BoundingBox = brideRo.BoundingBox;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
    private BatchViewModel CreateTimelineHelper() => new BatchViewModel(this);

    public ProcessingProgressBarViewModel ProcessingProgress => progressViewModel;

    public GpuViewModel GpuHints => frameSource;

    public BiomechEditor BiomechEditor => biomechEditor;

    private BiomechEditor CreateBiomechEditor() => new BiomechEditor(this);

    public TrialBannerViewModel BiomechHider => (TrialBannerViewModel)global::ResourceLoader.GetInvoker().Evaluate(global::ResourceLoader.GetResourceStream(), @"aLAUeYd(L\", new object[] { this });

    public Visibility BiomechTabVisibility
    {
        get => biomechTabVisibility;
        private set
        {
            // Assigning the same value returns early, so no change notification is raised.
            if (biomechTabVisibility == value)
                return;
            biomechTabVisibility = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194620291));
        }
    }

    private void UpdateBiomechTabVisibility()
    {
        // The tab is Visible only when both sources report 0; any other value on either side
        // collapses it.
        BiomechTabVisibility = BiomechHider.TabVisibility == 0 && ProjectDescriptor.BiomechTabVisibility == 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    public void WriteBiomechSnapshot() => global::ResourceLoader.GetInvoker().Execute(global::ResourceLoader.GetResourceStream(), @"Dmm*`Yd(Kd", new object[] { this });

    /// <summary>
    /// True when either Gaussian tracking or NvAR can be applied.
    /// </summary>
    public bool IsMultipleAlgorithmsAvailable => IsGaussianTrackingAvailable || CanApplyNvAR;

    private static string GetAlgorithmDescription(TrackingAlgorithm value)
    {
        // Reads the DescriptionAttribute of the enum member through reflection; a member without
        // that attribute makes the Description access throw NullReferenceException.
        return value.GetType().GetMember(value.ToString())[0].GetCustomAttribute<DescriptionAttribute>().Description;
    }

    private IEnumerable<TrackingAlgorithm> EnumerateTrackingAlgorithms()
    {
        // Only the two auto-recover variants are yielded, so SupportedTrackingAlgorithms never
        // lists Fast or Standard, although CurrentTrackingAlgorithm can return them.
        yield return TrackingAlgorithm.FastWithAutoRecover;
        yield return TrackingAlgorithm.StandardWithAutoRecover;
    }

    /// <summary>
    /// Evaluated lazily: each enumeration reruns the iterator and the reflection lookup for every
    /// entry.
    /// </summary>
    public IEnumerable<KeyValuePair<TrackingAlgorithm, string>> SupportedTrackingAlgorithms =>
        EnumerateTrackingAlgorithms().Select(x => new KeyValuePair<TrackingAlgorithm, string>(x, GetAlgorithmDescription(x)));

    /// <summary>
    /// Not stored; decoded from two flags. UseGaussianCostForTracking picks Fast over Standard and
    /// AutoRecoverWithAI adds auto-recover. The setter writes both flags, and an unknown value
    /// throws NotSupportedException before either flag changes.
    /// </summary>
    public TrackingAlgorithm CurrentTrackingAlgorithm
    {
        get
        {
            if (UseGaussianCostForTracking)
                return AutoRecoverWithAI ? TrackingAlgorithm.FastWithAutoRecover : TrackingAlgorithm.Fast;
            return AutoRecoverWithAI ? TrackingAlgorithm.StandardWithAutoRecover : TrackingAlgorithm.Standard;
        }
        set
        {
            switch (value)
            {
                case TrackingAlgorithm.Fast:
                    UseGaussianCostForTracking = true;
                    AutoRecoverWithAI = false;
                    break;
                case TrackingAlgorithm.FastWithAutoRecover:
                    UseGaussianCostForTracking = true;
                    AutoRecoverWithAI = true;
                    break;
                case TrackingAlgorithm.Standard:
                    UseGaussianCostForTracking = false;
                    AutoRecoverWithAI = false;
                    break;
                case TrackingAlgorithm.StandardWithAutoRecover:
                    UseGaussianCostForTracking = false;
                    AutoRecoverWithAI = true;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }

    private static bool LoadRegistryFlag()
    {
        // Defaults to false when nothing is stored; the result is cached in cachedNvArSupport so
        // StoreRegistryFlag reads the registry at most once.
        var value = RegistryHelper.RestoreBooleanValue(ResourceStrings4.GetString(-194620264), false);
        cachedNvArSupport = value;
        return value;
    }

    private static void StoreRegistryFlag(bool value)
    {
        // Compares against the cached value, loading it first if the cache is empty, so the
        // registry is written only when the value really changes.
        if (value == (cachedNvArSupport ?? LoadRegistryFlag())) return;
        RegistryHelper.StoreValueForCurrentUser(ResourceStrings4.GetString(-194620264), value);
        cachedNvArSupport = value;
    }

    public float? MovementDirectionValue
    {
        // Returns the take's stored angle in degrees, else the direction computed from its poses,
        // and null only when no take is selected.
        get
        {
            if (MovementDirectionSelectedTake?.MovementDirection is Angle direction)
                return direction.degrees;

            if (MovementDirectionSelectedTake != null)
                return ComputeMovementDirection(MovementDirectionSelectedTake).degrees;

            return default(float?);
        }
        set
        {
            var directionValue = Angle.FromNullableDegrees(value);

            var take = MovementDirectionSelectedTake;

            if (directionValue != null && take != null)
            {
                // A value approximately equal to the computed direction is stored as null, so the
                // take keeps following its poses; e.g. if poses give 90 degrees and 90 is entered,
                // MovementDirection becomes null.
                if (directionValue.Value.IsApproximately(ComputeMovementDirection(take)))
                    directionValue = default(Angle?);
            }

            // With no take, or no change from the stored value, nothing is written and no event is
            // raised.
            if (take != null && take.MovementDirection != directionValue)
            {
                take.MovementDirection = directionValue;

                var regionOfInterest = project?.RegionOfInterest;
                // A take that covers the whole region of interest passes its value to the region;
                // e.g. a take over frames 0–500 with a region of 100–400 copies its direction
                // there. Clearing to null is never propagated.
                if (!ReferenceEquals(take, regionOfInterest)
                    && regionOfInterest != null && directionValue != null
                    && take.BeginFrame <= regionOfInterest.BeginFrame
                    && take.EndFrame >= regionOfInterest.EndFrame)
                {
                    regionOfInterest.MovementDirection = directionValue;
                }
                else if (ReferenceEquals(take, regionOfInterest) &&
                         directionValue != null)
                {
                    // When the region itself is edited, every take lying fully inside it receives
                    // the same value.
                    if (Takes != null)
                    {
                        foreach (var takeInRegionOfInterest in Takes)
                        {
                            if (takeInRegionOfInterest.BeginFrame >= regionOfInterest.BeginFrame
                            && takeInRegionOfInterest.EndFrame <= regionOfInterest.EndFrame)
                                takeInRegionOfInterest.MovementDirection = directionValue;
                        }
                    }
                }

                // Notifications follow the propagation, so listeners read the take and region
                // already updated.
                RaisePropertyChanged(ResourceStrings4.GetString(-194620250));
                movementDirectionChangedHandlers?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public TimelineClip MovementDirectionSelectedTake
    {
        get
        {
            return selectedClip;
        }
        set
        {
            // Compared by reference; reassigning the same take raises nothing.
            if (!ReferenceEquals(value, selectedClip))
            {
                selectedClip = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194620221));
                // The value notification is raised as well, because the displayed direction
                // depends on which take is selected.
                RaisePropertyChanged(ResourceStrings4.GetString(-194620250));
                movementDirectionChangedHandlers?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public void ResetMovementDirectionToCurrentFrame()
    {
        var currentFrame = CurrentFrame;
        var prevTake = MovementDirectionSelectedTake;
        // Picks the first take in Takes order that contains the current frame, falling back to the
        // region of interest when none does or Takes is null.
        MovementDirectionSelectedTake = Takes?.FirstOrDefault(x => x.Contains(currentFrame)) ??
                                        project?.RegionOfInterest;

        // Reselecting the same take leaves the setter silent, but a take without a stored angle
        // has its direction recomputed from poses on each read, so listeners are told to re-read
        // it.
        if (prevTake != null && ReferenceEquals(MovementDirectionSelectedTake, prevTake))
        {
            if (MovementDirectionSelectedTake.MovementDirection == null)
            {
                RaisePropertyChanged(ResourceStrings4.GetString(-194620250));
                movementDirectionChangedHandlers?.Invoke(this, EventArgs.Empty);
            }
        }

        // Selection handlers fire on every call, even when the selection did not change.
        selectionChangedHandlers?.Invoke(this, EventArgs.Empty);
    }

    Angle? IPositionTracker.GetTimestamp()
    {
        // Exposes the movement direction as an Angle, converted through the degrees value in both
        // directions.
        return Angle.FromNullableDegrees(MovementDirectionValue);
    }

    void IPositionTracker.SetTimestamp(Angle? direction)
    {
        MovementDirectionValue = direction?.degrees;
    }

    void IPositionTracker.AddStateChangedHandler(EventHandler handler)
    {
        // The tracker's state-changed event maps onto the movement-direction handlers.
        AttachMovementDirectionChanged(handler);
    }

    void IPositionTracker.RemoveStateChangedHandler(EventHandler handler)
    {
        DetachMovementDirectionChanged(handler);
    }

    private void AttachMovementDirectionChanged(EventHandler handler)
    {
        // Lock-free add: combine with a snapshot and publish with CompareExchange only if the
        // field still holds that snapshot, otherwise retry with the newer value, so concurrent
        // attaches never drop a handler. The other three helpers use the same loop.
        EventHandler current = movementDirectionChangedHandlers;
        EventHandler original;
        do
        {
            original = current;
            var combined = (EventHandler)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref movementDirectionChangedHandlers, combined, original);
        } while (current != original);
    }

    private void DetachMovementDirectionChanged(EventHandler handler)
    {
        EventHandler current = movementDirectionChangedHandlers;
        EventHandler original;
        do
        {
            original = current;
            // Delegate.Remove drops the last occurrence of the handler; removing one that is not
            // attached leaves the list as it is, and the loop ends after one exchange.
            var remaining = (EventHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref movementDirectionChangedHandlers, remaining, original);
        } while (current != original);
    }

    Vector3 IPositionTracker.GetPosition()
    {
        // Returns the KeyPose1 translation at the take's begin frame, or Vector3.Zero when there
        // is no take, no frames, a begin frame beyond the frame count, or no pose there.
        var take = MovementDirectionSelectedTake;

        var poseSet = project?.GetFrames();
        if (take == null || poseSet == null || poseSet.Count == 0)
            return Vector3.Zero;

        var firstFramePose = take.BeginFrame < poseSet.Count
            ? poseSet[take.BeginFrame]?.KeyPose1
            : null;

        if (firstFramePose is null)
            return Vector3.Zero;

        return firstFramePose.Translation;
    }

    void IPositionTracker.AddLostHandler(EventHandler handler)
    {
        // The tracker's lost event maps onto the selection-changed handlers.
        AttachSelectionChanged(handler);
    }

    void IPositionTracker.RemoveLostHandler(EventHandler handler)
    {
        DetachSelectionChanged(handler);
    }

    private void AttachSelectionChanged(EventHandler handler)
    {
        EventHandler current = selectionChangedHandlers;
        EventHandler original;
        do
        {
            original = current;
            var combined = (EventHandler)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref selectionChangedHandlers, combined, original);
        } while (current != original);
    }

    private void DetachSelectionChanged(EventHandler handler)
    {
        EventHandler current = selectionChangedHandlers;
        EventHandler original;
        do
        {
            original = current;
            var remaining = (EventHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref selectionChangedHandlers, remaining, original);
        } while (current != original);
    }

    internal Angle GetMovementDirectionOrDefault(TimelineClip take)
    {
        // A stored direction wins; otherwise the angle is derived from the take's poses.
        if ((take != null) && take.MovementDirection != null)
            return take.MovementDirection.Value;

        return ComputeMovementDirection(take);
    }

    internal Angle ComputeMovementDirection(TimelineClip take)
    {
        // Returns Angle.RightAngle whenever either endpoint pose is unavailable; otherwise the
        // angle of the vector from the begin-frame translation to the end-frame translation, e.g.
        // (0,0,0) to (2,0,1) gives FromDirection of (2,0,1).
        var poseSet = project?.GetFrames();
        if (poseSet == null || poseSet.Count == 0)
            return Angle.RightAngle;

        // A frame index at or past the frame count yields null, which leads to the RightAngle
        // fallback.
        var frame0Pose = take.BeginFrame < poseSet.Count ? poseSet[take.BeginFrame]?.KeyPose1 : null;
        var frame1Pose = take.EndFrame < poseSet.Count ? poseSet[take.EndFrame]?.KeyPose1 : null;

        if (frame0Pose == null || frame1Pose == null)
            return Angle.RightAngle;

        return Angle.FromDirection(frame1Pose.Translation - frame0Pose.Translation);
    }

    public void SaveFrameImage(Window owner)
    {
        // Does nothing without an open video or when the dialog is cancelled.
        if (!IsVideoOpen)
            return;

        string fileName;
        using (var sfd = new FileSaveDialogWrapper())
        {
            var dialogResult = sfd.ShowDialog(owner);
            // GetValueOrDefault treats a null dialog result as a cancel.
            if (!dialogResult.GetValueOrDefault())
                return;
            fileName = sfd.GetFileName();
        }

        // All three lookups use Project.currentMarkerIndex, so camera, foreground and background
        // belong to the same view.
        Camera camera = Project.GetCameras()[Project.currentMarkerIndex];
        Texture2DBase foreground = Scene.PrimaryForeground[Project.currentMarkerIndex];
        TextureBuffer background = Scene.PrimaryBackground[Project.currentMarkerIndex];

        using (var builder = new DepthLookupBuilder(camera, Scene.GetDepthCorrectionShifts(Project.currentMarkerIndex)))
        {
            // Correction tables are built from the foreground and the background (cast to
            // Texture2D) before the builder's intrinsics are written with the BinaryWriter.
            builder.BuildCorrectionTables(foreground, (Texture2D)background, scene.Content);
            // File.Create truncates an existing file, so no leftover tail stays after what is
            // written.
            using (var stream = File.Create(fileName))
            using (var writer = new BinaryWriter(stream))
            {
                builder.GetIntrinsics().Save(writer);
            }
        }
    }

    public IntPtr GetWindowHandle() => windowHandle;

    private void ApplyFramesOnUiThread()
    {
        // Wait blocks the calling thread until the dispatcher has run the pose copy.
        Dispatcher.InvokeAsync(new Action(ApplyRegionOfInterestPoses)).Wait();
    }

    private void ApplyRegionOfInterestPoses()
    {
        // For each character, copies the filtered 3D pose of every frame in the region of interest
        // (both ends included) into all three key-pose slots, skips frames without one, then
        // rebuilds gap segments at the project frame rate.
        for (var i = 0; i < CharacterCount; i++)
        {
            var begin = Project.RegionOfInterest.BeginFrame;
            var end = Project.RegionOfInterest.EndFrame;
            for (var frame = begin; frame <= end; frame++)
            {
                var pose = Project.GetFrames()[frame].GetFilteredPose3D();

                if (pose == null)
                    continue;

                Project.GetFrames()[frame].KeyPose2 = pose;
                Project.GetFrames()[frame].KeyPose3 = pose;
                // KeyPose1 is the slot that GetPosition and ComputeMovementDirection read.
                Project.GetFrames()[frame].KeyPose1 = pose;
            }

            PoseGapFiller.BuildSegments(this, Project.FrameRate);
        }
    }

    private BoundingBox? GetBoundingBox(int characterIndex, int frame)
    {
        // Null when the frame has no raw DNN entry, or when that entry holds no valid body pose
        // for the character.
        if (!Project.GetFrames()[frame].GetPoseEntries().ContainsKey(PoseStore.DnnPoseKind.Raw))
            return default(BoundingBox?);

        if (Project.GetFrames()[frame].GetPoseEntries()[PoseStore.DnnPoseKind.Raw].TryGetBodyPose(characterIndex, out PoseStore.BodyPose pose)
            && pose.IsValid)
            return pose.GetBoundingBox();

        return default(BoundingBox?);
    }

    private void ReleaseResourcesIfAlive()
    {
        // Skipped once the session is disposed.
        if (!IsDisposed)
            OnActorPropertiesChanged();
    }

    private void CloseSafely()
    {
        // Pauses playback with Play(false) unless the session is already disposed.
        if (!IsDisposed)
            Play(false);
    }

    private CharacterPoseController CreateTakeController(int index)
    {
        return new CharacterPoseController(project, scene.GetCharacter3D(index), index);
    }

    private bool HasGroundPlaneAfterFrame(CalibrationFrame calibration, int frame)
    {
        // Frames at or before CurrentFrame always give false; later frames give true if any
        // ground-plane flag is set.
        if (frame > CurrentFrame)
            return calibration.IsGroundPlane.Any(n => n);

        return false;
    }

    private void HandleProjectChanged(object sender, EventArgs e)
    {
        // Completes calibration with the third argument false.
        CompleteCalibration(sender, e, false);
    }

    private void HandleSessionEnded(object sender, EventArgs e)
    {
        // Reports elapsed time only while an operation is active and a subscriber exists. The
        // active operation is cleared only if it sent the event, and tracking stops in every case.
        if (CalibrationCompleted != null && GetActiveOperation() != null)
        {
            var args = new CalibrationEventArgs();
            args.SetElapsed(GetActiveOperation().GetElapsedTime());
            args.SetEnabled(true);
            CalibrationCompleted.Invoke(sender, args);
        }

        if (ReferenceEquals(sender, GetActiveOperation()))
            SetActiveOperation(null);

        StopTracking();
    }

    private void HandleTrackingChanged(object sender, EventArgs e)
    {
        OnDnnPassCompleted(sender);
    }

    private bool TryRecoverFromException(Exception exception)
    {
        // Without an active operation nothing is shown and false reports the exception as
        // unhandled; otherwise the operation is stopped and switched to recovery.
        if (GetActiveOperation() == null)
            return false;

        MessageDialog.ShowError(ResourceStrings4.GetString(-194620185), exception.Message);
        GetActiveOperation().Stop();
        GetActiveOperation().EnableRecovery();
        return true;
    }

    private void RaiseErrorRaised(object sender, FramesPerSecondEventArgs e)
    {
        if (CalibrationCompleted == null)
            return;

        var args = new CalibrationEventArgs();
        // Elapsed time comes from the event arguments rather than the active operation.
        args.SetElapsed(e.GetElapsed());
        args.SetEnabled(true);
        CalibrationCompleted.Invoke(sender, args);
    }

    private void RaiseExportCompleted(object sender, EventArgs e)
    {
        if (CalibrationCompleted == null)
            return;

        var args = new CalibrationEventArgs();
        args.SetElapsed(GetActiveOperation().GetElapsedTime());
        // The result is null once the operation is done; otherwise a summary is computed from the
        // project.
        args.SetResult(GetActiveOperation().IsDone() ? null : CalibrationSummary.Compute(Project));
        CalibrationCompleted.Invoke(sender, args);
    }

    private void SetBiomechEnabled(object sender, EventArgs e)
    {
        // Saves the project file, passing false.
        SaveProjectFile(false);
    }

    private void SetVideoOpacityValue(float value)
    {
        scene.VideoOpacity = value;
    }

    private float GetVideoOpacityValue()
    {
        return scene.VideoOpacity;
    }

    private void SetDepthOpacityValue(float value)
    {
        scene.DepthOpacity = value;
    }

    private Camera BuildCameraFromCalibration(IVideoConfig config, int cameraIndex)
    {
        var camera = new Camera
        {
            ResolutionWidth = config.GetWidth(),
            ResolutionHeight = config.GetHeight()
        };

        // Resolution always comes from config. Field-of-view values come from config when
        // VideoPlayer.HasValidCalibration accepts it, otherwise from the project camera at
        // cameraIndex.
        camera.HorizontalFieldOfViewInDegrees = VideoPlayer.HasValidCalibration(config)
            ? (float)config.GetFocalLength().Value
            : Project.GetCameras()[cameraIndex].HorizontalFieldOfViewInDegrees;
        camera.VerticalFieldOfViewInDegrees = VideoPlayer.HasValidCalibration(config)
            ? (float)config.GetDistortion().Value
            : Project.GetCameras()[cameraIndex].VerticalFieldOfViewInDegrees;
        // Position, rotation and model name are always taken from the project camera.
        camera.Position = Project.GetCameras()[cameraIndex].Position;
        camera.Rotation = Project.GetCameras()[cameraIndex].Rotation;
        camera.ModelName = Project.GetCameras()[cameraIndex].ModelName;
        return camera;
    }

    private AnimationClipBase GetTrackingDataByName(string name)
    {
        // Loads the named motion resource with a fixed second argument read from ResourceStrings4.
        return LoadMotionResource(name, ResourceStrings4.GetString(-194619633));
    }

    private bool IsCalibrationFrameValid(int index)
    {
        // An index at or past the catalog size returns false instead of indexing the list.
        if (index >= ActionCatalog.IndexedItems.Count)
            return false;

        return CheckTrackingPermission(ActionCatalog.IndexedItems[index]);
    }
}
