/*
 * Wraps a ProjectHeader that holds a capture project's video, camera, light, calibration and
 * character data, and adds path handling, saving, loading and timeline callback wiring on top of
 * it. Most getters and setters pass straight through to the header, while the camera list, the
 * live session, the marker-data flag and a cached view policy live only in this object. Saving
 * first copies the cameras into header device entries, then writes the header to a hidden
 * temporary file and moves it over the project file. Loading goes the other way: it reads the
 * header, rebuilds the camera list from the device entries and rebinds the timeline callbacks.
 * Timeline tracks and clips report edits, moves, snapping and current-frame queries back through
 * private handlers that forward to the public delegate fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Xml;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using evveTix.Video;
using cytaRia;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using SharpDX;
using evveTix.MotionCapture;

/// <summary>
/// Stores metadata about capture project.
/// </summary>
public sealed class MotionProject
{
    /// <summary>
    /// Single source of most project state; readonly, so every project object keeps the header it
    /// was constructed with.
    /// </summary>
    private readonly ProjectHeader header;

    /// <summary>
    /// Read back through GetFinalizedFlag, and part of the key that decides when ProjectDescriptor
    /// is rebuilt.
    /// </summary>
    private bool finalizedFlag;
    /// <summary>
    /// The layout, sub kind and finalized flag (held in vl_rgbCamera) that were used for the last
    /// ProjectDescriptor build; a mismatch with current values triggers a rebuild.
    /// </summary>
    private VideoLayout vl;
    private ProjectSubKind psk;
    private bool vl_rgbCamera;
    private string projectPath;
    /// <summary>
    /// Working camera list, turned into header device entries on save and rebuilt from them on
    /// load; referenceCameras below is a separate list set only through SetCameraList.
    /// </summary>
    private List<Camera> cameras;

    private IList<Camera> referenceCameras;
    /// <summary>
    /// When null, FrameRate is computed from TimePerFrame; SetTimePerFrame clears it, so an
    /// explicit FrameRate must be assigned after the time per frame.
    /// </summary>
    private double? frameRateCached;

    public int currentMarkerIndex;
    public int activeCharacterIndex;
    /// <summary>
    /// Set to true by LoadProject when any calibration frame carries 2D marker positions.
    /// </summary>
    private bool hasMarkerData;

    /// <summary>
    /// Session given to InitializeLive; read back through GetLiveDevice.
    /// </summary>
    private SessionInfo liveSession;
    /// <summary>
    /// Raised through the timeline callbacks wired in SetupTimelineTrack and SetupTimelineClip; a
    /// null delegate is skipped.
    /// </summary>
    public Action CameraSwitchingInProgress;
    public Action CameraSwitchingFinished;
    public EventHandler LeftMoved;
    public EventHandler RightMoved;
    /// <summary>
    /// Consulted by SnappingCallbackCall; when null, times from tracks and clips pass through
    /// unsnapped.
    /// </summary>
    public Func<TimelineClip, bool, TimeSpan, TimeSpan> SnappingCallback;

    /// <summary>
    /// Starts as Invalid and is replaced lazily by the ProjectDescriptor getter or directly by
    /// CreateNewProject.
    /// </summary>
    private SessionViewPolicy projectDescriptor = SessionViewPolicy.Invalid;
    public int defaultIndex = -1;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="header">Should not be null.</param>
    public MotionProject(ProjectHeader header)
    {
        // The header and its RegionOfInterest must be non-null, because the clip is wired here.
        // Only the snap callback is set on the takes track at this point; the other track
        // callbacks wait for SetTakesTrack or RebindTimelineCallbacks.
        this.header = header;
        SetupTimelineClip(RegionOfInterest);
        if (this.header.TakesTrack != null)
            this.header.TakesTrack.CallbackForSnap = SnappingCallbackCall;
    }

    public VideoLayout GetVideoLayout() { return header.VideoLayout; }

    public ProjectSubKind GetSubKind() { return header.SubKind; }

    /// <summary>
    /// File type matching project kind and sub kind, or null for default type.
    /// </summary>
    public ProjectFileType GetProjectFormat()
    {
        // An unknown combination and the default type both yield null, so callers treat null as
        // "no specific project format".
        ProjectFileType type = ProjectFileTypes2.FindProjectType(header.Kind, header.SubKind);
        if (type != null && !type.IsDefault())
            return type;
        return null;
    }

    public bool GetFinalizedFlag()
    {
        return finalizedFlag;
    }

    internal void SetFinalizedFlag(bool value)
    {
        finalizedFlag = value;
    }

    /// <summary>
    /// Recreated each time video layout, sub kind or finalized flag changes.
    /// </summary>
    public SessionViewPolicy ProjectDescriptor
    {
        get
        {
            // The layout is compared by reference, so changing a field inside the same VideoLayout
            // object does not trigger a rebuild; only assigning a new layout object does.
            if (!object.ReferenceEquals(header.VideoLayout, vl)
                || header.SubKind != psk
                || GetFinalizedFlag() != vl_rgbCamera)
            {
                // The live-session state of the previous policy is carried into the new one, so a
                // live project stays live across layout, sub kind or flag changes.
                projectDescriptor = SessionViewPolicy.CreateForLayout(
                    header.VideoLayout, header.SubKind,
                    projectDescriptor != null && projectDescriptor.IsLiveSession,
                    GetFinalizedFlag());
                // Records the inputs just used, so the next access rebuilds only if one of them
                // changes again.
                vl = header.VideoLayout;
                psk = header.SubKind;
                vl_rgbCamera = GetFinalizedFlag();
            }
            return projectDescriptor;
        }
    }

    public bool QueryExternalFlag()
    {
        // The named entry in the resource stream receives this project and returns a boolean; its
        // result is passed to the serializer when a backup file is written.
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "os_B=Yd(J<", new object[] { this });
    }

    internal void WriteFlagStream(bool value)
    {
        // Paired with QueryExternalFlag; stores a boolean through the same invoker, and is called
        // by CreateFromParameters and InitializeLive.
        ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "]!o,WYd(J@", new object[] { this, value });
    }

    #region Project files handling

    public string ProjectPath
    {
        get { return projectPath; }
        set
        {
            // Null clears the path; any non-rooted value is rejected, so the project path is
            // always absolute or null.
            if (value != null && !Path.IsPathRooted(value))
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194616709), ResourceStrings4.GetString(-194616714));
            // The video path is read as an absolute path while the old project path is still in
            // place. It is then assigned back after the change, so the header's relative video
            // path is recomputed against the new directory. Example: a project at C:\a\p with
            // video "v.mp4" resolves to C:\a\v.mp4, and moving the project to D:\b\p stores a path
            // from D:\b to that same file.
            string oldPathRelativeToProject = VideoFilePath;
            projectPath = value;
            if (oldPathRelativeToProject != null && Path.IsPathRooted(oldPathRelativeToProject))
                VideoFilePath = oldPathRelativeToProject;
        }
    }

    /// <summary>
    /// Shortcut to check if path to current project is known.
    /// </summary>
    public bool HasProjectPath()
    {
        return ProjectPath != null;
    }

    /// <summary>
    /// File name and extension of current project.
    /// If path to project is unknown, then null.
    /// </summary>
    public string ProjectFileName
    {
        get { return HasProjectPath() ? Path.GetFileName(ProjectPath) : null; }
    }

    /// <summary>
    /// Getter returns absolute path.
    /// Setter sets absolute or relative path with respect to project path. Setter does not validate
    /// existence of file.
    /// </summary>
    public string VideoFilePath
    {
        get
        {
            if (!HasVideoFile())
                return null;
            // The header may hold a path relative to the project directory; Path.Combine returns
            // the second argument unchanged when it is already rooted, so absolute header paths
            // survive this too.
            if (HasProjectPath())
                return Path.Combine(Path.GetDirectoryName(ProjectPath), header.VideoFilePath);
            return header.VideoFilePath;
        }
        set
        {
            // Only absolute paths are accepted; a relative result exists only inside the header,
            // and only while a project path is known.
            if (value != null && !Path.IsPathRooted(value))
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194616670), ResourceStrings4.GetString(-194616714));
            if (value == null)
            {
                header.VideoFilePath = null;
                return;
            }
            if (HasProjectPath())
            {
                string dir = Path.GetDirectoryName(ProjectPath);
                // Stored relative to the project directory so the project and its video can be
                // moved together.
                header.VideoFilePath = PathUtils.RelativePathTo(dir, value);
            }
            else
                header.VideoFilePath = value;
        }
    }

    /// <summary>
    /// Shortcut to check if video file path is known.
    /// </summary>
    public bool HasVideoFile()
    {
        return !string.IsNullOrEmpty(header.VideoFilePath);
    }

    /// <summary>
    /// Returns file name and extension for last set video file.
    /// </summary>
    public string VideoFileName
    {
        // Uses the header path as stored, so the result is the same whether that path is relative
        // or absolute.
        get { return HasVideoFile()?Path.GetFileName(header.VideoFilePath):null; }
    }
    #endregion

    public int GetCameraCount()
    {
        // A null camera list counts as zero cameras instead of throwing.
        if (GetCameras() != null)
            return GetCameras().Count;
        return 0;
    }

    public List<Camera> GetCameras()
    {
        return cameras;
    }

    internal void SetCameras(List<Camera> list)
    {
        cameras = list;
    }


    public IList<Camera> GetCameraList()
    {
        return referenceCameras;
    }

    internal void SetCameraList(IList<Camera> list)
    {
        referenceCameras = list;
    }


    public Light GetLight()
    {
        return header.Light;
    }

    public void SetLight(Light light)
    {
        header.Light = light;
    }

    public ProjectOptions GetOptions()
    {
        return header.Options;
    }

    public CalibrationHeader GetCalibrationHeader()
    {
        return header.CalibrationHeader;
    }

    public CharacterHeader[] GetCharacters()
    {
        return header.Characters;
    }

    public void SetCharacters(CharacterHeader[] characters)
    {
        header.Characters = characters;
    }

    public PropHeader[] GetProps()
    {
        return header.Props;
    }

    public GyroSensorHeader[] GetGyroSensors()
    {
        return header.GyroSensors;
    }

    public void SetGyroSensors(GyroSensorHeader[] sensors)
    {
        // An empty array is normalized to null, so the header never holds a zero-length sensor
        // list.
        if (sensors != null && sensors.Length == 0)
            sensors = null;
        header.GyroSensors = sensors;
    }

    public CalibrationFrame[] GetCalibrationFrames()
    {
        return header.CalibrationFrames;
    }

    public void SetCalibrationFrames(CalibrationFrame[] value)
    {
        header.CalibrationFrames = value;
    }

    public void InitCalibrationFrames()
    {
        header.CreateCalibrationFrames();
    }

    public TimeSpan GetTimePerFrame() { return header.TimePerFrame; }

    /// <summary>
    /// Clearing the cache makes FrameRate recompute from the new time per frame unless a rate is
    /// assigned afterwards.
    /// </summary>
    public void SetTimePerFrame(TimeSpan value)
    {
        header.TimePerFrame = value;
        // To force update on access.
        frameRateCached = null;
    }

    public double FrameRate
    {
        get
        {
            if (frameRateCached == null)
            {
                // The rate is the reciprocal of the frame duration in seconds, rounded to three
                // decimals: 1/30 s gives 30.0, and 1/29.97 s gives 29.97. This branch returns the
                // value without storing it in the cache.
                double frame = 1; // 1 frame corresponds
                TimeSpan secondsPerFrame = GetTimePerFrame(); // this amount of seconds
                return Math.Round(frame / secondsPerFrame.TotalSeconds, 3);
            }
            return frameRateCached.Value;
        }
        // Internal setter for rates that should not be derived from TimePerFrame; it stays in
        // effect until the next SetTimePerFrame.
        internal set { frameRateCached = value; }
    }

    public int FramesCount { get { return header.FramesCount; } set { header.FramesCount = value; } }

    public int GetMarkersPerFrame()
    {
        return header.MarkersPerFrame;
    }

    public void SetMarkersPerFrame(int value)
    {
        // Comparing before the assignment means calibration data is discarded only when the count
        // actually changes; setting the same value again keeps it.
        bool mpfChanged = header.MarkersPerFrame != value;
        header.MarkersPerFrame = value;
        if (mpfChanged)
        {
            header.CalibrationHeader.Reset();
            SetCalibrationFrames(null);
        }
    }

    public TimeSpan Duration
    {
        get { return header.Duration; }
    }

    public int MaxFrameIndex
    {
        // Clamped so an empty project reports 0 instead of -1.
        get { return Math.Max(0, FramesCount - 1); }
    }

    public TimelineTrack MainTimelineTrack
    {
        get { return header.MainTimelineTrack; }
    }

    public TimelineClip RegionOfInterest
    {
        get { return header.RegionOfInterest; }
    }

    public TimelineTrack GetTakesTrack()
    {
        return header.TakesTrack;
    }

    /// <summary>
    /// Sets our track.
    /// </summary>
    /// <param name="track"></param>
    public void SetTakesTrack(TimelineTrack track)
    {
        // Callbacks move from the old takes track to the new one; assigning the same track again
        // changes nothing.
        header.TakesTrack = SetTrackCallbacks(track, header.TakesTrack);
    }

    /// <summary>
    /// Sets callbacks.
    /// </summary>
    /// <param name="track"></param>
    /// <param name="was"></param>
    /// <returns></returns>
    private TimelineTrack SetTrackCallbacks(TimelineTrack track, TimelineTrack was)
    {
        // Comparison is by reference. The old track's callbacks are cleared so it no longer calls
        // back into this project after it has been replaced.
        if (track != was)
        {
            if (was != null)
            {
                was.CallbackForEnteringToFixedFrame = null;
                was.CallbackForLeavingFromFixedFrame = null;
                was.CallbackForLeftMoved = null;
                was.CallbackForRightMoved = null;
                was.CallbackForCurrentFrame = null;
                was.CallbackForSnap = null;
            }
            if (track != null)
                SetupTimelineTrack(track);
        }

        return track;
    }


    public int CurrentFrame
    {
        get
        {
            return header.CurrentFrame;
        }
        set { header.CurrentFrame = value; }
    }

    /// <summary>
    /// This and the following per-character frame methods act only on the character at
    /// activeCharacterIndex, which must be a valid index into GetCharacters().
    /// </summary>
    public IReadOnlyList<PoseStore> GetFrames()
    {
        return GetCharacters()[activeCharacterIndex].Frames;
    }

    public void SetCharacterFrames(List<PoseStore> frames)
    {
        GetCharacters()[activeCharacterIndex].SetFrames(frames);
    }

    public void SetCharacterFrameTimes(List<TimeSpan[]> timeSpansVector)
    {
        GetCharacters()[activeCharacterIndex].SetFramesTimeSpans(timeSpansVector);
    }

    public void SetCharacterFrame(int index, PoseStore frame)
    {
        GetCharacters()[activeCharacterIndex].SetFrame(index, frame);
    }

    public void AddCharacterFrame(PoseStore frame)
    {
        GetCharacters()[activeCharacterIndex].AddFrame(frame);
    }

    /// <summary>
    /// Removes the frame at the same index from every character, keeping their frame lists aligned.
    /// </summary>
    public void RemoveFrameFromAll(int index)
    {
        for (int i = 0; i < GetCharacters().Length; i++)
            removeFrame(i, index);
    }

    private void removeFrame(int actorIndex, int index)
    {
        GetCharacters()[actorIndex].RemoveFrame(index);
    }

    /// <summary>
    /// Expects one pose per character in frame, in the same order as GetCharacters(), while all
    /// characters share the same time array.
    /// </summary>
    public void InsertFrameIntoAll(int index, PoseStore[] frame, TimeSpan[] time)
    {
        for (int i = 0; i < GetCharacters().Length; i++)
            GetCharacters()[i].InsertFrameAt(index, frame[i], time);
    }

    /// <summary>
    /// Removes all frames.
    /// </summary>
    public void ClearAllCharacterFrames()
    {
        for (int i = 0; i < GetCharacters().Length; i++)
            clearFrames(i);
    }

    public bool GetIsLive()
    {
        return header.IsLive;
    }

    public bool GetNeedToSyncVideo() { return header.NeedToSyncVideoWithLiveTracking; }

    public void SetNeedToSyncVideo(bool value)
    {
        header.NeedToSyncVideoWithLiveTracking = value;
    }

    private void clearFrames(int actorIndex)
    {
        GetCharacters()[actorIndex].ClearFrames();
    }

    public bool GetHasMarkerData()
    {
        return hasMarkerData;
    }

    public void SetHasMarkerData(bool value)
    {
        hasMarkerData = value;
    }

    public bool CanSave
    {
        get
        {
            // Saving requires both a policy that allows marker editing and a known video file
            // path.
            return ProjectDescriptor.CanEditMarkers()
                   && HasVideoFile();
        }
    }

    public static MotionProject CreateNewProject()
    {
        MotionProject project = new MotionProject(CreateProjectHeader());
        // New projects start as Action projects; CreateProjectHeader leaves the sub kind unset.
        project.header.SubKind = ProjectSubKind.Action;
        // Marks the new project as live. If the descriptor is later rebuilt because the layout,
        // sub kind or flag differs, the getter carries this live state forward.
        project.projectDescriptor = SessionViewPolicy.CreateForLayout(project.GetVideoLayout(), project.GetSubKind(), true, false);
        return project;
    }

    private static ProjectHeader CreateProjectHeader()
    {
        ProjectHeader header = new ProjectHeader();
        // Defaults to 30 frames per second, with one character holding an empty frame list and no
        // props, so the per-character frame methods work on a fresh project.
        header.TimePerFrame = TimeSpanHelper.FromSecondsPrecise(1.0 / 30);
        header.Characters = new CharacterHeader[] { new CharacterHeader { Appearance = new ActorAppearance() } };
        header.Characters[0].SetFrames(new List<PoseStore>(0));
        header.Props = new PropHeader[0];
        return header;
    }

    /// <summary>
    /// Creates project for existing video file.
    /// </summary>
    /// <return>Created project.</return>
    public static MotionProject CreateFromParameters(string path, ProjectSubKind subKind, bool rgbCamera, VideoLayout vl,
        int fc, TimeSpan timePerFrame, double frameRate, bool captureSearchTouch)
    {
        // No project path is set yet, so the video path below is stored exactly as given and must
        // be absolute.
        MotionProject p = new MotionProject(CreateProjectHeader());
        ProjectHeader header = p.header;

        header.SubKind = subKind;
        p.VideoFilePath = path;
        header.VideoLayout = vl;
        // SetTimePerFrame clears the cached rate, so FrameRate has to be assigned after it for the
        // supplied rate to stick.
        p.SetTimePerFrame(timePerFrame);
        p.FrameRate = frameRate;
        p.header.FramesCount = fc;
        p.WriteFlagStream(rgbCamera);
        p.SetFinalizedFlag(captureSearchTouch);
        return p;
    }

    /// <summary>
    /// Prepares live project from the settings of the live session.
    /// </summary>
    public void InitializeLive(SessionInfo session)
    {
        // Live projects always store false through WriteFlagStream.
        WriteFlagStream(false);
        header.SubKind = ProjectSubKind.Action;
        // An active session gets a color-only layout; otherwise depth and color are both used.
        VideoFormat fmt = session.IsActive() ? VideoFormat.Color : VideoFormat.DepthAndColor;
        header.VideoLayout = new VideoLayout(fmt, session.GetFirstIndex(), session.GetLastIndex(),
            default(CameraModelFlags), null);
        // The session time stamp is used as frames per second: 30 gives a frame time of 1/30 s and
        // a FrameRate of 30. The rate is assigned after SetTimePerFrame so it is not cleared.
        SetTimePerFrame(TimeSpanHelper.FromSecondsPrecise(1.0 / session.GetTimeStamp()));
        FrameRate = session.GetTimeStamp();
        header.IsLive = true;
        header.NeedToSyncVideoWithLiveTracking = true;
        SetLiveDevice(session);
    }

    internal SessionInfo GetLiveDevice()
    {
        return liveSession;
    }

    private void SetLiveDevice(SessionInfo session)
    {
        liveSession = session;
    }

    /// <summary>
    /// Saves project with preview image, if project path is known.
    /// Project is written to temporary file first, so original file remains unchanged in case of write error.
    /// </summary>
    public bool SaveWithPreview(byte[] jpgImageBytes, bool compress)
    {
        // Header device entries are rebuilt from the current camera list before writing, because
        // the serializer writes the header, not the camera list.
        FillDevices();
        // The preview and the device entries are stored in the header even when no project path is
        // known and the method returns false.
        header.PreviewJpegImage = jpgImageBytes;

        // already saved with the same name.
        if (HasProjectPath())
        {
            ProjectFileType type = GetProjectFormat();
            // A project whose format is the default or unknown, or whose file name does not carry
            // the format's extension, cannot be saved in place, and an exception is thrown.
            if (type == null || !type.IsMatchingExtension(ProjectFileName))
                throw new InvalidOperationException(string.Format(LocalizedStrings3.GetResourceText10(),
                    type != null ? type.Extension : null, ProjectFileName));

            // The header is written to a side file and that file then replaces the project file,
            // so a failed write leaves the existing project file unchanged.
            string path = allocateBackupFilePath();
            saveBackupFile(path, compress);
            replaceOriginalWithTemp(path);
            return true;
        }
        return false;
    }

    private string allocateBackupFilePath()
    {
        // The side file is placed next to the project, with a name built from a format string and
        // the project file name.
        string tempPath = Path.Combine(Path.GetDirectoryName(ProjectPath), string.Format(ResourceStrings4.GetString(-194616643), ProjectFileName));
        // A suffix is appended as long as a visible file already has the name; the loop stops at a
        // free name or at an existing hidden file, so a hidden file left by an earlier save is
        // reused.
        for (; File.Exists(tempPath) && (File.GetAttributes(tempPath) & FileAttributes.Hidden) != FileAttributes.Hidden;
            tempPath += ResourceStrings4.GetString(-194554357))
        {
        }
        return tempPath;
    }

    /// <summary>
    /// Saves project header to hidden temporary file.
    /// </summary>
    private void saveBackupFile(string path, bool compress)
    {
        // An existing hidden file is truncated and rewritten; otherwise CreateNew fails if a file
        // appears under the same name in the meantime.
        var mode = (File.Exists(path)) ? FileMode.Truncate : FileMode.CreateNew;
        var stream = new FileStream(path, mode, FileAccess.ReadWrite, FileShare.None);
        try
        {
            // The side file is hidden while it is written, which is how allocateBackupFilePath
            // recognizes it as reusable.
            File.SetAttributes(path, FileAttributes.Hidden | FileAttributes.Archive);
            // The result of QueryExternalFlag goes into the written header together with the
            // compression choice.
            MotionCaptureSerializer.WriteProjectHeader(stream, header, QueryExternalFlag(), compress);
        }
        finally
        {
            stream.Dispose();
        }
    }

    /// <summary>
    /// Original file substituted by temporary file.
    /// </summary>
    private void replaceOriginalWithTemp(string path)
    {
        if (File.Exists(ProjectPath))
        {
            // The original file's attributes are copied onto the side file, which also removes the
            // hidden attribute unless the original was hidden; a new project file gets normal
            // attributes.
            var attr = File.GetAttributes(ProjectPath);
            File.Delete(ProjectPath);
            File.SetAttributes(path, attr);
        }
        else
            File.SetAttributes(path, FileAttributes.Normal);
        // File.Move fails if a file still exists at the destination, so the original has to be
        // deleted first.
        File.Move(path, ProjectPath);
    }

    /// <summary>
    /// Checks, whether given file has extension of a known project type. Default project type
    /// is accepted only when allowDefaultType is true.
    /// </summary>
    public static bool IsProjectFileExtension(string filename, bool allowDefaultType)
    {
        ProjectFileType type = ProjectFileTypes2.AllProjectTypes.MatchExtension(filename);
        // Unknown extensions are always rejected; the default type passes only when the caller
        // allows it.
        if (type == null || (type.IsDefault() && !allowDefaultType))
            return false;
        return true;
    }

    /// <summary>
    /// Loads project from file and restores cameras from device headers.
    /// </summary>
    /// <returns>Loaded project.</returns>
    public static MotionProject LoadProject(string path, bool allowTransformLoading)
    {
        // Made absolute first, because the ProjectPath setter rejects relative paths.
        path = Path.GetFullPath(path);
        MotionProject project;
        using (FileStream ifs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            project = MotionCaptureSerializer.ReadProject(ifs, allowTransformLoading);
        // Setting the path also re-bases any absolute video path stored in the file onto the
        // project directory.
        project.ProjectPath = path;

        // Transform loading is checked against the pose project type; otherwise the project's own
        // format must match the file extension, and a default or unknown format fails with
        // FileFormatException.
        ProjectFileType elementType = allowTransformLoading ? ProjectFileTypes2.PoseProject : project.GetProjectFormat();
        if (elementType == null || !elementType.IsMatchingExtension(path))
            throw new FileFormatException(ResourceStrings4.GetString(-194616626));

        // Cameras exist in the file only as device entries, so the working camera list is rebuilt
        // from them before callbacks are attached.
        project.LoadCamerasFromDevices();
        project.RebindTimelineCallbacks();
        // The marker-data flag is set when at least one calibration frame has 2D marker positions;
        // the loop stops at the first one found.
        if (project.GetCalibrationFrames() != null)
            for (int i = 0; i < project.GetCalibrationFrames().Length; ++i)
                if (project.GetCalibrationFrames()[i].MarkerPositions2D != null)
                {
                    project.SetHasMarkerData(true);
                    break;
                }
        return project;
    }

    /// <summary>
    /// Project path if known, else path of video file with project extension.
    /// </summary>
    public string GetExpectedProjectPath()
    {
        string path = null;
        if (HasProjectPath())
            path = ProjectPath;
        else if (HasVideoFile())
        {
            ProjectFileType type = GetProjectFormat();
            if (type != null)
                path = type.SetExtension(VideoFilePath);
        }
        return path;
    }

    public string GetProjectExtension()
    {
        ProjectFileType type = GetProjectFormat();
        if (type != null)
            return type.Extension;
        // Default and unknown formats give an empty string, not null.
        return string.Empty;
    }

    /// <summary>Save project header in file in text format.</summary>
    /// <param name="xmlPath"></param>
    public void SaveProjectXml(string xmlPath, bool includeCalibrationFrames)
    {
        XmlDocument doc = new XmlDocument();

        // Create the XML Declaration, and append it to XML document
        XmlDeclaration pi = doc.CreateXmlDeclaration(ResourceStrings4.GetString(-194532182), Encoding.ASCII.EncodingName, null);
        doc.AppendChild(pi);

        XmlElement root = (XmlElement)doc.AppendChild(
                doc.CreateElement(ResourceStrings4.GetString(-194623243)));

        if (HasVideoFile())
        {
            XmlElement xmlVideoFileName = doc.CreateElement(ResourceStrings4.GetString(-194609906));
            root.AppendChild(xmlVideoFileName);
            // The absolute video path is written as a file URI string rather than as a plain path.
            string path = new Uri(VideoFilePath).ToString();
            xmlVideoFileName.AppendChild(doc.CreateTextNode(path));
        }
        root.AppendChild(doc.CreateComment(ResourceStrings4.GetString(-194609904)));
        root.AppendChild(doc.CreateComment(ResourceStrings4.GetString(-194609858)));
        // The camera list must be non-null here; each camera appends its own elements under the
        // root.
        for (int i = 0; i < GetCameras().Count; i++)
            GetCameras()[i].Serialize(doc, root);


        // Light is written only for Action projects whose layout has no depth, matching the
        // condition used when light is read back in LoadCamerasAndLight.
        if (GetSubKind() == ProjectSubKind.Action && GetVideoLayout() != null && !GetVideoLayout().HasDepth)
            if (GetLight() != null)
                GetLight().Serialize(doc, root);

        if (includeCalibrationFrames)
            if (GetCalibrationFrames() != null)
            {
                XmlElement cameraCalibrationFrames = doc.CreateElement(ResourceStrings4.GetString(-194561224));
                root.AppendChild(cameraCalibrationFrames);
                // The frame rate attribute is written as a float, so it carries single precision.
                XmlHelpers.AddAttribute(doc, cameraCalibrationFrames, ResourceStrings4.GetString(-194609830), (float)FrameRate);

                for (int cf = 0; cf < GetCalibrationFrames().Length; ++cf)
                {
                    // Only frames with 2D marker positions are written, and each keeps its
                    // original array index in an attribute, so gaps in the numbering mark skipped
                    // frames.
                    if (GetCalibrationFrames()[cf].MarkerPositions2D == null)
                        continue;
                    XmlElement frameResults = doc.CreateElement(ResourceStrings4.GetString(-194609824));
                    cameraCalibrationFrames.AppendChild(frameResults);

                    XmlAttribute frameV = doc.CreateAttribute(ResourceStrings4.GetString(-194609795));
                    frameV.Value = cf.ToString();
                    frameResults.Attributes.Append(frameV);

                    XmlAttribute xyz = doc.CreateAttribute(ResourceStrings4.GetString(-194609783));
                    // Only the first 3D marker position of the frame is written.
                    xyz.Value = XmlHelpers.FormatValue(GetCalibrationFrames()[cf].MarkerPosition3D[0]);
                    frameResults.Attributes.Append(xyz);

                    XmlAttribute frame = doc.CreateAttribute(ResourceStrings4.GetString(-194609766));
                    frame.Value = "";
                    // Concatenates column 0 of the 2D position array for every row, each value
                    // followed by a separator string, so the text ends with a trailing separator.
                    for (int index = 0; index < GetCalibrationFrames()[cf].MarkerPositions2D.GetLength(0); ++index)
                        frame.Value = frame.Value + XmlHelpers.FormatValue(GetCalibrationFrames()[cf].MarkerPositions2D[index, 0]) + ResourceStrings4.GetString(-194524041);
                    frameResults.Attributes.Append(frame);
                }

            }

        // The writer uses ASCII encoding, which matches the encoding name given in the XML
        // declaration.
        XmlTextWriter writer = new XmlTextWriter(xmlPath, Encoding.ASCII);
        writer.Formatting = Formatting.Indented;
        doc.WriteContentTo(writer);
        writer.Close();
    }

    /// <summary>
    /// Reads cameras and light from binary file. Camera count must match current camera count,
    /// current resolutions of cameras are kept.
    /// </summary>
    public void SaveBinary(string path)
    {
        // The loader captures the current cameras so their resolutions can be copied onto the
        // loaded ones; WithFormatter supplies the formatter that LoadFromBinaryStream starts from.
        BinaryProjectLoader loader = new BinaryProjectLoader();
        loader.filePath = path;
        loader.owner = this;
        loader.cameras = GetCameras();
        MotionCaptureSerializer.WithFormatter(loader.LoadFromBinaryStream);
    }

    public void LoadCamerasAndLight(string filePath)
    {
        List<Camera> currentCameras = GetCameras();
        var xpd = new XPathDocument(filePath);
        var loadedCameras = Camera.Deserialize(xpd);
        // A different camera count throws, except in live sessions, where the loaded list is taken
        // as is.
        if (loadedCameras.Count != GetCameras().Count)
            if (!ProjectDescriptor.IsLiveSession)
                throw new Exception(LocalizedStrings3.GetResourceText8());

        // We set actual values of resolution
        SetCameras(loadedCameras);
        if (!ProjectDescriptor.IsLiveSession)
        {
            // Outside live sessions the counts are equal, and each loaded camera keeps the
            // resolution of the camera at the same index before loading.
            for (int i = 0; i < GetCameras().Count; i++)
            {
                GetCameras()[i].ResolutionWidth = currentCameras[i].ResolutionWidth;
                GetCameras()[i].ResolutionHeight = currentCameras[i].ResolutionHeight;
            }
        }

        if (GetSubKind() == ProjectSubKind.Action && GetVideoLayout() != null && !GetVideoLayout().HasDepth)
        {
            // A missing light element leaves the current light untouched.
            Light lightSource = Light.Deserialize(xpd);
            if (lightSource != null)
                SetLight(lightSource);
        }
    }

    public void LoadBinary(string filePath)
    {
        List<Camera> currentCameras = GetCameras();
        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            ProjectReader reader = new ProjectReader(fs);
            ProjectHeader localHeader = reader.ReadHeader();

            // Outside live sessions the file's layout must be compatible with the current one
            // before anything is taken from it.
            if (!ProjectDescriptor.IsLiveSession)
                localHeader.VideoLayout.CheckCompatibleWith(header.VideoLayout);

            // Cameras are replaced from the file's device entries and the light from the file's
            // header, even when that light is null.
            LoadCamerasFromDevices(localHeader);
            header.Light = localHeader.Light;
        }

        if (!ProjectDescriptor.IsLiveSession)
        {
            // Resolutions of the cameras that were present before loading are copied back by
            // index, just as in LoadCamerasAndLight.
            for (int i = 0; i < GetCameras().Count; i++)
            {
                GetCameras()[i].ResolutionWidth = currentCameras[i].ResolutionWidth;
                GetCameras()[i].ResolutionHeight = currentCameras[i].ResolutionHeight;
            }
        }
    }

    /// <summary>
    /// Calculates 3D positions and camera transforms using calibration frames of
    /// RegionOfInterest from BeginFrame to EndFrame.
    /// </summary>
    public void CaptureCalibrationResults()
    {
        // Stored 3D calibration points are supplied only in Calibration projects; other sub kinds
        // pass null.
        CalibrationHeader.MarkerPositionGetter calibCollect = (GetSubKind() == ProjectSubKind.Calibration) ?
            new CalibrationHeader.MarkerPositionGetter(Callback_CalibrationCollect3DFrame) : null;

        // EndFrame is passed plus one, so a region from frame 10 to 20 is given as the tuple (10,
        // 21) and covers eleven frames.
        GetCalibrationHeader().CaptureCalibrationResult(GetCameras(), GetMarkersPerFrame(), calibCollect,
            Tuple.Create(RegionOfInterest.BeginFrame, RegionOfInterest.EndFrame + 1));
    }

    public void ApplyUnityTransform()
    {
        // Only Calibration projects get a setter that writes rescaled points back into the
        // calibration frames, without a null check on the frame array.
        CalibrationHeader.MarkerPositionSetter setter = (GetSubKind() == ProjectSubKind.Calibration) ?
            new CalibrationHeader.MarkerPositionSetter(Callback_CalibrationSetNewScale) : null;

        GetCalibrationHeader().ApplyCameraSystemUnityTransform(
            GetCameras(),
            setter,
            Tuple.Create(RegionOfInterest.BeginFrame, RegionOfInterest.EndFrame + 1));
    }

    /// <summary>
    /// Applies camera transforms to calibration frames of Region Of Interest.
    /// Calibration results are captured first, if not captured yet.
    /// </summary>
    /// <param name="withDate"></param>
    public void ApplyCameraTransform(bool withDate)
    {
        // Results are captured on demand, so calling this first on a fresh project still works
        // from current data.
        if (!GetCalibrationHeader().CalibrationResultCaptured())
            CaptureCalibrationResults();

        CalibrationHeader.MarkerPositionSetter setter = (GetSubKind() == ProjectSubKind.Calibration) ?
            new CalibrationHeader.MarkerPositionSetter(Callback_CalibrationApplyTransform) : null;

        GetCalibrationHeader().ApplyCameraSystemTransform(
            GetCameras(),
            setter,
            Tuple.Create(RegionOfInterest.BeginFrame, RegionOfInterest.EndFrame + 1),
            withDate);
    }

    /// <summary>
    /// Sets callbacks of region of interest, takes track and hand tracks of characters.
    /// </summary>
    public void RebindTimelineCallbacks()
    {
        // Also called by LoadProject. The clip's EditingStarted and EditingFinished events are
        // subscribed with +=, so every call adds handlers, while the callback properties are
        // simply overwritten.
        SetupTimelineClip(RegionOfInterest);
        if (GetTakesTrack() != null)
            SetupTimelineTrack(GetTakesTrack());
        if (GetCharacters() != null)
        {
            foreach (CharacterHeader chr in GetCharacters())
            {
                if (chr != null)
                {
                    // Each character's hand tracks get the same callbacks as the takes track.
                    if (chr.RHandTrack != null)
                        SetupTimelineTrack(chr.RHandTrack);
                    if (chr.LHandTrack != null)
                        SetupTimelineTrack(chr.LHandTrack);
                }
            }
        }
    }

    private void RaiseCameraSwitchingInProgress()
    {
        if (CameraSwitchingInProgress != null)
            CameraSwitchingInProgress();
    }

    private void RaiseCameraSwitchingFinished()
    {
        if (CameraSwitchingFinished != null)
            CameraSwitchingFinished();
    }

    private void OnRightMoved(object sender, EventArgs e)
    {
        if (RightMoved != null)
            RightMoved(sender, e);
    }

    private void OnLeftMoved(object sender, EventArgs e)
    {
        if (LeftMoved != null)
            LeftMoved(sender, e);
    }

    /// <summary>
    /// Returns the time unchanged when no SnappingCallback is set, so tracks and clips always
    /// receive a usable value.
    /// </summary>
    private TimeSpan SnappingCallbackCall(TimelineClip clip, bool flag, TimeSpan time)
    {
        if (SnappingCallback != null)
            return SnappingCallback(clip, flag, time);
        return time;
    }

    /// <summary>
    /// The end of a clip edit is reported through the same delegate as leaving a fixed frame on a
    /// track.
    /// </summary>
    private void OnEditingFinished(object sender, EventArgs e)
    {
        RaiseCameraSwitchingFinished();
    }

    private void SetupTimelineTrack(TimelineTrack track)
    {
        track.CallbackForEnteringToFixedFrame = RaiseCameraSwitchingInProgress;
        track.CallbackForLeavingFromFixedFrame = RaiseCameraSwitchingFinished;
        track.CallbackForLeftMoved = OnLeftMoved;
        track.CallbackForRightMoved = OnRightMoved;
        // Tracks and clips both get the project's current frame through these callbacks.
        track.CallbackForCurrentFrame = Callback_CalibrationCollectCurrentFrameNumber;
        track.CallbackForSnap = SnappingCallbackCall;
    }

    private void SetupTimelineClip(TimelineClip clip)
    {
        clip.EditingStarted += (sender, e) => RaiseCameraSwitchingInProgress();
        clip.EditingFinished += OnEditingFinished;
        clip.CallbackForLeftMoved = OnLeftMoved;
        clip.CallbackForRightMoved = OnRightMoved;
        clip.CallbackForCurrentFrame = Callback_CalibrationSetFrameOrderNumber;
        clip.CallbackForSnap = SnappingCallbackCall;
    }

    /// <summary>
    /// Rebuilds the device array from scratch with one entry per camera, in the same order;
    /// LoadCamerasFromDevices reverses this mapping.
    /// </summary>
    private void FillDevices()
    {
        header.Devices = new MultiSensorDeviceHeader[GetCameras().Count];
        for (int i = 0; i < header.Devices.Length; i++)
        {
            header.Devices[i] = new MultiSensorDeviceHeader();
            header.Devices[i].MainCamera = GetCameras()[i];
        }
    }

    private void LoadCamerasFromDevices()
    {
        LoadCamerasFromDevices(header);
    }

    private void LoadCamerasFromDevices(ProjectHeader source)
    {
        // Replaces the camera list with each device's main camera, in device order; the source
        // must have a non-null Devices array.
        SetCameras(new List<Camera>(source.Devices.Length));
        for (int i = 0; i < source.Devices.Length; i++)
            GetCameras().Add(source.Devices[i].MainCamera);
    }

    #region Callback implementation

    private bool Callback_CalibrationCollect3DFrame(int frameIndex, int markerIndex, out Vector3 v3)
    {
        // Hands out the stored 3D point through the out parameter and returns its validity flag.
        v3 = GetCalibrationFrames()[frameIndex].MarkerPosition3D[markerIndex];
        return GetCalibrationFrames()[frameIndex].MarkerPosition3DValid[markerIndex];
    }

    private void Callback_CalibrationSetNewScale(int frameIndex, int markerIndex, Vector3 p, bool valid)
    {
        var array = GetCalibrationFrames()[frameIndex].MarkerPosition3DValid;
        array[markerIndex] = valid;
        GetCalibrationFrames()[frameIndex].MarkerPosition3D[markerIndex] = p;
    }

    private void Callback_CalibrationApplyTransform(int frameIndex, int markerIndex, Vector3 p, bool valid)
    {
        // A missing calibration frame array is tolerated here, and the call does nothing.
        var frame = GetCalibrationFrames() != null ? GetCalibrationFrames()[frameIndex] : null;
        if (frame != null)
        {
            frame.MarkerPosition3DValid[markerIndex] = valid;
            frame.MarkerPosition3D[markerIndex] = p;
        }
    }

    private int Callback_CalibrationCollectCurrentFrameNumber()
    {
        return CurrentFrame;
    }

    private int Callback_CalibrationSetFrameOrderNumber()
    {
        return CurrentFrame;
    }

    #endregion Callback implementation

    /// <summary>
    /// Carries the target file, owning project and previous cameras into the formatter callback
    /// used by SaveBinary.
    /// </summary>
    private sealed class BinaryProjectLoader
    {
        public string filePath;
        public MotionProject owner;
        public List<Camera> cameras;

        internal void LoadFromBinaryStream(BinaryFormatter binform)
        {
            Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
            // A new formatter reuses the supplied surrogate selector and context. Its binder wraps
            // the supplied binder and is given the listed types, which are the only types this
            // file names as expected in the stream.
            BinaryFormatter formatter = new BinaryFormatter(binform.SurrogateSelector, binform.Context);
            formatter.Binder = new MotionCaptureSerializer.AllowedTypesBinder(binform.Binder,
                typeof(List<>), typeof(Camera), typeof(MultiCameraSystemCalibrationStatistics),
                typeof(MultiCameraSystemCalibrationStatistics.Quality), typeof(Light),
                typeof(Vector2), typeof(Vector3), typeof(Quaternion), typeof(Matrix));
            // The stream must contain a camera list followed by a light, read in that order.
            List<Camera> loadedCameras = formatter.Deserialize(fileStream) as List<Camera>;
            // The light is replaced before the camera count is checked, so a file with the wrong
            // number of cameras still changes the light before the exception.
            owner.SetLight(formatter.Deserialize(fileStream) as Light);
            fileStream.Close();
            if (loadedCameras.Count != owner.GetCameras().Count)
                throw new Exception(LocalizedStrings3.GetResourceText8());
            owner.SetCameras(loadedCameras);
            for (int i = 0; i < owner.GetCameras().Count; i++)
            {
                // Each loaded camera takes the resolution of the previous camera at the same
                // index, which is valid because the counts were checked to be equal.
                owner.GetCameras()[i].ResolutionWidth = cameras[i].ResolutionWidth;
                owner.GetCameras()[i].ResolutionHeight = cameras[i].ResolutionHeight;
            }
        }
    }
}
