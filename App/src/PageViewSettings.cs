/*
 * Serves two view-settings commands for a motion capture session. Process matches the request's
 * command name against two resource strings and runs either the read path or the write path
 * through the base class's RunOnDispatcher; any other command goes to the base handler. The read
 * path copies display flags, opacities, background color and camera or actor selection from the
 * shared context into a ViewProps object, filling only the groups that the project kind and video
 * layout make relevant. The write path parses the request arguments into the same ViewProps type,
 * range-checks the three opacities, then applies each field that is not null to the context.
 */
using evveTix.MotionCapture;
using Newtonsoft.Json;
using System;

internal sealed partial class PageViewSettings : CommandHandlerBase
{
    public PageViewSettings(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

    /// <summary>
    /// Routes by command name alone; the arguments are read only on the write path, inside
    /// SetViewParams.
    /// </summary>
    public override ApiResponse Process(CommandRequest request)
    {
        string method = request.GetCommandName();

        // Both command names come from resource lookups, so a name that matches neither falls
        // through to base.Process unchanged.
        if (method == ResourceStrings4.GetString(-194599150))
            return RunOnDispatcher(() => GetViewParams());

        if (method == ResourceStrings4.GetString(-194599129))
            return RunOnDispatcher(() => SetViewParams(request));

        return base.Process(request);
    }

    /// <summary>
    /// Builds its reply from the context's current state. Fields outside the groups chosen below
    /// stay null in ViewProps, so a caller can tell which settings apply to this project.
    /// </summary>
    private ApiResponse GetViewParams()
    {
        ViewProps viewParams = new ViewProps();

        _ = GetContext().Project.GetOptions().ViewportBackgroundColor;

        viewParams.Bones = GetContext().ShowBones;
        viewParams.Skin = GetContext().ShowSkin;
        viewParams.SkinOpacity = GetContext().SkinOpacity;
        // The scene color is turned into HTML color text; SetViewParams reads the same text form
        // back through ParseHtmlColor.
        viewParams.ViewportBackgroundColor = EnumTextConverter.FormatHtmlColor(GetContext().Scene.ViewportBackgroundColor);
        viewParams.Cameras = GetContext().Scene.ShowCameras;
        viewParams.CurrentCamera = GetContext().Scene.CurrentCameraIndex;
        viewParams.GroundPlane = GetContext().Scene.ShowGround;
        viewParams.ViewBackground = GetContext().Scene.ShowBackground;

        // Actor selection, trajectories, strobes, collision, mass and pose-mismatch settings are
        // reported only for Action projects; for any other sub-kind they stay null.
        if (GetContext().Project.GetSubKind() == ProjectSubKind.Action)
        {
            viewParams.CurrentActor = GetContext().Scene.SelectedCharacterIndex;
            viewParams.Trajectories = GetContext().ShowTrajectories;
            viewParams.SkeletonStrobe = GetContext().ShowStrobe;
            viewParams.ExtraSkeletonStrobe = GetContext().ShowExtraStrobe;
            viewParams.CollisionObjects = GetContext().ShowCollisionObjects;
            viewParams.MassObjects = GetContext().ShowMassObjects;
            viewParams.PoseMismatch = GetContext().ShowPoseMismatch;
        }

        // Video settings are reported only when the layout has color video.
        if (GetContext().VideoLayout.HasColor)
        {
            viewParams.Video = GetContext().ShowVideo;
            viewParams.VideoOpacity = GetContext().VideoOpacity;
            viewParams.VideoThumbnails = GetContext().Scene.ShowThumbnails;

            // The color branch splits on depth: with depth it reports color-to-depth alignment and
            // point-cloud coloring; without depth it reports the light source instead. For
            // example, a layout with color and depth fills the video fields, both alignment fields
            // and the depth block below, while LightSource stays null. A layout with color only
            // sets LightSource and leaves every depth field null.
            if (GetContext().VideoLayout.HasDepth)
            {
                viewParams.AlignColorVideoToDepth = GetContext().Scene.AlignColorVideoToDepth;
                viewParams.ColorPointCloudWithRgbData = GetContext().Scene.ShowColoredPointCloudForDepth;
            }
            else
            {
                viewParams.LightSource = GetContext().Scene.ShowSourceOfLight;
            }
        }

        // Checked separately from the color branch, so a layout with depth but no color still
        // reports the depth settings.
        if (GetContext().VideoLayout.HasDepth)
        {
            viewParams.Depth = GetContext().ShowDepth;
            viewParams.DepthOpacity = GetContext().DepthOpacity;
            viewParams.DepthFromAllSensors = GetContext().Scene.ShowDepthFromAllSensors;
            viewParams.HideBackground = GetContext().Scene.HideBackground;
        }

        return ApiResponse.CreateSuccess(viewParams);
    }

    /// <summary>
    /// Applies the view settings that the request gives, on the members GetViewParams reads; the
    /// opacities are checked before anything changes.
    /// </summary>
    private void SetViewParams(CommandRequest request)
    {
        // The arguments are parsed into the same ViewProps type that the read path returns, so a
        // reply from GetViewParams can be sent back as a request.
        ViewProps p = ExceptionMapper.ToObjectOrThrow<ViewProps>(((CommandMessage)request).Arguments, true, null);
        try
        {
            // All three opacity checks run before any setter, so an out-of-range opacity leaves
            // every setting unchanged. For example, skinOpacity 1.2 with bones false throws here,
            // and ShowBones is never touched.
            CheckDoubleArg(p.SkinOpacity, ExceptionMapper.GetPropertyPath(p, x => x.SkinOpacity));
            CheckDoubleArg(p.VideoOpacity, ExceptionMapper.GetPropertyPath(p, x => x.VideoOpacity));
            CheckDoubleArg(p.DepthOpacity, ExceptionMapper.GetPropertyPath(p, x => x.DepthOpacity));
            // Setters run in this order, and only the opacity checks come before them. A failure
            // at a later step, such as an unparseable color on the ViewportBackgroundColor line,
            // leaves the earlier steps in the list already applied. Unlike GetViewParams, no
            // project kind or video layout check decides which fields are applied here.
            ApplyIf(p.Bones, v => GetContext().ShowBones = v.Value);
            ApplyIf(p.Skin, v => GetContext().ShowSkin = v.Value);
            // The checked double is narrowed to the context's float type; values within 0 to 1
            // keep their range.
            ApplyIf(p.SkinOpacity, v => GetContext().SkinOpacity = (float)v.Value);
            // Color parse errors are reported against the JSON property path, for example the path
            // of ViewportBackgroundColor. An empty string is not null, so it still reaches the
            // parser.
            ApplyIf(p.ViewportBackgroundColor, v => GetContext().Scene.ViewportBackgroundColor = EnumTextConverter.ParseHtmlColor(v, ExceptionMapper.GetPropertyPath(p, x => x.ViewportBackgroundColor)));
            ApplyIf(p.Cameras, v => GetContext().Scene.ShowCameras = v.Value);
            // The camera is changed through SelectCamera, not by assigning the scene's camera
            // index that GetViewParams reads.
            ApplyIf(p.CurrentCamera, v => GetContext().SelectCamera(v.Value));
            ApplyIf(p.GroundPlane, v => GetContext().Scene.ShowGround = v.Value);
            ApplyIf(p.ViewBackground, v => GetContext().Scene.ShowBackground = v.Value);
            ApplyIf(p.CurrentActor, v => GetContext().SelectedCharacterIndex = v.Value);
            ApplyIf(p.Trajectories, v => GetContext().ShowTrajectories = v.Value);
            ApplyIf(p.SkeletonStrobe, v => GetContext().ShowStrobe = v.Value);
            ApplyIf(p.ExtraSkeletonStrobe, v => GetContext().ShowExtraStrobe = v.Value);
            ApplyIf(p.CollisionObjects, v => GetContext().ShowCollisionObjects = v.Value);
            ApplyIf(p.MassObjects, v => GetContext().ShowMassObjects = v.Value);
            ApplyIf(p.PoseMismatch, v => GetContext().ShowPoseMismatch = v.Value);
            ApplyIf(p.Video, v => GetContext().ShowVideo = v.Value);
            ApplyIf(p.VideoOpacity, v => GetContext().VideoOpacity = (float)v.Value);
            ApplyIf(p.VideoThumbnails, v => GetContext().Scene.ShowThumbnails = v.Value);
            ApplyIf(p.LightSource, v => GetContext().Scene.ShowSourceOfLight = v.Value);
            ApplyIf(p.AlignColorVideoToDepth, v => GetContext().Scene.AlignColorVideoToDepth = v.Value);
            ApplyIf(p.ColorPointCloudWithRgbData, v => GetContext().Scene.ShowColoredPointCloudForDepth = v.Value);
            ApplyIf(p.Depth, v => GetContext().ShowDepth = v.Value);
            ApplyIf(p.DepthOpacity, v => GetContext().DepthOpacity = (float)v.Value);
            ApplyIf(p.DepthFromAllSensors, v => GetContext().Scene.ShowDepthFromAllSensors = v.Value);
            ApplyIf(p.HideBackground, v => GetContext().Scene.HideBackground = v.Value);
        }
        catch (ArgumentException e)
        {
            ExceptionMapper.ThrowWrapped(null, e, false);
        }
    }

    /// <summary>
    /// Skips the action when the value is null. For Nullable&lt;T&gt; that means no value, so the
    /// v.Value calls in the lambdas above run only when a value is present. For example, Bones null
    /// leaves ShowBones alone, while Bones false sets it to false.
    /// </summary>
    private static void ApplyIf<T>(T v, Action<T> action)
    {
        if (v != null) action(v);
    }

    private static void ApplyIf<T>(T v, Action<T> action, bool condition, string format, string argName)
    {
        if (v != null)
        {
            if (!condition)
            {
                throw new ArgumentException(string.Format(format, argName));
            }

            action(v);
        }
    }

    /// <summary>
    /// Accepts null and any value from 0 to 1 inclusive. For example, 0 and 1 both pass, -0.01 and
    /// 1.0001 throw.
    /// </summary>
    private static void CheckDoubleArg(double? d, string argName)
    {
        if (d.HasValue && (d.Value < 0 || d.Value > 1))
        {
            // The message fills a resource format with the argument path and two more resource
            // strings.
            throw new ArgumentException(string.Format(Messages.GetString30(), argName, ResourceStrings4.GetString(-194574861), ResourceStrings4.GetString(-194553234)));
        }
    }

    /// <summary>
    /// Shared request and reply shape. Every member is nullable, so null means the setting was not
    /// sent, or was not reported for this project. JsonProperty fixes the JSON names independently
    /// of the C# property names.
    /// </summary>
    private class ViewProps
    {
        private bool? skin;

        [JsonProperty(PropertyName = "skin")]
        public bool? Skin
        {
            get { return skin; }
            set { skin = value; }
        }

        /// <summary>
        /// Expected within 0 to 1; SetViewParams enforces this through CheckDoubleArg before any
        /// setting changes.
        /// </summary>
        private double? skinOpacity;

        [JsonProperty(PropertyName = "skinOpacity")]
        public double? SkinOpacity
        {
            get { return skinOpacity; }
            set { skinOpacity = value; }
        }

        private bool? bones;

        [JsonProperty(PropertyName = "bones")]
        public bool? Bones
        {
            get { return bones; }
            set { bones = value; }
        }

        /// <summary>
        /// Holds the HTML color text that GetViewParams produces and that SetViewParams parses.
        /// </summary>
        private string viewportBackgroundColor;

        [JsonProperty(PropertyName = "viewportBackgroundColor")]
        public string ViewportBackgroundColor
        {
            get { return viewportBackgroundColor; }
            set { viewportBackgroundColor = value; }
        }

        private bool? cameras;

        [JsonProperty(PropertyName = "cameras")]
        public bool? Cameras
        {
            get { return cameras; }
            set { cameras = value; }
        }

        /// <summary>
        /// Camera index; on write it is passed to SelectCamera, and on read it comes from the
        /// scene's current camera index.
        /// </summary>
        private int? currentCamera;

        [JsonProperty(PropertyName = "currentCamera")]
        public int? CurrentCamera
        {
            get { return currentCamera; }
            set { currentCamera = value; }
        }

        private bool? groundPlane;

        [JsonProperty(PropertyName = "groundPlane")]
        public bool? GroundPlane
        {
            get { return groundPlane; }
            set { groundPlane = value; }
        }

        private bool? viewBackground;

        [JsonProperty(PropertyName = "viewBackground")]
        public bool? ViewBackground
        {
            get { return viewBackground; }
            set { viewBackground = value; }
        }

        /// <summary>
        /// Reported only for Action projects, but applied on write whenever it is present.
        /// </summary>
        private int? currentActor;

        [JsonProperty(PropertyName = "currentActor")]
        public int? CurrentActor
        {
            get { return currentActor; }
            set { currentActor = value; }
        }

        private bool? trajectories;

        [JsonProperty(PropertyName = "trajectories")]
        public bool? Trajectories
        {
            get { return trajectories; }
            set { trajectories = value; }
        }

        private bool? skeletonStrobe;

        [JsonProperty(PropertyName = "skeletonStrobe")]
        public bool? SkeletonStrobe
        {
            get { return skeletonStrobe; }
            set { skeletonStrobe = value; }
        }

        private bool? extraSkeletonStrobe;

        [JsonProperty(PropertyName = "extraSkeletonStrobe")]
        public bool? ExtraSkeletonStrobe
        {
            get { return extraSkeletonStrobe; }
            set { extraSkeletonStrobe = value; }
        }

        private bool? collisionObjects;

        [JsonProperty(PropertyName = "collisionObjects")]
        public bool? CollisionObjects
        {
            get { return collisionObjects; }
            set { collisionObjects = value; }
        }

        private bool? massObjects;

        [JsonProperty(PropertyName = "massObjects")]
        public bool? MassObjects
        {
            get { return massObjects; }
            set { massObjects = value; }
        }

        private bool? poseMismatch;

        [JsonProperty(PropertyName = "poseMismatch")]
        public bool? PoseMismatch
        {
            get { return poseMismatch; }
            set { poseMismatch = value; }
        }

        private bool? video;

        [JsonProperty(PropertyName = "video")]
        public bool? Video
        {
            get { return video; }
            set { video = value; }
        }

        /// <summary>
        /// Reported only when the layout has color video; range-checked like the other opacities on
        /// write.
        /// </summary>
        private double? videoOpacity;

        [JsonProperty(PropertyName = "videoOpacity")]
        public double? VideoOpacity
        {
            get { return videoOpacity; }
            set { videoOpacity = value; }
        }

        private bool? videoThumbnails;

        [JsonProperty(PropertyName = "videoThumbnails")]
        public bool? VideoThumbnails
        {
            get { return videoThumbnails; }
            set { videoThumbnails = value; }
        }

        /// <summary>
        /// Reported only for a color layout without depth, where it replaces the two alignment
        /// fields below.
        /// </summary>
        private bool? lightSource;

        [JsonProperty(PropertyName = "lightSource")]
        public bool? LightSource
        {
            get { return lightSource; }
            set { lightSource = value; }
        }

        private bool? alignColorVideoToDepth;

        [JsonProperty(PropertyName = "alignColorVideoToDepth")]
        public bool? AlignColorVideoToDepth
        {
            get { return alignColorVideoToDepth; }
            set { alignColorVideoToDepth = value; }
        }

        private bool? colorPointCloudWithRgbData;

        [JsonProperty(PropertyName = "colorPointCloudWithRgbData")]
        public bool? ColorPointCloudWithRgbData
        {
            get { return colorPointCloudWithRgbData; }
            set { colorPointCloudWithRgbData = value; }
        }

        private bool? depth;

        [JsonProperty(PropertyName = "depth")]
        public bool? Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        /// <summary>
        /// Reported only when the layout has depth; checked against 0 to 1 before any setter runs.
        /// </summary>
        private double? depthOpacity;

        [JsonProperty(PropertyName = "depthOpacity")]
        public double? DepthOpacity
        {
            get { return depthOpacity; }
            set { depthOpacity = value; }
        }

        private bool? hideBackground;

        [JsonProperty(PropertyName = "hideBackground")]
        public bool? HideBackground
        {
            get { return hideBackground; }
            set { hideBackground = value; }
        }

        /// <summary>
        /// Its JSON name maps to the scene's ShowDepthFromAllSensors flag, which both the read and
        /// the write path use.
        /// </summary>
        private bool? depthFromAllSensors;

        [JsonProperty(PropertyName = "depthFromAllSensors")]
        public bool? DepthFromAllSensors
        {
            get { return depthFromAllSensors; }
            set { depthFromAllSensors = value; }
        }

        public bool ContainsViewProps()
        {
            return Skin.HasValue || SkinOpacity.HasValue
                || Bones.HasValue || !string.IsNullOrEmpty(ViewportBackgroundColor)
                || Cameras.HasValue || CurrentCamera.HasValue
                || GroundPlane.HasValue || ViewBackground.HasValue
                || CurrentActor.HasValue || Trajectories.HasValue
                || SkeletonStrobe.HasValue || ExtraSkeletonStrobe.HasValue
                || CollisionObjects.HasValue || MassObjects.HasValue
                || PoseMismatch.HasValue || Video.HasValue
                || VideoOpacity.HasValue || VideoThumbnails.HasValue
                || LightSource.HasValue || AlignColorVideoToDepth.HasValue
                || ColorPointCloudWithRgbData.HasValue || Depth.HasValue
                || DepthOpacity.HasValue || HideBackground.HasValue
                || DepthFromAllSensors.HasValue;
        }
    }
}
