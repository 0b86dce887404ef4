/*
 * Decides, for one session, which tabs, panels and options the UI shows and which defaults it
 * starts with. The base class gives the plain answers, with most tab and track switches following
 * IsLiveSession, and subclasses override single members. CreateForLayout picks the subclass from
 * the video layout's depth support and camera count and from the project sub-kind. The static
 * fields hold separate instances of the plain policy, and all of them behave alike.
 */
using System.Windows;
using evveTix.MotionCapture;
using evveTix.Video;

public abstract class SessionViewPolicy
{
    /// <summary>
    /// Fixed at construction and read only through IsPrimaryTrack, which decides
    /// MotionSensorsTabVisibility.
    /// </summary>
    private readonly bool isPrimaryTrack;

    /// <summary>
    /// isLiveSession defaults to false, so a subclass that passes only isPrimaryTrack gets the
    /// non-live tabs and tracks.
    /// </summary>
    protected SessionViewPolicy(bool isPrimaryTrack, bool isLiveSession = false)
    {
        this.isPrimaryTrack = isPrimaryTrack;
        IsLiveSession = isLiveSession;
    }

    /// <summary>
    /// CreateForLayout returns this when there is no layout and the session is not live.
    /// </summary>
    public static readonly SessionViewPolicy Default = new DefaultSession();

    /// <summary>
    /// Shared plain instances under the names their users give them: a project whose layout is not
    /// read yet, the session without a project, and the empty 640x480 scene.
    /// </summary>
    public static readonly SessionViewPolicy Invalid = new DefaultSession();

    public static readonly SessionViewPolicy MissingProject = new DefaultSession();

    public static readonly SessionViewPolicy CorrectProportions = new DefaultSession();

    /// <summary>
    /// The plain policy itself, with no overrides.
    /// </summary>
    private sealed class DefaultSession : SessionViewPolicy
    {
        /// <summary>
        /// Passes false for the primary track and leaves the session non-live. The motion sensors
        /// tab is therefore collapsed, and every live-dependent member takes its non-live value.
        /// </summary>
        public DefaultSession()
            : base(false)
        {
        }
    }

    /// <summary>
    /// Depth is checked first, then camera count, then sub-kind, so a single camera wins over any
    /// sub-kind. A DepthAndColor layout with three cameras in an Action project gives
    /// MultiCameraActionSession(true, extraOption, HasGyros, 3, isLive). A plain two-camera layout
    /// of another sub-kind gives VisibilityOverrides(false). isLive is passed on only for a null
    /// layout, a single depth camera and multi-camera depth Action; no other branch takes it.
    /// </summary>
    public static SessionViewPolicy CreateForLayout(VideoLayout layout, ProjectSubKind subKind, bool isLive, bool extraOption)
    {
        if (layout == null)
        {
            if (isLive)
            {
                // A live session without a layout still gets its own policy, with every layout
                // flag false, instead of the shared Default.
                return new ManipulatorPanelOverride(false, false, false, isLive);
            }
            return Default;
        }
        if (layout.HasDepth)
        {
            // Colour counts as present only for the DepthAndColor format; other depth formats pass
            // false.
            bool hasColor = layout.Format == VideoFormat.DepthAndColor;
            if (layout.CamerasCount == 1)
            {
                return new ManipulatorPanelOverride(hasColor, extraOption, layout.HasGyros, isLive);
            }
            if (subKind == ProjectSubKind.Calibration)
            {
                return new CalibrationPanelOverrides(hasColor, extraOption, layout.CamerasCount);
            }
            if (subKind == ProjectSubKind.Action)
            {
                return new MultiCameraActionSession(hasColor, extraOption, layout.HasGyros, layout.CamerasCount, isLive);
            }
            // Covers multi-camera depth projects of any other sub-kind. The final argument is
            // always false here.
            return new CalibrationVisibility(hasColor, extraOption, layout.HasGyros, layout.CamerasCount, false);
        }
        if (layout.CamerasCount == 1)
        {
            return new DefaultVisibilityOptions(layout.HasGyros);
        }
        if (subKind == ProjectSubKind.Calibration)
        {
            return new CalibrationViewOptions();
        }
        if (subKind == ProjectSubKind.Action)
        {
            return new ActionModeVisibilityProfile(layout.HasGyros);
        }
        return new VisibilityOverrides(false);
    }

    public virtual bool IsCalibrationAllowed()
    {
        return false;
    }

    public virtual bool IsMarkerTrackingEnabled()
    {
        return false;
    }

    public virtual bool IsDepthSensorRequired()
    {
        return false;
    }

    public bool IsPrimaryTrack()
    {
        return isPrimaryTrack;
    }

    public virtual bool CanExportBvh()
    {
        return false;
    }

    public virtual bool ShowsMotionTimeline()
    {
        return true;
    }

    public virtual bool UsesGyroFiltering()
    {
        return false;
    }

    public virtual float DefaultTimeOffset()
    {
        return 0f;
    }

    public virtual float MinConfidence()
    {
        return 0.7f;
    }

    public virtual bool IsAutoSaveEnabled()
    {
        return true;
    }

    public virtual bool ShowsFrameNumbers()
    {
        return true;
    }

    public virtual SpineTrackingOptions SpineOptions()
    {
        return SpineTrackingOptions.STIFF_LOWER_SPINE;
    }

    public virtual float DefaultSmoothingRatio()
    {
        return Scene2.CameraFieldOfView;
    }

    public virtual float DefaultScale()
    {
        return 1f;
    }

    public virtual float DefaultGain()
    {
        return 1f;
    }

