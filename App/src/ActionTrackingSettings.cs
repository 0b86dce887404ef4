/*
 * Reads and changes the tracking settings of a motion capture project, but only when the project's
 * sub-kind is Action. Process sends "Get" to GetTracking, which copies the context's current
 * values into a Props object for the response. A second command name goes to ApplyTracking, which
 * deserialises Props from the request, validates it against the session kind and then writes each
 * supplied value back through Set. Both paths are handed to RunOnDispatcher. Props uses null for
 * "not supplied", so a request changes only the fields it carries.
 */
using System;
using System.Text;
using System.Windows;
using evveTix;
using evveTix.ModelData;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;

sealed partial class ActionTrackingSettings : CommandHandlerBase
{
    public ActionTrackingSettings(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }



    public override ApiResponse Process(CommandRequest request)
    {
        // Any other project sub-kind gets an error response before the command name is looked at,
        // so neither a read nor a write reaches the context.
        if (GetContext().Project.GetSubKind() != evveTix.MotionCapture.ProjectSubKind.Action)
            return ApiResponse.CreateError(Messages.GetString34(), Array.Empty<object>());

        string action = request.GetCommandName();
        if (action == "Get")
            return RunOnDispatcher(new Func<ApiResponse>(GetTracking));
        // Command names that match neither "Get" nor this resource string fall through to the base
        // handler.
        if (action == ResourceStrings4.GetString(-194599395))
            return RunOnDispatcher(new Action(() => ApplyTracking(request)));

        return base.Process(request);

    }
    /// <summary>
    /// Reads the settings from the request, checks them against the session's kind (live or
    /// offline) and applies them.
    /// </summary>
    private void ApplyTracking(CommandRequest request)
    {
        // Fields absent from the request arguments stay null here and are later skipped by Assign.
        Props p = ExceptionMapper.ToObjectOrThrow<Props>(((CommandMessage)request).Arguments, true, null);
        if (GetContext().ProjectDescriptor.IsLiveSession)
            ValidateLiveSettings(p);
        else
            ValidateOfflineSettings(p);
        // Set runs only if the validator did not throw, so a rejected request changes nothing.
        Set(p);
    }

    private ApiResponse GetTracking()
    {
        Props props=new Props();
        GetTracking(props);
        return ApiResponse.CreateSuccess(props);
    }

    private void GetTracking(Props p)
    {

        

        // Fast tracking is reported only when all four conditions hold: calibration is allowed,
        // the session is offline, there is exactly one character and exactly one GPU is in use.
        // Otherwise the field stays null. ValidateOfflineSettings is looser because it fails only
        // above one, so a context with zero characters accepts the flag on write but does not
        // report it on read.
        if (GetContext().ProjectDescriptor.IsCalibrationAllowed() && GetContext().ProjectDescriptor.IsLiveSession == false && GetContext().CharacterCount == 1 && GetContext().Scene.GpusInUse.Count == 1)
        {
            p.UseFastTrackingAlgorithm = GetContext().UseGaussianCostForTracking;
        }

        p.FeetTrackingMode = EnumTextConverter.TrackingModeToInt(GetContext().FootTrackingMode);

        p.EnableGroundCollisions= GetContext().GroundCollisionsEnabled;

        p.HeadTrackingMode = EnumTextConverter.TrackingModeToInt(GetContext().HeadTrackingMode);
        p.HandsTrackingMode = EnumTextConverter.TrackingModeToInt(GetContext().HandTrackingMode);
        // The boolean is reported as 1 or 0, while Set treats any nonzero value as true, so
        // sending 2 reads back as 1.
        p.ShouldersTrackingMode = GetContext().ShoulderTrackingEnabled?1:0;
        p.SpineTrackingMode = GetContext().SpineFlexibility;
        p.TrackingResolution = GetContext().LevelOfDetail;

      


        // Live sessions fill only the smoothing coefficient and offline sessions fill only jitter
        // removal and trajectory passes, which matches what the two validators accept.
        if (GetContext().ProjectDescriptor.IsLiveSession)
        {
           
            p.LiveSmoothingFilter = GetContext().LiveFilterSmoothingCoeff;
        }
        else
        {
            // The element order Torso, LeftArm, RightArm, LeftLeg, RightLeg, Head must stay in
            // step with the indices used in Set.
            p.JitterRemovalOptions = new int[6] {
                GetContext().Project.GetOptions().JitterRemovalOptions.Torso,
                GetContext().Project.GetOptions().JitterRemovalOptions.LeftArm,
                GetContext().Project.GetOptions().JitterRemovalOptions.RightArm,
                GetContext().Project.GetOptions().JitterRemovalOptions.LeftLeg,
                GetContext().Project.GetOptions().JitterRemovalOptions.RightLeg,
                GetContext().Project.GetOptions().JitterRemovalOptions.Head };
            p.TrajectoryFilter = GetContext().TrajectoryFilterPasses;
        }

    }

