/*
 * Turns events from one MotionCaptureSession into script events for the subscribers of a single
 * changed event. Attach stores the session and hooks eight session and editor events. Each handler
 * builds a JSON-attributed payload, either from the event args or from the session's current
 * state, and wraps it with ScriptEvent.Create under a name from ResourceStrings4. It then passes
 * the result to DelegateHelper.RaiseEventAsync along with the current subscriber list. Dispose
 * unhooks the same eight handlers through the stored session, so Attach must run before it. The
 * nested classes are the payload shapes, with camelCase JSON names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using cytaRia;
using zensaNix.ProcessingProgressBar;
using Newtonsoft.Json;

/// <summary>
/// Exposes its output only through SubscribeChanged and UnsubscribeChanged over the private changed
/// delegate.
/// </summary>
internal sealed class ContextEventForwarder : IChangeNotifier, IDisposable
{
    /// <summary>
    /// Set once by Attach and never replaced, so one forwarder serves exactly one session.
    /// </summary>
    private MotionCaptureSession session;

    /// <summary>
    /// Guards Dispose so a second call does not try to unhook handlers that are already gone.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Combined subscriber list, replaced as a whole on every change. Handlers read it once per
    /// event when they pass it on.
    /// </summary>
    private EventHandler<TargetEventArgs> changed;

    /// <summary>
    /// Stores the session and hooks its events. A second call throws rather than hooking a second
    /// session on top of the first.
    /// </summary>
    public void Attach(MotionCaptureSession motionCaptureSession)
    {
        if (session != null)
        {
            throw new InvalidOperationException(ResourceStrings4.GetString(-194599589));
        }
        // The field must be assigned first, because AttachHandlers reads every event source
        // through it.
        session = motionCaptureSession;
        AttachHandlers();
    }

    /// <summary>
    /// Idempotent: only the first call unhooks the session's events and sets the flag.
    /// </summary>
    public void Dispose()
    {
        if (!disposed)
        {
            DetachHandlers();
            disposed = true;
        }
    }

    /// <summary>
    /// Adds a handler without a lock by swapping in a new combined delegate. If another thread
    /// changed the field between the read and the swap, the loop retries.
    /// </summary>
    public void SubscribeChanged(EventHandler<TargetEventArgs> handler)
    {
        // Delegates are immutable, so this snapshot stays valid while a new list is built from it.
        EventHandler<TargetEventArgs> current = changed;
        EventHandler<TargetEventArgs> expected;
        do
        {
            expected = current;
            // If no handler is attached yet, expected is null and Combine simply returns the new
            // handler.
            var combined = (EventHandler<TargetEventArgs>)Delegate.Combine(expected, handler);
            // The exchange succeeds only if the field still holds expected. It returns the value
            // it found, so a mismatch means a concurrent update and the next pass rebuilds from
            // that value.
            current = Interlocked.CompareExchange(ref changed, combined, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Mirrors SubscribeChanged with Delegate.Remove. A handler that was never added leaves the
    /// list unchanged, so the exchange succeeds at once.
    /// </summary>
    public void UnsubscribeChanged(EventHandler<TargetEventArgs> handler)
    {
        EventHandler<TargetEventArgs> current = changed;
        EventHandler<TargetEventArgs> expected;
        do
        {
            expected = current;
            // Remove takes out the last occurrence of the handler. Removing the only handler gives
            // null.
            var removed = (EventHandler<TargetEventArgs>)Delegate.Remove(expected, handler);
            current = Interlocked.CompareExchange(ref changed, removed, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Hooks five events on the session, two on its BiomechEditor and one on its
    /// ProcessingProgress. Each pairs with a forwarding method below.
    /// </summary>
    private void AttachHandlers()
    {
        session.PassCompleted += new EventHandler<FramesPerSecondEventArgs>(OnPassCompleted);
        session.TrackingFinished += new EventHandler(OnTrackingFinished);
        session.BiomechEditor.PointcloudExportFinishedEvent += new EventHandler<FramesPerSecondEventArgs>(OnPointcloudExportFinished);
        session.BiomechEditor.BoneDataExportCompletedEvent += new EventHandler(OnBoneDataExportCompleted);
        session.CalibrationCompleted += new EventHandler<CalibrationEventArgs>(OnCalibrationCompleted);
        session.ClothingTrackingFinished += new EventHandler(OnClothingTrackingFinished);
        session.ProcessingProgress.ProgressUpdate += new EventHandler<ProcessingProgressBarViewModel.ProgressEventArgs>(OnProgressUpdate);
        session.JobStateChanged += new EventHandler<FramesPerSecondEventArgs>(OnJobStateChanged);
    }

    /// <summary>
    /// Unhooks the same eight events as AttachHandlers. Each removal uses a new delegate instance,
    /// which works because delegate equality compares the target and the method, not the instance.
    /// </summary>
    private void DetachHandlers()
    {
        session.PassCompleted -= new EventHandler<FramesPerSecondEventArgs>(OnPassCompleted);
        session.TrackingFinished -= new EventHandler(OnTrackingFinished);
        session.BiomechEditor.PointcloudExportFinishedEvent -= new EventHandler<FramesPerSecondEventArgs>(OnPointcloudExportFinished);
        session.BiomechEditor.BoneDataExportCompletedEvent -= new EventHandler(OnBoneDataExportCompleted);
        session.CalibrationCompleted -= new EventHandler<CalibrationEventArgs>(OnCalibrationCompleted);
        session.ClothingTrackingFinished -= new EventHandler(OnClothingTrackingFinished);
        session.ProcessingProgress.ProgressUpdate -= new EventHandler<ProcessingProgressBarViewModel.ProgressEventArgs>(OnProgressUpdate);
        session.JobStateChanged -= new EventHandler<FramesPerSecondEventArgs>(OnJobStateChanged);
    }

    /// <summary>
    /// Sends the actor's current appearance colours, read from the session at the moment the event
    /// fires rather than from the event args.
    /// </summary>
    private void OnClothingTrackingFinished(object sender, EventArgs e)
    {
        var messageToClient = ScriptEvent.Create(ResourceStrings4.GetString(-194599567), ActorColorsProps.FromContext(session));
        // Reads changed once here, so a subscriber added during this call only sees later events.
        DelegateHelper.RaiseEventAsync(this, changed, new TargetEventArgs(messageToClient));
    }

    /// <summary>
    /// Sends a snapshot of the character's current pose, built from session state, when tracking
    /// ends.
    /// </summary>
    private void OnTrackingFinished(object sender, EventArgs e)
    {
        var messageToClient = ScriptEvent.Create(ResourceStrings4.GetString(-194599532), Pose3dProps.FromContext(session));
        DelegateHelper.RaiseEventAsync(this, changed, new TargetEventArgs(messageToClient));
    }

    /// <summary>
    /// Sends frame count, elapsed seconds and fps taken from the pass's event args.
    /// </summary>
    private void OnPassCompleted(object sender, FramesPerSecondEventArgs args)
    {
        var messageToClient = ScriptEvent.Create(ResourceStrings4.GetString(-194599490), PassFinishedArgs.FromPassCompletedArgs(args));
        DelegateHelper.RaiseEventAsync(this, changed, new TargetEventArgs(messageToClient));
    }

    /// <summary>
    /// Copies the progress view model's event args field for field into the payload.
    /// </summary>
    private void OnProgressUpdate(object sender, ProcessingProgressBarViewModel.ProgressEventArgs progressEventArgs)
    {
        var messageToClient = ScriptEvent.Create(ResourceStrings4.GetString(-194599472), ProgressUpdateArgs.FromProgressUpdateArgs(progressEventArgs));
        DelegateHelper.RaiseEventAsync(this, changed, new TargetEventArgs(messageToClient));
    }

    /// <summary>
    /// Reuses the PassFinishedArgs shape, because the export event carries the same
    /// FramesPerSecondEventArgs as a completed pass.
    /// </summary>
    private void OnPointcloudExportFinished(object sender, FramesPerSecondEventArgs args)
    {
        var messageToClient = ScriptEvent.Create(ResourceStrings4.GetString(-194599450), PassFinishedArgs.FromPassCompletedArgs(args));
        DelegateHelper.RaiseEventAsync(this, changed, new TargetEventArgs(messageToClient));
    }

    /// <summary>
    /// The event has no args worth sending, so the script event is created with a null payload.
    /// </summary>
    private void OnBoneDataExportCompleted(object sender, EventArgs eventArg)
    {
        var messageToClient = ScriptEvent.Create(ResourceStrings4.GetString(-194599912), null);
        DelegateHelper.RaiseEventAsync(this, changed, new TargetEventArgs(messageToClient));
    }

    /// <summary>
    /// Calibration results come in several kinds. CalibrationFinishedArgs picks which statistics
    /// block to fill.
    /// </summary>
    private void OnCalibrationCompleted(object sender, CalibrationEventArgs args)
    {
        var messageToClient = ScriptEvent.Create(ResourceStrings4.GetString(-194599876), CalibrationFinishedArgs.FromPassCompletedArgs(args));
        DelegateHelper.RaiseEventAsync(this, changed, new TargetEventArgs(messageToClient));
    }

    /// <summary>
    /// Job state changes also carry FramesPerSecondEventArgs, so they are sent in the
    /// PassFinishedArgs shape.
    /// </summary>
    private void OnJobStateChanged(object sender, FramesPerSecondEventArgs args)
    {
        var messageToClient = ScriptEvent.Create(ResourceStrings4.GetString(-194599865), PassFinishedArgs.FromPassCompletedArgs(args));
        DelegateHelper.RaiseEventAsync(this, changed, new TargetEventArgs(messageToClient));
    }

    /// <summary>
    /// Payload of the actor-colour event: one string per body part, each formatted by
    /// EnumTextConverter.FormatHtmlColor.
    /// </summary>
    private class ActorColorsProps
    {
        [JsonProperty(PropertyName = "shirtColor")]
        public string ShirtColor;

        [JsonProperty(PropertyName = "pantsColor")]
        public string PantsColor;

        [JsonProperty(PropertyName = "handsColor")]
        public string HandsColor;

        [JsonProperty(PropertyName = "faceColor")]
        public string FaceColor;

        [JsonProperty(PropertyName = "shoesColor")]
        public string ShoesColor;

        [JsonProperty(PropertyName = "shoeSolesColor")]
        public string ShoeSolesColor;

        [JsonProperty(PropertyName = "hairColor")]
        public string HairColor;

        [JsonProperty(PropertyName = "sleevesColor")]
        public string SleevesColor;

        public ActorColorsProps()
        {
        }

        /// <summary>
        /// Reads the session's current actor appearance and formats each colour. The JSON name
        /// faceColor takes the appearance's HeadColor, and sleevesColor takes ArmsColor.
        /// </summary>
        public static ContextEventForwarder.ActorColorsProps FromContext(MotionCaptureSession context)
        {
            evveTix.CharacterAnimation.ActorAppearance appearance = context.ActorProperties.Appearance;
            ActorColorsProps actorColorsProp = new ActorColorsProps()
            {
                ShirtColor = EnumTextConverter.FormatHtmlColor(appearance.ShirtColor),
                PantsColor = EnumTextConverter.FormatHtmlColor(appearance.PantsColor)
            };
            actorColorsProp.HandsColor = EnumTextConverter.FormatHtmlColor(appearance.HandsColor);
            actorColorsProp.FaceColor = EnumTextConverter.FormatHtmlColor(appearance.HeadColor);
            actorColorsProp.ShoesColor = EnumTextConverter.FormatHtmlColor(appearance.ShoesColor);
            actorColorsProp.ShoeSolesColor = EnumTextConverter.FormatHtmlColor(appearance.ShoeSolesColor);
            actorColorsProp.HairColor = EnumTextConverter.FormatHtmlColor(appearance.HairColor);
            actorColorsProp.SleevesColor = EnumTextConverter.FormatHtmlColor(appearance.ArmsColor);
            return actorColorsProp;
        }
    }

    /// <summary>
    /// Calibration payload. At most one branch of FromPassCompletedArgs runs, so usually only the
    /// blocks for one calibration kind are set and the rest stay null.
    /// </summary>
    private class CalibrationFinishedArgs
    {
        [JsonProperty(PropertyName = "elapsedTime")]
        public double ElapsedTime
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "canceled")]
        public bool Canceled
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "depthBoardCalibrationStat")]
        public ContextEventForwarder.DepthBoardCalibrationStatProps DepthBoardCalibrationStat
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "depthMarkerCalibrationStat")]
        public ContextEventForwarder.DepthMarkerCalibrationStatProps DepthMarkerCalibrationStat
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "depthSkeletonCalibrationStat")]
        public ContextEventForwarder.DepthSkeletonCalibrationStatProps DepthSkeletonCalibrationStat
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "rgbCalibrationStat")]
        public ContextEventForwarder.RgbCalibrationStatProps[] RgbCalibrationStat
        {
            get;
            set;
        }

        public CalibrationFinishedArgs()
        {
        }

        /// <summary>
        /// Chooses by precedence. A board result fills only the depth-board block. Otherwise,
        /// calibration and options can fill the marker and skeleton blocks, separately or both.
        /// Otherwise, null or empty statistics mark the run as canceled. Otherwise, each statistics
        /// entry becomes one RGB entry.
        /// </summary>
        public static ContextEventForwarder.CalibrationFinishedArgs FromPassCompletedArgs(CalibrationEventArgs args)
        {
            // Elapsed time is sent in seconds, so a 90-second TimeSpan becomes 90.0. Canceled
            // starts false and only the empty-statistics branch sets it.
            ContextEventForwarder.CalibrationFinishedArgs calibrationFinishedArg = new ContextEventForwarder.CalibrationFinishedArgs()
            {
                ElapsedTime = args.GetElapsed().TotalSeconds,
                Canceled = false
            };
            // A board result takes priority: calibration, options and statistics are not examined
            // when it is present.
            if (args.GetResult() != null)
            {
                calibrationFinishedArg.DepthBoardCalibrationStat = new ContextEventForwarder.DepthBoardCalibrationStatProps()
                {
                    Quality = EnumTextConverter.FormatCalibrationQuality(args.GetResult().CalibrationQuality),
                    GoodFramesCount = args.GetResult().FrameCount,
                    AverageAngleError = args.GetResult().MeanAngleDegrees,
                    AveragePositionError = args.GetResult().MeanDistance
                };
            }
            else if (args.GetCalibration() != null || args.GetOptions() != null)
            {
                // The marker and skeleton checks are independent, so both blocks can be filled
                // from one event.
                if (args.GetCalibration() != null)
                {
                    calibrationFinishedArg.DepthMarkerCalibrationStat = new ContextEventForwarder.DepthMarkerCalibrationStatProps()
                    {
                        Quality = EnumTextConverter.FormatCalibrationQuality(args.GetCalibration().CalibrationQuality),
                        GoodFramesCount = args.GetCalibration().InlierCount,
                        AveragePositionError = args.GetCalibration().MeanError,
                        MarkerCloudMinSize = args.GetCalibration().MinBaselineAxis,
                        OcclusionPercent = args.GetCalibration().ViewCoverage
                    };
                }
                if (args.GetOptions() != null)
                {
                    // BodyCount is copied from the options into a double-typed property.
                    calibrationFinishedArg.DepthSkeletonCalibrationStat = new ContextEventForwarder.DepthSkeletonCalibrationStatProps()
                    {
                        Quality = EnumTextConverter.FormatCalibrationQuality(args.GetOptions().CalibrationQuality),
                        GoodFramesCount = args.GetOptions().FrameCount,
                        AveragePositionError = args.GetOptions().MeanError,
                        MarkerCloudMinSize = args.GetOptions().MinBoundsExtent,
                        OcclusionPercent = args.GetOptions().OutlierPercent,
                        BodyCount = args.GetOptions().BodyCount
                    };
                }
            }
            else if (args.GetStatistics() == null || Enumerable.Count(args.GetStatistics()) == 0)
            {
                // Reached only when no result, calibration or options exist and the statistics are
                // null or empty.
                calibrationFinishedArg.Canceled = true;
            }
            else
            {
                // Sized from the same statistics sequence that the loop enumerates. For two
                // entries, the array has length 2 and num fills indexes 0 and 1.
                calibrationFinishedArg.RgbCalibrationStat = new ContextEventForwarder.RgbCalibrationStatProps[Enumerable.Count(args.GetStatistics())];
                int num = 0;
                foreach (evveTix.Optics.MultiCameraSystemCalibrationStatistics multiCameraSystemCalibrationStatistic in args.GetStatistics())
                {
                    calibrationFinishedArg.RgbCalibrationStat[num] = new ContextEventForwarder.RgbCalibrationStatProps()
                    {
                        Quality = EnumTextConverter.FormatCalibrationQuality(multiCameraSystemCalibrationStatistic.CalibrationQuality),
                        ReprojectionError = multiCameraSystemCalibrationStatistic.MedianReprojectionError,
                        Misdetects = multiCameraSystemCalibrationStatistic.BadMarkerPercentCalibrated
                    };
                    // Advances the write index in step with enumeration order, so array order
                    // follows the statistics order.
                    num++;
                }
            }
            // Whatever branch ran, a non-null payload is returned. Unfilled blocks simply stay
            // null.
            return calibrationFinishedArg;
        }
    }

    /// <summary>
    /// Depth-board statistics: formatted quality, good frame count, and mean angle and distance
    /// errors.
    /// </summary>
    private class DepthBoardCalibrationStatProps
    {
        [JsonProperty(PropertyName = "quality")]
        public string Quality
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "goodFramesCount")]
        public int GoodFramesCount
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "averageAngleError")]
        public double AverageAngleError
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "averagePositionError")]
        public double AveragePositionError
        {
            get;
            set;
        }

        public DepthBoardCalibrationStatProps()
        {
        }
    }

    /// <summary>
    /// Depth-marker statistics filled from the calibration object. The inlier count becomes
    /// goodFramesCount, MinBaselineAxis becomes markerCloudMinSize, and ViewCoverage becomes
    /// occlusionPercent.
    /// </summary>
    private class DepthMarkerCalibrationStatProps
    {
        [JsonProperty(PropertyName = "quality")]
        public string Quality
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "goodFramesCount")]
        public int GoodFramesCount
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "averagePositionError")]
        public double AveragePositionError
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "markerCloudMinSize")]
        public double MarkerCloudMinSize
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "occlusionPercent")]
        public double OcclusionPercent
        {
            get;
            set;
        }

        public DepthMarkerCalibrationStatProps()
        {
        }
    }

    /// <summary>
    /// Depth-skeleton statistics filled from the options object. It has the marker fields plus
    /// bodyCount, with MinBoundsExtent and OutlierPercent mapped to markerCloudMinSize and
    /// occlusionPercent.
    /// </summary>
    private class DepthSkeletonCalibrationStatProps
    {
        [JsonProperty(PropertyName = "quality")]
        public string Quality
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "goodFramesCount")]
        public int GoodFramesCount
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "averagePositionError")]
        public double AveragePositionError
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "markerCloudMinSize")]
        public double MarkerCloudMinSize
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "occlusionPercent")]
        public double OcclusionPercent
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "bodyCount")]
        public double BodyCount
        {
            get;
            set;
        }

        public DepthSkeletonCalibrationStatProps()
        {
        }
    }

    /// <summary>
    /// One joint of the pose payload: the bone name paired with its rotation quaternion.
    /// </summary>
    private class JointProps
    {
        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "rotation")]
        public ContextEventForwarder.QuaternionProps Rotation
        {
            get;
            set;
        }

        public JointProps()
        {
        }
    }

    /// <summary>
    /// Frame statistics shared by the pass-completed, point-cloud-export and job-state events.
    /// </summary>
    private class PassFinishedArgs
    {
        [JsonProperty(PropertyName = "framesProcessed")]
        public int FramesProcessed
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "elapsedTime")]
        public double ElapsedTime
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "fps")]
        public double FramesPerSecond
        {
            get;
            set;
        }

        public PassFinishedArgs()
        {
        }

        /// <summary>
        /// Copies frame count and fps directly and converts the elapsed TimeSpan to total seconds.
        /// </summary>
        public static ContextEventForwarder.PassFinishedArgs FromPassCompletedArgs(FramesPerSecondEventArgs args)
        {
            ContextEventForwarder.PassFinishedArgs passFinishedArg = new ContextEventForwarder.PassFinishedArgs()
            {
                FramesProcessed = args.GetFrameCount(),
                ElapsedTime = args.GetElapsed().TotalSeconds,
                FramesPerSecond = args.GetFramesPerSecond()
            };
            return passFinishedArg;
        }
    }

    /// <summary>
    /// Pose payload: the session's pose cost as mismatch, the root translation, and one joint per
    /// bone.
    /// </summary>
    private class Pose3dProps
    {
        [JsonProperty(PropertyName = "mismatch")]
        public double Mismatch
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "translation")]
        public ContextEventForwarder.Vector3dProps Translation
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "joints")]
        public ContextEventForwarder.JointProps[] Joints
        {
            get;
            set;
        }

        public Pose3dProps()
        {
        }

        /// <summary>
        /// Reads the character's current pose and bone list from the session and flattens them into
        /// plain numbers for JSON.
        /// </summary>
        public static ContextEventForwarder.Pose3dProps FromContext(MotionCaptureSession context)
        {
            evveTix.CharacterAnimation.Pose3D currentPose = context.Character3D.CurrentPose;
            evveTix.CharacterAnimation.Character3D character3D = context.Character3D;
            // Mismatch comes from the session's CurrentPoseCost, not from the pose object itself.
            ContextEventForwarder.Pose3dProps v3dProp = new ContextEventForwarder.Pose3dProps()
            {
                Mismatch = context.CurrentPoseCost,
                Translation = new ContextEventForwarder.Vector3dProps()
                {
                    X = currentPose.Translation.X,
                    Y = currentPose.Translation.Y,
                    Z = currentPose.Translation.Z
                }
            };
            // Pairs bones with rotations by position. Zip stops at the shorter sequence, so 3
            // bones with 2 rotations yield 2 joints, and the bone order decides the joint order.
            v3dProp.Joints = character3D.Bones.Zip<evveTix.CharacterAnimation.Bone3D, SharpDX.Quaternion, ContextEventForwarder.JointProps>(
                currentPose.Rotations,
                (bone, rotation) => new ContextEventForwarder.JointProps()
                {
                    Name = bone.Name,
                    Rotation = new ContextEventForwarder.QuaternionProps()
                    {
                        W = rotation.W,
                        X = rotation.X,
                        Y = rotation.Y,
                        Z = rotation.Z
                    }
                }).ToArray<ContextEventForwarder.JointProps>();
            return v3dProp;
        }
    }

    /// <summary>
    /// Progress payload with elapsed time, remaining time, progress and fps.
    /// </summary>
    private class ProgressUpdateArgs
    {
        [JsonProperty(PropertyName = "elapsedTime")]
        public double ElapsedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable so that a missing estimate from the source args is passed through as null
        /// rather than as zero.
        /// </summary>
        [JsonProperty(PropertyName = "remainingTime")]
        public double? RemainingTime
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "progress")]
        public double Progress
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "fps")]
        public double FramesPerSecond
        {
            get;
            set;
        }

        public ProgressUpdateArgs()
        {
        }

        /// <summary>
        /// Plain field-by-field copy with no conversion or range checks. Values arrive exactly as
        /// the progress view model reported them.
        /// </summary>
        public static ContextEventForwarder.ProgressUpdateArgs FromProgressUpdateArgs(ProcessingProgressBarViewModel.ProgressEventArgs args)
        {
            ContextEventForwarder.ProgressUpdateArgs progressUpdateArg = new ContextEventForwarder.ProgressUpdateArgs()
            {
                ElapsedTime = args.ElapsedTime,
                RemainingTime = args.RemainingTime,
                Progress = args.Progress,
                FramesPerSecond = args.FramesPerSecond
            };
            return progressUpdateArg;
        }
    }

    /// <summary>
    /// Rotation written as separate w, x, y and z numbers, copied from a SharpDX quaternion in
    /// Pose3dProps.FromContext.
    /// </summary>
    private class QuaternionProps
    {
        [JsonProperty(PropertyName = "w")]
        public double W
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "x")]
        public double X
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "y")]
        public double Y
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "z")]
        public double Z
        {
            get;
            set;
        }

        public QuaternionProps()
        {
        }
    }

    /// <summary>
    /// Per-camera-system RGB calibration entry: formatted quality, median reprojection error, and
    /// the bad-marker percentage sent as misdetects.
    /// </summary>
    private class RgbCalibrationStatProps
    {
        [JsonProperty(PropertyName = "quality")]
        public string Quality
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "reprojectionError")]
        public float ReprojectionError
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "misdetects")]
        public float Misdetects
        {
            get;
            set;
        }

        public RgbCalibrationStatProps()
        {
        }
    }

    /// <summary>
    /// Translation written as separate x, y and z numbers, copied from the current pose in
    /// Pose3dProps.FromContext.
    /// </summary>
    private class Vector3dProps
    {
        [JsonProperty(PropertyName = "x")]
        public double X
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "y")]
        public double Y
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "z")]
        public double Z
        {
            get;
            set;
        }

        public Vector3dProps()
        {
        }
    }
}