    public virtual SharpDX.Color BackgroundColor()
    {
        return CharacterViewport.DefaultBackground;
    }

    public virtual bool IsGridVisible()
    {
        return false;
    }

    public virtual bool IsWireframeMode()
    {
        return false;
    }

    public virtual bool IsExportLocked()
    {
        return false;
    }

    /// <summary>
    /// In the base policy all three track switches are on outside live sessions and off inside one.
    /// </summary>
    public virtual bool EnableWorkingTrack
    {
        get { return !IsLiveSession; }
    }

    public virtual bool EnableStrobeTrack
    {
        get { return !IsLiveSession; }
    }

    public virtual bool EnableOtherTracks
    {
        get { return !IsLiveSession; }
    }

    public virtual bool IsSkeletonOverlayEnabled()
    {
        return false;
    }

    public virtual Visibility ShowVideoThumbnailsVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility ShowVideoVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility ShowDepthVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility HideBackgroundVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility ShowDepthFromAllSensorsVisibility
    {
        get { return Visibility.Collapsed; }
    }

    /// <summary>
    /// Live-dependent panels use Collapsed, which takes no layout space, rather than Hidden.
    /// </summary>
    public virtual Visibility ShowBackgroundVisibility
    {
        get { return IsLiveSession ? Visibility.Collapsed : Visibility.Visible; }
    }

    public virtual Visibility ShowPoseMismatchVisibility
    {
        get { return IsLiveSession ? Visibility.Collapsed : Visibility.Visible; }
    }

    public virtual Visibility AlignColorVideoToDepthVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility ShowColoredPointCloudForDepthVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility ShowSourceOfLightVisibility
    {
        get { return Visibility.Visible; }
    }

    public virtual Visibility MarkerCalibrationStatisticsVisibility
    {
        get { return Visibility.Collapsed; }
    }

    /// <summary>
    /// Unlike the others, this returns Hidden, so the element stays invisible but keeps its layout
    /// space.
    /// </summary>
    public virtual Visibility MarkerCalibrationStatisticsVisibilityDebug
    {
        get { return Visibility.Hidden; }
    }

    public virtual Visibility LightSettingsVisibility
    {
        get { return Visibility.Visible; }
    }

    public virtual Visibility CameraManipulatorVisibility
    {
        get { return Visibility.Visible; }
    }

    public virtual Visibility CameraFovEditorVisibility
    {
        get { return Visibility.Visible; }
    }

    public virtual Visibility DepthBoardCalibrationButtonVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility DepthMarkerCalibrationButtonVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility DepthCalibrationTabVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility MarkerCalibrationTabVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility TrackingTabVisibility
    {
        get { return IsLiveSession ? Visibility.Collapsed : Visibility.Visible; }
    }

    /// <summary>
    /// This depends on the primary-track flag, not on IsLiveSession.
    /// </summary>
    public virtual Visibility MotionSensorsTabVisibility
    {
        get { return IsPrimaryTrack() ? Visibility.Visible : Visibility.Collapsed; }
    }

    public virtual Visibility ActorClothingModelVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility ExportCalibrationMarkerCloudVisibility
    {
        get { return Visibility.Collapsed; }
    }

    public virtual Visibility ActorDependentVisibility
    {
        get { return Visibility.Visible; }
    }

    public virtual bool IsAutoRefreshEnabled()
    {
        return true;
    }

    public virtual bool CanEditMarkers()
    {
        return !IsLiveSession;
    }

    /// <summary>
    /// Not virtual, so subclasses change it only through the two properties it reads. It is Visible
    /// only when both of those are. Under the base's collapsed ShowVideoVisibility it stays
    /// collapsed.
    /// </summary>
    public Visibility SkinVideoSeparatorVisibility
    {
        get
        {
            if (ShowVideoVisibility == Visibility.Visible && ActorDependentVisibility == Visibility.Visible)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    public virtual Visibility BiomechTabVisibility
    {
        get { return IsLiveSession ? Visibility.Collapsed : Visibility.Visible; }
    }

    /// <summary>
    /// Mirrors the tracking, biomechanics and batch tabs. In the base policy, a live session shows
    /// only this tab of the four; any other session shows the other three.
    /// </summary>
    public virtual Visibility LiveTabVisibility
    {
        get { return IsLiveSession ? Visibility.Visible : Visibility.Collapsed; }
    }

    public virtual Visibility BatchTabVisibility
    {
        get { return IsLiveSession ? Visibility.Collapsed : Visibility.Visible; }
    }

    /// <summary>
    /// The base refuses every rate and ignores value.
    /// </summary>
    public virtual bool AllowsPlaybackRate(bool value)
    {
        return false;
    }

    /// <summary>
    /// Picks one of two resource strings according to IsLiveSession.
    /// </summary>
    public virtual string GetSessionTitle()
    {
        if (IsLiveSession)
        {
            return ResourceStrings4.GetString(-194609734);
        }
        return ResourceStrings4.GetString(-194561073);
    }

    public virtual Visibility MovementDirectionVisibility
    {
        get { return Visibility.Collapsed; }
    }

    /// <summary>
    /// Set only by the constructor, so it stays fixed for the policy's lifetime.
    /// </summary>
    public bool IsLiveSession { get; private set; }

    /// <summary>
    /// Colour video recorded beside the depth video (depth policies say so).
    /// </summary>
    public virtual bool HasSecondaryVideo()
    {
        return false;
    }

    /// <summary>
    /// Depth backgrounds and sensor skeletons come with the video (depth policies).
    /// </summary>
    public virtual bool HasBackgroundAndSkeleton()
    {
        return false;
    }
}