    private static bool HasValues(Props p)
    {
        return p.UseFastTrackingAlgorithm != null ||
            p.EnableFootTracking != null ||
            p.EnableGroundCollisions != null ||
            p.EnableHeadTracking != null ||
            p.FeetTrackingMode != null ||
            p.HeadTrackingMode != null ||
            p.HandsTrackingMode != null ||
            p.ShouldersTrackingMode != null ||
            p.SpineTrackingMode != null ||
            p.TrackingResolution != null ||
            (p.JitterRemovalOptions != null && p.JitterRemovalOptions.Length != 0) ||
            p.TrajectoryFilter != null ||
            p.LiveSmoothingFilter != null;
    }


    /// <summary>
    /// Fast tracking is checked only when it is explicitly requested as true, so false or null
    /// passes. Live smoothing is rejected in any offline request, whatever its value.
    /// </summary>
    private void ValidateOfflineSettings(Props p)
    {

        if (p.UseFastTrackingAlgorithm == true)
        {
            if (GetContext().ProjectDescriptor.IsCalibrationAllowed() == false)
            {
                throw new ApplicationException("Offline Fast Tracking is not valid for this project. ");
            }
            if (GetContext().CharacterCount > 1)
            {
                throw new ApplicationException("Offline Fast Tracking is not compatible with multiple actors. ");
            }
            if (GetContext().Scene.GpusInUse.Count>1)
            {
                throw new ApplicationException("Offline Fast Tracking is not compatible with multiple GPU's.");
            }
        }
        if (p.LiveSmoothingFilter!=null)
        {
            throw new ApplicationException(ResourceStrings4.GetString(-194572725) + ExceptionMapper.GetPropertyPath(p, x => x.LiveSmoothingFilter) + ResourceStrings4.GetString(-194595486));
        }
    }

    /// <summary>
    /// In a live session, rejects any of the three offline-only fields that is present, including a
    /// non-null but empty jitter array. Each message joins two resource strings around the property
    /// path from ExceptionMapper.GetPropertyPath.
    /// </summary>
    private static void ValidateLiveSettings(Props p)
    {
        if (p.UseFastTrackingAlgorithm != null)
        {
            throw new ApplicationException(ResourceStrings4.GetString(-194572725) + ExceptionMapper.GetPropertyPath(p, x => x.UseFastTrackingAlgorithm) + ResourceStrings4.GetString(-194595416));
        }
        if (p.JitterRemovalOptions != null)
        {
            throw new ApplicationException(ResourceStrings4.GetString(-194572725) + ExceptionMapper.GetPropertyPath(p, x => x.JitterRemovalOptions) + ResourceStrings4.GetString(-194595416));
        }
        if (p.TrajectoryFilter != null)
        {
            throw new ApplicationException(ResourceStrings4.GetString(-194572725) + ExceptionMapper.GetPropertyPath(p, x => x.TrajectoryFilter) + ResourceStrings4.GetString(-194595416));
        }
    }

