/*
 * Holds the small state objects that the session's methods fill in and then hand out as delegates
 * or event handlers. Several of them queue per-frame work (tracking, pose application, height
 * estimation) on the viewer's Dispatcher and block until it has run. Others chain DNN, skeleton
 * and marker passes through tick and completion events, or carry timing, import and sensor
 * helpers. Most classes expose public fields that must be set before their method is used as a
 * callback. CameraPairMetrics is the one public type: it turns pairs of camera view directions
 * into cross-length and dot values, and ReprojectionScorer and ComputeScore fold these into a
 * spread score for a camera subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
    /// <summary>
    /// Returns whatever CheckTrackingPermission gives for TakeClipItem; no camera state is read
    /// here.
    /// </summary>
    private bool IsReferenceCameraSet()
    {
        bool result = this.CheckTrackingPermission(ActionCatalog.TakeClipItem);
        return (result);
    }

    /// <summary>
    /// Applies DNN tracking to every frame of an inclusive range on the viewer's dispatcher,
    /// blocking the caller until the range is done.
    /// </summary>
    private sealed class FrameRangeContext
    {
        public MotionCaptureSession viewer;
        public int firstFrame;
        public int lastFrame;
        public System.Action cachedAction;
        internal void RunOnDispatcher()
        {
            // The delegate is built on the first call and reused afterwards, so repeated calls
            // allocate nothing new.
            if (this.cachedAction == null)
            {
                this.cachedAction = new System.Action(this.ProcessFrameRange);
            }
            this.viewer.Dispatcher.InvokeAsync(this.cachedAction).Wait();
        }

        internal void ProcessFrameRange()
        {
            int i = default(int);
            // Both ends are inclusive: firstFrame 3 and lastFrame 5 tracks frames 3, 4 and 5, and
            // a lastFrame below firstFrame runs nothing.
            for (i = this.firstFrame; i <= this.lastFrame; i = i + 1)
            {
                this.viewer.ApplyDnnTrackingToFrame(i);
            }
        }
    }

    /// <summary>
    /// Plays a FramePlayer that tracks each frame as it plays. When the player ticks or completes,
    /// it redraws the scene, writes back the pass count captured at construction and forwards the
    /// event to PassCompleted.
    /// </summary>
    private sealed class SequencePlayback
    {
        private readonly MotionCaptureSession viewer;
        private readonly FramePlayer sequence;
        private readonly int savedPasses;
        public SequencePlayback(MotionCaptureSession viewer, bool isPreview)
        {
            this.viewer = viewer;
            // Captured once: the larger of the current pass count and the scene classification,
            // e.g. 2 and 3 gives 3. OnSequenceEnded writes this value back, so it can exceed the
            // value the session had before playback.
            this.savedPasses = global::System.Math.Max(viewer.TrajectoryFilterPasses, PoseSmoother.ClassifyScene(viewer));
            this.sequence = new FramePlayer(viewer, isPreview, ResourceStrings4.GetString(-194629086), new global::System.Action<FramePlayer>(OnSequenceFrame), true);
            // One handler listens to both ticks and completion, and it detaches itself from both,
            // so only the first of these events ends the sequence.
            this.sequence.AddTicked(new global::System.EventHandler<FramesPerSecondEventArgs>(OnSequenceEnded));
            this.sequence.AddCompleted(new global::System.EventHandler<FramesPerSecondEventArgs>(OnSequenceEnded));
        }

        public void ActivateSequence()
        {
            // Call this after construction, once the handlers above are attached.
            this.viewer.BeginJob(this.sequence);
        }

        private void OnSequenceEnded(object sender, FramesPerSecondEventArgs args)
        {
            // Removing a newly built delegate works because delegates with the same target and
            // method compare equal.
            this.sequence.RemoveTicked(new global::System.EventHandler<FramesPerSecondEventArgs>(this.OnSequenceEnded));
            this.sequence.RemoveCompleted(new global::System.EventHandler<FramesPerSecondEventArgs>(this.OnSequenceEnded));
            this.viewer.Scene.DrawAndPresent();
            this.viewer.TrajectoryFilterPasses = this.savedPasses;
            // The handler is copied to a local, so the null check and the call see the same
            // delegate.
            var handler = this.viewer.PassCompleted;
            if (handler == null)
            {
                return;
            }
            handler(sender, args);
        }

        private void OnSequenceFrame(FramePlayer player)
        {
            // Tracks the frame the viewer is on, then calls Execute on the same player to go on.
            this.viewer.ApplyDnnTrackingToFrame(viewer.CurrentFrame);
            this.sequence.Execute();
        }
    }

    /// <summary>
    /// Reports the clip through OnCompleted(false), unless the owning session is already disposed,
    /// in which case the callback is skipped.
    /// </summary>
    private sealed class ClipDisposer
    {
        public MotionCaptureSession.ISessionCallbacks clip;
        public string name;
        public MotionCaptureSession owner;
        internal void DisposeClip()
        {
            if (this.owner.IsDisposed)
            {
                return;
            }
            this.clip.OnCompleted(false);
        }
    }

    /// <summary>
    /// Detects poses on the current frame and can estimate body height from the raw pose. It then
    /// seeds both key poses from the filtered 3D pose; estimationFailed is set when no filtered
    /// pose is found.
    /// </summary>
    private sealed class BodyHeightEstimation
    {
        public MotionCaptureSession viewer;
        public bool useRawPose;
        public bool estimationFailed;
        public System.Action cachedAction;
        internal void RunOnDispatcher()
        {
            if (this.cachedAction == null)
            {
                this.cachedAction = new System.Action(this.EstimateBodyHeight);
            }
            this.viewer.Dispatcher.InvokeAsync(this.cachedAction).Wait();
        }

        internal void EstimateBodyHeight()
        {
            // Detection runs first so the frame entry read next holds this frame's poses.
            this.viewer.DetectPoses(viewer.CurrentFrame, MotionCaptureSession.PoseRefreshMode.Default);
            // The entry may be null; the null-conditional reads below let a null frame fall
            // through to the failure branch.
            PoseStore frame = this.viewer.Project.GetFrames()[this.viewer.CurrentFrame];
            if (this.useRawPose)
            {
                if ((frame?.GetPoseData(PoseStore.DnnPoseKind.Raw)) != null)
                {
                    var estimator = new global::brideRo.SkeletonBasedBodyHeightEstimator(true, 1, (double)(1.7000000476837158));
                    estimator.RegisterPose(frame.GetPoseData(PoseStore.DnnPoseKind.Raw));
                    // With no height estimate, the character height is left as it was and no
                    // filtered pose is recomputed.
                    if (estimator.HeightEstimation != null)
                    {
                        evveTix.CharacterAnimation.Character3D bodyShape = this.viewer.GetCharacter3D(0);
                        // One value goes to both the character shape and the actor properties,
                        // keeping them equal, and the frame's poses are then rebuilt for it.
                        this.viewer.ActorProperties.Height = bodyShape.Height = (float)estimator.HeightEstimation.Value;
                        this.viewer.UpdateCurrentFramePoses();
                        // The filtered pose is recomputed for the resized character and written to
                        // every pose kind of this frame.
                        if ((frame?.GetPoseData(PoseStore.DnnPoseKind.Filtered)) != null)
                        {
                            var pose = this.viewer.ApplyDnnPose(PoseStore.DnnPoseKind.Filtered, 0, bodyShape, frame, null);
                            frame.SetPose3DForAllKinds(pose);
                        }
                    }
                }
            }
            // This runs whether or not height estimation ran, so useRawPose false still seeds the
            // key poses.
            var poseRaw = frame?.GetPose3D(PoseStore.DnnPoseKind.Filtered);
            if (poseRaw != null)
            {
                // Each key pose gets its own clone, so editing one leaves the other and the stored
                // pose unchanged.
                frame.KeyPose2 = poseRaw.Clone();
                frame.KeyPose1 = poseRaw.Clone();
            }
            else
            {
                this.estimationFailed = true;
            }
        }
    }

    private sealed class JointPositionReader
    {
        public global::brideRo.PoseData3[] poses;
        /// <summary>
        /// Gives null both for a missing pose and for a NaN position, so callers handle a single
        /// "no value" case.
        /// </summary>
        internal Vector3? GetJointPosition(int poseIndex, int joint)
        {
            Vector3? position = this.poses[poseIndex]?.JointPositionsM[joint];
            if (position.HasValue && !NumericsExtensions.IsNaN(position.Value))
            {
                return position;
            }
            return null;
        }
    }

    private sealed class VideoRecording
    {
        public MotionCaptureSession viewer;
        public int frameIndex;
        public string clipName;
        public evveTix.CharacterAnimation.TimelineClip clip;
        public evveTix.Video.AviEncodingSettings encodingSettings;
        public System.Action onComplete;
        internal void UpdateSkinOpacity(int i)
        {
            // Opacity goes to full at half the frame rate rounded up: 25 fps gives frame 13, and
            // 30 fps gives frame 15.
            if (i == (int)(global::System.Math.Ceiling((double)(this.viewer.Project.FrameRate / 2d))))
            {
                this.viewer.SkinOpacity = 1f;
            }
        }

        internal void ContinueRecording(object sender, FramesPerSecondEventArgs args)
        {
            // Chains the export on to the next frame and passes along the same clip, settings and
            // completion callback.
            this.viewer.ExportVideoSegment(this.frameIndex + 1, this.clipName, this.clip, this.encodingSettings, this.onComplete);
        }

        internal void OnRecordingFinished(object sender, FramesPerSecondEventArgs args)
        {
            // onComplete must be set before this fires, since Invoke is called on it directly.
            this.onComplete.Invoke();
        }
    }

    private sealed class PassState
    {
        public MotionCaptureSession viewer;
        public int passIndex;
        public int passCount;
        internal void OnPlaybackTick(object sender, global::System.EventArgs args)
        {
            // Events from anything but the active operation are ignored, so a pass that has been
            // replaced cannot move the chain on.
            if (sender != viewer.GetActiveOperation()) return;
            // A finished operation raises CalibrationCompleted with its elapsed time and ends the
            // chain. Otherwise the operation is cleared and the next pass starts.
            if (viewer.GetActiveOperation().IsDone())
            {
                if (viewer.CalibrationCompleted != null)
                {
                    var calibrationArgs = new CalibrationEventArgs();
                    calibrationArgs.SetElapsed(viewer.GetActiveOperation().GetElapsedTime());
                    calibrationArgs.SetEnabled(true);
                    viewer.CalibrationCompleted.Invoke(viewer, calibrationArgs);
                }
                viewer.SetActiveOperation(null);
                return;
            }
            viewer.SetActiveOperation(null);
            // A handler built for pass 1 starts pass 2, with the same total passCount.
            viewer.StartDnnPass(passIndex + 1, passCount);
        }
    }

    private sealed class FrameInsertContext
    {
        public int count;
        public int offset;
        public MotionCaptureSession.FrameTiming timeline;
        public System.Func<System.TimeSpan, System.TimeSpan> timeConverter;
        internal global::System.TimeSpan GetFrameTime(global::System.TimeSpan span)
        {
            // Counts back from the end of the list: with 10 timestamps, count 4 and offset 1 it
            // returns index 7, the second of the last four.
            return this.timeline.timestamps[this.timeline.timestamps.Count - this.count + this.offset];
        }
    }

    private sealed class CalibrationLoader
    {
        public ExportOptions options;
        public SemanticVersion version;
        internal bool TryLoadCalibration(IDataProbe probe)
        {
            // The found version is written straight into the field through the out parameter, so
            // after any call, including a failed one, it holds whatever the probe assigned.
            return probe.TryFindEntry(this.options, out this.version);
        }
    }

    private sealed class FrameRateImport
    {
        public MotionCaptureSession viewer;
        public string fileName;
        public bool synchronized;
        internal void ImportFrameRate()
        {
            double frameRate;
            // Timestamps and the frame rate are read together. The rate sets both FrameRate and
            // the time per frame, e.g. 30 fps gives one thirtieth of a second.
            List<TimeSpan[]> timestamps = this.viewer.ReadFrameTimestamps(this.fileName, out frameRate);
            this.viewer.Project.FrameRate = frameRate;
            this.viewer.Project.SetTimePerFrame(cytaRia.TimeSpanHelper.FromSecondsPrecise(1d / frameRate));
            // synchronized keeps the result of aligning the read timestamps with the project.
            this.synchronized = this.viewer.SynchronizeFrameTimes(timestamps);
        }
    }

    private sealed class JointConfidenceReader
    {
        public global::brideRo.PoseData2 pose;
        internal float GetJointConfidence(int joint)
        {
            // pose must be set and joint must be within JointConfidences.
            return this.pose.JointConfidences[joint];
        }
    }

    private sealed class CameraMatchFilter
    {
        public PlaybackTiming filter;
        internal bool MatchesFilter(IDataProbe probe)
        {
            // The && short-circuits, so TryAccept only runs on probes that report open.
            return (probe.IsOpen()) && (probe.TryAccept(this.filter));
        }
    }

    private sealed class TrackerFactory
    {
        public bool useAlternate;
        public bool useSecondary;
        public MotionCaptureSession viewer;
        internal TimedProcess CreateTracker()
        {
            // Two flags pick one of four trackers: both set gives ProjectTask, useAlternate alone
            // gives ClampedRangeSampler, useSecondary alone gives PoseSequenceValidator, and
            // neither gives RegionOfInterestEvaluation.
            var tracker = this.useAlternate ? ((this.useSecondary) ? new ProjectTask(this.viewer) : ((TimedProcess)(new ClampedRangeSampler(this.viewer)))) : ((this.useSecondary) ? new PoseSequenceValidator(this.viewer) : (TimedProcess)(new RegionOfInterestEvaluation(this.viewer)));
            // Ticks and completion both report through PassCompleted as it is at creation
            // time.
            tracker.AddTicked(this.viewer.PassCompleted);
            tracker.AddCompleted(this.viewer.PassCompleted);
            return tracker;
        }
    }

    private sealed class FrameTiming
    {
        public System.Collections.Generic.List<global::System.TimeSpan> timestamps;
        public global::System.TimeSpan endTime;
        public int firstIndex;
        public int lastFrameIndex;
        public int frameCount;
        internal bool IsAfterStart(TimeSpan time)
        {
            // Needs at least one timestamp, because index 0 is read with no check.
            return (time >= this.timestamps[0]);
        }

        internal bool IsBeforeEnd(TimeSpan time)
        {
            // Both bounds are inclusive: a time equal to the first timestamp or to endTime counts
            // as inside.
            return (time <= this.endTime);
        }

        internal PoseStore GetLastFrame(evveTix.MotionCapture.Persistence.CharacterHeader header)
        {
            // lastFrameIndex is read as one-based, so 5 returns Frames[4]. The deep clone leaves
            // the header's frame untouched.
            return header.Frames[this.lastFrameIndex - 1].DeepClone();
        }
    }

    private sealed class StatusMessenger
    {
        public string message;
        public MotionCaptureSession viewer;
        internal void ShowStatusMessage()
        {
            // The warning is owned by the session's window and shows the stored message.
            MessageDialog.ShowWarning(this.viewer.ownerWindow, ResourceStrings4.GetString(-194628823), this.message);
        }
    }

    private sealed class ReprojectionScorer
    {
        public MotionCaptureSession.BoardCalibrator viewer;
        public brideRo.PoseData2[] poses2D;
        public System.Tuple<double, double>[,] pairDistances;
        public int frameIndex;
        public Vector32[] cameras;
        public double[] weights;
        public float threshold;
        /// <summary>
        /// Scores one camera subset. It marks the cameras and returns a fixed 1000 at once if any
        /// of them has no 2D pose. Otherwise it divides the second value of the subset
        /// triangulation by the subset's spread score.
        /// </summary>
        internal float ComputeError(int[] cameraIndices)
        {
            var marked = new bool[viewer.Project.GetCameraCount()];
            for (int i = 0; i < cameraIndices.Length; i++)
            {
                if (poses2D[cameraIndices[i]] == null)
                {
                    return (float)(1000f);
                }
                marked[cameraIndices[i]] = true;
            }
            double maxDisp = MotionCaptureSession.CameraPairMetrics.ComputeSpreadScore(marked, this.pairDistances);
            var score = MotionCaptureSession.SolveSubsetTriangulation(frameIndex, marked, cameras, poses2D, weights, viewer.GetCameraViews(), viewer.Project.GetCameras().ToArray());
            // With one camera no pair is compared, so the spread score is 0 and the division gives
            // infinity, or NaN if the triangulation value is also 0.
            return (float)(score.Item2 / maxDisp);
        }

        internal bool MatchesThreshold(System.Collections.Generic.KeyValuePair<int[], float> kv)
        {
            // Matches only entries whose score is exactly equal to threshold, so a value that
            // differs by rounding does not match.
            return kv.Value == this.threshold;
        }
    }

    private sealed class ProjectLoadContext
    {
        public MotionCaptureSession viewer;
        public ProjectSettings source;
        internal void OnSceneChanged(object sender, System.EventArgs args)
        {
            // ProjectOpened is true only when a source settings object was supplied.
            this.viewer.FinishLoading(sender, new MotionCaptureSession.ChangeEventArgs { ProjectOpened = this.source != null });
        }
    }

    private sealed class ApplyHeadContext
    {
        public MotionCaptureSession viewer;
        public int frameIndex;
        public System.Action cachedAction;
        internal void RunOnDispatcher()
        {
            if (this.cachedAction == null)
            {
                this.cachedAction = new System.Action(this.ApplyFrame);
            }
            this.viewer.Dispatcher.InvokeAsync(this.cachedAction).Wait();
        }

        internal void ApplyFrame()
        {
            // Foot-bone rotations are reset before the feet pose is applied, so the new pose
            // starts from cleared rotations.
            this.viewer.ResetJointRotations(this.frameIndex, this.viewer.footBoneIndices);
            this.viewer.ApplyFeetPose(this.frameIndex, true, true, true);
        }
    }

    private sealed class ViewportSettingsApplier
    {
        public ViewSettingsSnapshot settings;
        public MotionCaptureSession viewer;
        public bool showDimensions;
        internal void ApplyViewportSettings()
        {
            this.settings.ApplyTo(this.viewer);
            // This is set after ApplyTo, so the flag overrides whatever the snapshot set.
            this.viewer.ShowViewportDimensions = this.showDimensions;
        }
    }

    private sealed class JointReprojector
    {
        public brideRo.PoseData2[] poses2D;
        public IPointTracker projector;
        public brideRo.PoseData3[] poses3D;
        internal Vector3? ReprojectJoint(int i, int c)
        {
            // i selects the pose and c the joint; the pixel position is unprojected through
            // projector into the matching 3D slot.
            var v = this.poses2D[i].JointPositionsPx[c];
            SharpDX.Vector3? target = this.projector.TryUnproject(VectorConversions.ToSharpDXVector2(v));
            Vector3? position = target.HasValue ? VectorConversions.ToNumericsVector3(target.Value) : null;
            if (position != null)
            {
                this.poses3D[i].JointPositionsM[c] = position.Value;
            }
            else
            {
                // A failed unprojection stores InvalidVector3 rather than keeping an earlier
                // value, and null is returned to the caller.
                this.poses3D[i].JointPositionsM[c] = NumericsExtensions.InvalidVector3;
            }
            return position;
        }
    }

    private sealed class DispatchContext
    {
        public MotionCaptureSession viewer;
        public float framesPerSecond;
        internal void UpdateFrameRate()
        {
            this.viewer.LiveStatus.CameraFramesPerSecond = this.framesPerSecond;
        }
    }

    private sealed class GyroSensorFactory
    {
        public evveTix.CharacterAnimation.Character3D[] characters;
        public evveTix.MotionCapture.Persistence.GyroSensorHeader[] headers;
        internal evveTix.MotionCapture.GyroSensor CreateGyroSensor(int i)
        {
            var g = new evveTix.MotionCapture.GyroSensor(i, characters);
            // Sensor numbers are one-based against headers: sensor 1 takes headers[0]. With no
            // headers array, or i past its length, the sensor keeps its default header.
            var gh = this.headers != null && i <= this.headers.Length ? this.headers[i - 1] : null;
            if (gh != null)
            {
                g.Header = gh;
            }
            return g;
        }
    }

    /// <summary>
    /// Measures how differently two cameras see the same point. For each camera pair it stores the
    /// cross-product length and the dot product of their view directions.
    /// </summary>
    public sealed class CameraPairMetrics
    {
        private readonly evveTix.Optics.Camera[] cameras;
        public CameraPairMetrics(evveTix.Optics.Camera[] cameras)
        {
            this.cameras = cameras;
        }

        private System.Tuple<double, double> ComputePairMetrics(Vector2 point2_1, int camera1, Vector2 point2_2, int camera2)
        {
            var camera1_ = this.cameras[camera1];
            var camera2_ = this.cameras[camera2];
            var ray_1 = VectorConversions.ToNumericsVector3(MotionCaptureSession.ToRayDirection(point2_1, camera1_));
            var ray_2 = VectorConversions.ToNumericsVector3(MotionCaptureSession.ToRayDirection(point2_2, camera2_));
            return this.ComputeCrossAndDot(ray_1, ray_2);
        }

        private System.Tuple<double, double> ComputePairMetrics(Vector3 point, int camera1, int camera2)
        {
            var camera1_ = this.cameras[camera1];
            var camera2_ = this.cameras[camera2];
            var normal_1 = Vector3.Normalize(point - VectorConversions.ToNumericsVector3(camera1_.Position));
            var normal_2 = Vector3.Normalize(point - VectorConversions.ToNumericsVector3(camera2_.Position));
            return this.ComputeCrossAndDot(normal_1, normal_2);
        }

        private System.Tuple<double, double> ComputeCrossAndDot(Vector3 normal_1, Vector3 normal_2)
        {
            // For unit vectors these are the sine and cosine of the angle between them:
            // perpendicular directions give (1, 0) and parallel ones give (0, 1).
            return System.Tuple.Create<double, double>((double)(Vector3.Cross(normal_1, normal_2).Length()), (double)(Vector3.Dot(normal_1, normal_2)));
        }

        /// <summary>
        /// Only pairs with i below j are computed and mirrored, so [i,j] and [j,i] share one tuple.
        /// The diagonal and any pair with a null pose stay null.
        /// </summary>
        public System.Tuple<double, double>[,] BuildPairMatrix(global::brideRo.PoseData2[] poses, int joint)
        {
            var displacementMatrix = new System.Tuple<double, double>[this.cameras.Length, this.cameras.Length];
            for (int i = 0; i < this.cameras.Length; i++)
            {
                for (int j = i + 1; j < this.cameras.Length; j++)
                {
                    if ((poses[i] != null) && (poses[j] != null))
                    {
                        var displacement = this.ComputePairMetrics(poses[i].JointPositionsPx[joint], i, poses[j].JointPositionsPx[joint], j);
                        displacementMatrix[i, j] = displacement;
                        displacementMatrix[j, i] = displacement;
                    }
                }
            }
            return displacementMatrix;
        }

        /// <summary>
        /// Same layout as the pose overload, but only pairs of marked cameras are filled, using
        /// normalized directions from each camera position to point.
        /// </summary>
        public System.Tuple<double, double>[,] BuildPairMatrix(bool[] marked, Vector3 point)
        {
            var displacementMatrix = new System.Tuple<double, double>[this.cameras.Length, this.cameras.Length];
            for (int i = 0; i < this.cameras.Length; i++)
            {
                for (int j = i + 1; j < this.cameras.Length; j++)
                {
                    if (marked[i] && marked[j])
                    {
                        var displacement = this.ComputePairMetrics(point, i, j);
                        displacementMatrix[i, j] = displacement;
                        displacementMatrix[j, i] = displacement;
                    }
                }
            }
            return displacementMatrix;
        }

        /// <summary>
        /// Takes the largest sine and the smallest cosine over marked pairs. Every marked pair must
        /// have a tuple in displacements, or the read below fails.
        /// </summary>
        public static double ComputeSpreadScore(bool[] marked, System.Tuple<double, double>[,] displacements)
        {
            double maximum = 0d;
            double minimum = 1d;
            for (int i = 0; i < marked.Length; i++)
            {
                for (int j = i + 1; j < marked.Length; j++)
                {
                    if (marked[i] && marked[j])
                    {
                        maximum = global::System.Math.Max(displacements[i, j].Item1, maximum);
                        minimum = global::System.Math.Min(displacements[i, j].Item2, minimum);
                    }
                }
            }
            // A negative cosine (angle over 90 degrees) gives penalty -cos, otherwise (1 - cos) /
            // 10. Example: largest sine 0.8 and smallest cosine 0.6 give penalty 0.04, and the
            // score is 0.8 * 0.2 = 0.16. With no marked pair the penalty is 0 and so is the score.
            double penalty = minimum < 0d ? -minimum : ((1d - minimum) / 10d);
            return (double)(maximum * global::System.Math.Sqrt(penalty));
        }

        public static float ComputeScore(bool[] marked, System.Tuple<double, double>[,] displacements, double disp)
        {
            float p = 0f;
            // Only disp strictly between 0 and 1 scores; anything else returns 0.
            if (disp > 0d && disp < 1d)
            {
                double dispPenalty = global::System.Math.Pow(global::System.Math.Log10(disp), 3d);
                double maxDisp = ComputeSpreadScore(marked, displacements);
                // log10 of disp is negative and stays negative when cubed, so the factor 1 +
                // 1/cube is below 1 and clamped at 0. With disp 0.01 the cube is -8 and the factor
                // 0.875, so a spread of 0.16 gives 0.58 * 0.875 = 0.5075, while disp 0.5 gives a
                // factor below 0 and scores 0.
                p = (0.5f + (float)(maxDisp) * 0.5f) * (float)(global::System.Math.Max(0d, 1d + 1d / dispPenalty));
            }
            return (float)(p);
        }
    }

    private sealed class ApplyHandsContext
    {
        public MotionCaptureSession viewer;
        public int frameIndex;
        public System.Action cachedAction;
        internal void RunOnDispatcher()
        {
            if (this.cachedAction == null)
            {
                this.cachedAction = new System.Action(this.ApplyFrameChange);
            }
            this.viewer.Dispatcher.InvokeAsync(this.cachedAction).Wait();
        }

        internal void ApplyFrameChange()
        {
            // Hand-bone rotations are reset first, so the hands pose is applied over cleared
            // rotations.
            this.viewer.ResetJointRotations(this.frameIndex, this.viewer.handBoneIndices);
            this.viewer.ApplyHandsPose(this.frameIndex, true, true, true);
        }
    }

    private sealed class NewCalibrationState
    {
        public MotionCaptureSession viewer;
        public bool useSkeleton;
        public int index;
        internal void OnPrimaryChanged(object sender, FramesPerSecondEventArgs args)
        {
            // Nothing starts unless PrepareMarkerDetection succeeds. Then pass 1 of the skeleton
            // or DNN chain starts, with index in the slot where PassState passes its pass count.
            if (!viewer.PrepareMarkerDetection())
            {
                return;
            }
            if (this.useSkeleton)
            {
                this.viewer.StartSkeletonPass(1, this.index);
            }
            else
            {
                this.viewer.StartDnnPass(1, this.index);
            }
        }

        internal void OnSecondaryChanged(object sender, FramesPerSecondEventArgs args)
        {
            if (!viewer.PrepareMarkerDetection())
            {
                return;
            }
            // A secondary change starts marker pass 2 under the same precondition.
            this.viewer.StartMarkerPass(2);
        }

        internal void RaiseStatusChanged(object sender, FramesPerSecondEventArgs args)
        {
            if (this.viewer.CalibrationCompleted != null)
            {
                var calibrationArgs = new CalibrationEventArgs();
                // The elapsed time comes from the event arguments, and sender is forwarded as the
                // event source.
                calibrationArgs.SetElapsed(args.GetElapsed());
                calibrationArgs.SetEnabled(true);
                this.viewer.CalibrationCompleted(sender, calibrationArgs);
            }
        }
    }

    private sealed class HeadPoseContext
    {
        public PoseStore frames;
        internal brideRo.PoseData3 GetPose3D(int i)
        {
            // Returns the predicted pose only when the filtered entry has a valid body pose at
            // index i; otherwise it returns null.
            if (this.frames.GetFilteredEntry().TryGetBodyPose(i, out var pd) && pd.IsValid)
            {
                return pd.GetPredictedPose();
            }
            return null;
        }
    }
}