    /// <summary>
    /// Values are applied one at a time in this order, and if one throws, those already assigned
    /// stay changed. Only an ArgumentException is passed to ExceptionMapper.ThrowWrapped; any other
    /// exception leaves the method unchanged.
    /// </summary>
    private void Set(Props p)
    {
        try
        {
            Assign(p.UseFastTrackingAlgorithm, v => GetContext().UseGaussianCostForTracking = v.Value);
            Assign(p.EnableFootTracking, v => GetContext().FootTrackingEnabled = v.Value);
            Assign(p.FeetTrackingMode, v => GetContext().FootTrackingMode = EnumTextConverter.IntToTrackingMode(v.Value, ResourceStrings4.GetString(-194595365)));
            Assign(p.EnableGroundCollisions, v => GetContext().GroundCollisionsEnabled = v.Value);
            Assign(p.EnableHeadTracking, v => GetContext().HeadTrackingEnabled = v.Value);
            Assign(p.HeadTrackingMode, v => GetContext().HeadTrackingMode = EnumTextConverter.IntToTrackingMode(v.Value, ResourceStrings4.GetString(-194595365)));
            Assign(p.HandsTrackingMode, v => GetContext().HandTrackingMode = EnumTextConverter.IntToTrackingMode(v.Value, ResourceStrings4.GetString(-194595365)));
            Assign(p.ShouldersTrackingMode, v => GetContext().ShoulderTrackingEnabled = v.Value!=0);
            Assign(p.SpineTrackingMode, v => GetContext().SpineFlexibility = v.Value);
            Assign(p.TrackingResolution, v => GetContext().LevelOfDetail = v.Value);
            Assign(p.TrajectoryFilter, v => GetContext().TrajectoryFilterPasses = v.Value);
            // The array needs at least six elements, and extra elements are ignored. A
            // four-element array sets Torso through LeftLeg and then throws
            // IndexOutOfRangeException at index 4. That exception is not an ArgumentException, so
            // the handler below does not wrap it.
            Assign(p.JitterRemovalOptions, v =>
            {
                GetContext().Project.GetOptions().JitterRemovalOptions.Torso = v[0];
                GetContext().Project.GetOptions().JitterRemovalOptions.LeftArm = v[1];
                GetContext().Project.GetOptions().JitterRemovalOptions.RightArm = v[2];
                GetContext().Project.GetOptions().JitterRemovalOptions.LeftLeg = v[3];
                GetContext().Project.GetOptions().JitterRemovalOptions.RightLeg = v[4];
                GetContext().Project.GetOptions().JitterRemovalOptions.Head = v[5];
            });
            Assign(p.LiveSmoothingFilter, v => GetContext().LiveFilterSmoothingCoeff = v.Value);
        }
        catch (ArgumentException e)
        {
            ExceptionMapper.ThrowWrapped(null, e, false);
        }
    }

    /// <summary>
    /// For a Nullable T with no value the null test is false, so the action runs only for supplied
    /// fields. For the array, only null is skipped, so an empty array still reaches the action.
    /// </summary>
    private static void Assign<T>(T v,Action<T> a)
    {
        if(v!=null)
        a(v);
    }


    /// <summary>
    /// Request and response shape, mapped to JSON by the names in the attributes. Every field can
    /// be null, and on write null means "leave unchanged". EnableFootTracking and
    /// EnableHeadTracking are only read from requests, because GetTracking never fills them.
    /// </summary>
    class Props
    {
        [Newtonsoft.Json.JsonProperty("useFastTrackingAlgorithm")]
        public bool? UseFastTrackingAlgorithm { get; set; }
        [Newtonsoft.Json.JsonProperty("enableFootTracking")]
        public bool? EnableFootTracking { get; set; }
        [Newtonsoft.Json.JsonProperty("feetTrackingMode")]
        public int? FeetTrackingMode { get; set; }
        [Newtonsoft.Json.JsonProperty("enableGroundCollisions")]
        public bool? EnableGroundCollisions { get; set; }
        [Newtonsoft.Json.JsonProperty("enableHeadTracking")]
        public bool? EnableHeadTracking { get; set; }
        [Newtonsoft.Json.JsonProperty("headTrackingMode")]
        public int? HeadTrackingMode { get; set; }
        [Newtonsoft.Json.JsonProperty("handsTrackingMode")]
        public int? HandsTrackingMode { get; set; }
        [Newtonsoft.Json.JsonProperty("shouldersTrackingMode")]
        public int? ShouldersTrackingMode { get; set; }
        [Newtonsoft.Json.JsonProperty("spineTrackingMode")]
        public int? SpineTrackingMode { get; set; }
        [Newtonsoft.Json.JsonProperty("trackingResolution")]
        public int? TrackingResolution { get; set; }
        [Newtonsoft.Json.JsonProperty("jitterRemovalOptions")]
        public int[] JitterRemovalOptions { get; set; }
        [Newtonsoft.Json.JsonProperty("trajectoryFilter")]
        public int? TrajectoryFilter { get; set; }
        [Newtonsoft.Json.JsonProperty("liveSmoothingFilter")]
        public int? LiveSmoothingFilter { get; set; }
       
    }
}
