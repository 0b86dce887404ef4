/*
 * Holds the settings for a new project before it is created: actor count and per-actor appearance,
 * project sub-kind, camera field of view and scene path, raising PropertyChanged so bound views
 * refresh. The constructor fixes the video layout and permission value, then picks a starting
 * actor count and may switch the sub-kind to calibration. Every per-actor property reads and
 * writes the slot at SelectedActorIndex in two parallel arrays that the ActorCount setter
 * reallocates. LoadProject pulls actor data from an existing project's header, and the Visibility
 * properties derive UI state from the layout, the permission value and the actor count.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using App.Views;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Persistence;
using evveTix.Video;
using ixmeDex.MruList;
using ixmeDex.NewProjectWizard;
using System.Windows;

internal sealed class ProjectDocument : INotifyPropertyChanged
{
    /// <summary>
    /// Base appearance from which ActorProperties builds the default look for each actor index; it
    /// is also the reference that decides whether a loaded appearance counts as customized.
    /// </summary>
    private readonly ActorAppearance prototypeActorAppearance;
    /// <summary>
    /// Supplies per-actor heights and a stored actor count; the ActorCount setter resizes it and
    /// copies its heights into new appearances.
    /// </summary>
    private readonly ActorHeightSelector dataForNewProject;
    private readonly SemanticVersion subscrPermissions;
    private readonly int serverId;
    public readonly string ProjectPath;
    public readonly VideoLayout videoLayout;
    /// <summary>
    /// Parallel to customActorAppearances: the ActorCount setter reallocates both to the same
    /// length, so any index valid in one is valid in the other.
    /// </summary>
    private ActorAppearance[] actorAppearances = new ActorAppearance[0];
    /// <summary>
    /// True for an actor whose appearance was edited or loaded and differs from its default.
    /// </summary>
    private bool[] customActorAppearances = new bool[0];
    /// <summary>
    /// Minimum camera counts for two or three actors, split by colour-only and depth layouts; only
    /// the camera-count hint visibilities read them.
    /// </summary>
    public readonly int twoActorColorCameras = 6;
    public readonly int twoActorDepthCameras = 3;
    public readonly int threeActorColorCameras = 9;
    public readonly int threeActorDepthCameras = 4;
    private int selectedActorIndex;
    private ProjectSubKind projectSubKind = ProjectSubKind.Action;
    private FovMode fovMode;
    private double cameraFov = 75.0;
    private bool autoAdjustFov;
    private string scenePath;

    public ProjectDocument(string workingDir, VideoLayout videoLayout, SemanticVersion subscrPermissions, int serverId, ActorAppearance prototypeActorAppearance, ActorHeightSelector existingCalibration, RecentFileList<MruListEntry> projectMruList)
    {
        if (string.IsNullOrEmpty(workingDir))
            throw new ArgumentOutOfRangeException("workingDir");

        if (videoLayout == null)
            throw new ArgumentNullException("videoLayout");

        if (subscrPermissions == null)
            throw new ArgumentNullException("subscrPermissions");
        ProjectMruList = projectMruList;

        this.ProjectPath = workingDir;
        this.videoLayout = videoLayout;
        this.subscrPermissions = subscrPermissions;
        this.serverId = serverId;

        // The clone is given a fixed height, gender and clothing so every default appearance
        // starts from the same base, whatever the caller passed.
        this.prototypeActorAppearance = prototypeActorAppearance.Clone();
        this.prototypeActorAppearance.Height = 1.7f;
        this.prototypeActorAppearance.Gender = Gender.Male;
        this.prototypeActorAppearance.ClothingModel = ClothingModel.LongSleeveShirt;

        this.dataForNewProject = existingCalibration;
        // Without multi-person tracking the count is forced to one. Otherwise the stored count is
        // capped by GetMinor; for example, a stored count of 3 with GetMinor of 2 gives two
        // actors.
        if (this.IsMultiPersonTrackingAvailable)
        {
            if (dataForNewProject.ActorCount <= 0)
            {
                ActorCount = ItemCount.One;
            }
            else
            {
                ActorCount = (ItemCount)Math.Min(subscrPermissions.GetMinor(), dataForNewProject.ActorCount);
            }
        }
        else
        {
            ActorCount = ItemCount.One;
        }

        // Calibration is chosen only for multi-camera layouts, either when the working folder's
        // name contains the resource string, or for a colour-only layout whose camera models
        // include the Microsoft flag and which is darkened for calibration.
        if (videoLayout.CamerasCount > 1)
        {
            if (Path.GetFileNameWithoutExtension(workingDir).IndexOf(ResourceStrings4.GetString(-194580778), StringComparison.InvariantCultureIgnoreCase) >= 0 || !videoLayout.HasDepth && (videoLayout.CameraModelsCombination & CameraModelFlags.Microsoft) == CameraModelFlags.Microsoft && videoLayout.DarkedForCalibration == true)
            {
                this.projectSubKind = ProjectSubKind.Calibration;
            }
        }
    }

    public RecentFileList<MruListEntry> ProjectMruList
    {
        get; private set;
    }

    /// <summary>
    /// Both lock members pass this document to the invoker from ResourceLoader and cast whatever it
    /// returns to the expected type.
    /// </summary>
    internal bool IsLocked()
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), ".(6RnYd(L[", new object[] { this });
    }

    public string LockReason
    {
        get
        {
            return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "T=22;Yd(LY", new object[] { this });
        }
    }

    /// <summary>
    /// A calibration project uses only the first actor, but the full array is kept so switching
    /// back to another sub-kind restores every actor.
    /// </summary>
    internal ActorAppearance[] GetActiveActors()
    {
        if (projectSubKind != ProjectSubKind.Calibration)
            return actorAppearances;

        if (actorAppearances == null || actorAppearances.Length <= 1)
            return actorAppearances;

        return actorAppearances.Take(1).ToArray();
    }

    /// <summary>
    /// Replaces the selected actor's appearance and marks it customized, then raises change events
    /// so bound views reread height, gender and clothing.
    /// </summary>
    internal void SetSelectedActor(ActorAppearance appearance)
    {
        actorAppearances[SelectedActorIndex] = appearance;
        customActorAppearances[SelectedActorIndex] = true;
        UpdateVisualDataFromAppearances();
    }

    /// <summary>
    /// Depth layouts need at least two cameras and colour-only layouts at least four. For example,
    /// two depth cameras give true, while three colour cameras give false.
    /// </summary>
    public bool IsMultiPersonTrackingAvailable
    {
        get
        {
            if (videoLayout.HasDepth && videoLayout.CamerasCount > 1)
                return true;

            return videoLayout.CamerasCount > 3;
        }
    }

    public bool IsCustomActorAppearance
    {
        get
        {
            return customActorAppearances[SelectedActorIndex];
        }
    }

    public float ActorHeight
    {
        get
        {
            return actorAppearances[SelectedActorIndex].Height;
        }
        set
        {
            // Height is kept to two decimals, so 1.756 is stored as 1.76. A value that rounds to
            // the current height changes nothing and raises no event.
            float newValue = (float)Math.Round(value, 2);
            if (newValue != ActorHeight)
            {
                actorAppearances[SelectedActorIndex].Height = newValue;
                customActorAppearances[SelectedActorIndex] = true;
                OnPropertyChanged("ActorHeight");
            }
        }
    }

    public Gender ActorGender
    {
        get
        {
            return actorAppearances[SelectedActorIndex].Gender;
        }
        set
        {
            if (value != ActorGender)
            {
                actorAppearances[SelectedActorIndex].Gender = value;
                customActorAppearances[SelectedActorIndex] = true;
                OnPropertyChanged("ActorGender");
            }
        }
    }

    public ClothingModel ActorClothingModel
    {
        get
        {
            return actorAppearances[SelectedActorIndex].ClothingModel;
        }
        set
        {
            if (value != ActorClothingModel)
            {
                actorAppearances[SelectedActorIndex].ClothingModel = value;
                customActorAppearances[SelectedActorIndex] = true;
                // The arm colour is checked after the clothing changes, because a shirt worn over
                // long sleeves makes the arm colour visible.
                FixArmsColorIfitsTheSameAsShirtColor();
                OnPropertyChanged("ActorClothingModel");
            }
        }
    }

    private void FixArmsColorIfitsTheSameAsShirtColor()
    {
        // First tries the accent colour with its channels rotated by the actor index. If that
        // still equals the shirt colour, it uses the shirt colour rotated by index plus one, so
        // the two colours end up different.
        if (actorAppearances[SelectedActorIndex].ClothingModel == ClothingModel.TShirtOverLongSleeveShirt &&
           actorAppearances[SelectedActorIndex].ArmsColor == actorAppearances[SelectedActorIndex].ShirtColor)
        {
            actorAppearances[SelectedActorIndex].ArmsColor = ColorPalettes.RotateChannels(ColorPalettes.SteelBlueAccent, SelectedActorIndex);
            if (actorAppearances[SelectedActorIndex].ArmsColor == actorAppearances[SelectedActorIndex].ShirtColor) // maybe it was a same color as ShirtColor color
            {
                actorAppearances[SelectedActorIndex].ArmsColor = ColorPalettes.RotateChannels(actorAppearances[SelectedActorIndex].ShirtColor, (SelectedActorIndex + 1));
            }
        }
    }

    /// <summary>
    /// Raises change events for all three per-actor values, so views refresh after the selected
    /// actor or its appearance changes.
    /// </summary>
    private void UpdateVisualDataFromAppearances()
    {
        OnPropertyChanged("ActorHeight");
        OnPropertyChanged("ActorGender");
        OnPropertyChanged("ActorClothingModel");
    }

    public ItemCount ActorCount
    {
        get
        {
            // Calibration reports one actor while the array keeps its full length, matching
            // GetActiveActors.
            if (projectSubKind == ProjectSubKind.Calibration && actorAppearances.Length > 1)
                return ItemCount.One;

            return (ItemCount)actorAppearances.Length;
        }

        set
        {
            if (value != ActorCount)
            {
                // Existing appearances and custom flags are kept up to the new length. New slots
                // get the default appearance for their index with the flag cleared, and every slot
                // then takes the stored height for its index when one exists.
                int newCount = (int)value;
                var oldActorAppearances = actorAppearances;
                var oldCustomActorAppearances = customActorAppearances;
                actorAppearances = new ActorAppearance[newCount];
                customActorAppearances = new bool[newCount];

                dataForNewProject.SetFrameCount(newCount);
                for (int i = 0; i < newCount; i++)
                {
                    actorAppearances[i] = (i < oldActorAppearances.Length) ? oldActorAppearances[i] : ActorProperties.GetDefaultAppearance(prototypeActorAppearance, i);
                    double? height = dataForNewProject?.GetActorHeightAt(i);
                    if (height.HasValue)
                    {
                        actorAppearances[i].Height = (float)height.Value;
                    }
                    customActorAppearances[i] = (i < oldCustomActorAppearances.Length) ? oldCustomActorAppearances[i] : false;
                }

                OnPropertyChanged("ActorCount");
                OnPropertyChanged(ResourceStrings4.GetString(-194582396));
                OnPropertyChanged(ResourceStrings4.GetString(-194582349));
                OnPropertyChanged(ResourceStrings4.GetString(-194582291));
                // Selection is reset because the old index may lie beyond the new array. The
                // setter's clamp keeps it in range either way.
                SelectedActorIndex = 0;
            }
        }
    }

    public int SelectedActorIndex
    {
        get
        {
            return selectedActorIndex;
        }

        set
        {
            if (value != selectedActorIndex)
            {
                // The requested index is clamped to the array bounds, so with three actors a value
                // of 7 becomes 2. With an empty array the result is 0.
                selectedActorIndex = Math.Max(0, Math.Min(actorAppearances.Length - 1, value));
                OnPropertyChanged("SelectedActorIndex");
                UpdateVisualDataFromAppearances();
            }
        }
    }

    public ProjectSubKind ProjectSubKind
    {
        get
        {
            return projectSubKind;
        }

        set
        {
            if (value != projectSubKind)
            {
                projectSubKind = value;
                OnPropertyChanged("ProjectSubKind");
                // ActorCount is announced as well, because its getter reports one actor while the
                // sub-kind is calibration.
                OnPropertyChanged("ActorCount");
            }
        }
    }

    public FovMode FovMode
    {
        get
        {
            return fovMode;
        }

        set
        {
            if (value != fovMode)
            {
                fovMode = value;
                OnPropertyChanged("FovMode");
            }
        }
    }

    public string CameraFovAsString
    {
        get
        {
            // Formats the value with one decimal, matching the rounding in the CameraFov setter.
            return CameraFov.ToString("F1");
        }
    }

    public double CameraFov
    {
        get
        {
            return cameraFov;
        }

        set
        {
            // Values are rounded to one decimal first, so 74.96 becomes 75.0 and, against the
            // default of 75.0, raises no events.
            var newVal = Math.Round(value, 1);
            if (newVal != cameraFov)
            {
                cameraFov = newVal;
                OnPropertyChanged("CameraFov");
                OnPropertyChanged("CameraFovAsString");
            }
        }
    }

    public bool AutoAdjustFov
    {
        get
        {
            return autoAdjustFov;
        }

        set
        {
            if (value != autoAdjustFov)
            {
                autoAdjustFov = value;
                OnPropertyChanged("AutoAdjustFov");
            }
        }
    }

    public string ScenePath
    {
        get
        {
            return scenePath;
        }

        set
        {
            if (value != scenePath)
            {
                scenePath = value;
                OnPropertyChanged("ScenePath");
            }
        }
    }

    /// <summary>
    /// No page of the wizard offers compression, so a new project starts uncompressed.
    /// </summary>
    internal bool GetIsCompressed()
    {
        return false;
    }

    public void LoadProject(string projectToLoadPath)
    {
        try
        {
            ProjectHeader projectHeader;
            // Only the header is read. The stream is closed before any of it is used.
            using (var fsProject = new FileStream(projectToLoadPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var projectReader = new ProjectReader(fsProject);
                projectHeader = projectReader.ReadHeader();
            }

            // A calibration project with a positive skeleton height and scale factor only sets
            // every current actor to that height. Count, gender and clothing stay as they are.
            if (projectHeader.SubKind == ProjectSubKind.Calibration
                && projectHeader.CalibrationHeader != null
                && projectHeader.CalibrationHeader.CalibrationSettings != null
                && projectHeader.CalibrationHeader.CalibrationSettings.SkeletonHeight > 0
                && projectHeader.CalibrationHeader.CalibrationSettings.SkeletonHeightToScaleFactor > 0)
            {
                for (int i = 0; i < this.actorAppearances.Length; i++)
                {
                    this.actorAppearances[i].Height = projectHeader.CalibrationHeader.CalibrationSettings.SkeletonHeight;
                }
            }
            else
            {
                projectHeader.VideoLayout.CheckCompatibleWith(videoLayout);

                // Other projects must pass the layout compatibility check. Their characters are
                // then copied, capped by GetMinor; for example, four characters with GetMinor of 2
                // load two.
                if (projectHeader.Characters.Length > 0 && subscrPermissions.GetMinor() > 0)
                {
                    int newCount = Math.Min(projectHeader.Characters.Length, subscrPermissions.GetMinor());
                    this.ActorCount = (ItemCount)newCount;
                    for (int i = 0; i < newCount; i++)
                    {
                        this.actorAppearances[i] = projectHeader.Characters[i].Appearance;
                        // A loaded appearance counts as customized only when it differs from the
                        // default for its index, so an unchanged default stays marked as default.
                        this.customActorAppearances[i] = !this.actorAppearances[i].Equals(ActorProperties.GetDefaultAppearance(prototypeActorAppearance, i));
                    }
                    UpdateVisualDataFromAppearances();
                }
            }
        }
        catch (Exception exc)
        {
            // Any failure while reading or applying the header is written as a trace warning and
            // the document keeps its current settings.
            Trace.TraceWarning(exc.ToString());
        }
    }

    public Visibility VisibilityOfCalibrationSubtype
    {
        get
        {
            // The calibration choice appears only for layouts with more than one camera that
            // either include colour or have exactly two cameras.
            if (videoLayout.CamerasCount > 1 && (videoLayout.HasColor || videoLayout.CamerasCount == 2))
                return Visibility.Visible;
            return Visibility.Collapsed;
        }
    }

    public Visibility VisibleOnlyForColorVideo
    {
        get
        {
            if (!videoLayout.HasDepth)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }
    }

    public Visibility VisibleOnlyForDepthVideo
    {
        get
        {
            if (!videoLayout.HasDepth)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }
    }

    public Visibility VisibleOnlyForDepthVideoWithRgb
    {
        get
        {
            if (videoLayout.HasBothDepthAndColor)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }
    }

    public Visibility VisibleOnlyForDualDepthVideo
    {
        get
        {
            if (videoLayout.HasDepth && videoLayout.CamerasCount == 2)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }
    }

    public Visibility MultiPersonLimitedTrialVisibility
    {
        get
        {
            // The limited-trial notice disappears once GetMinor allows more than one actor.
            if (subscrPermissions.GetMinor() > 1)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }
    }

    public Visibility DebugActorCountVisibility
    {
        get
        {
            return Visibility.Collapsed;
        }
    }

    public Visibility MultiPersonLimitedTrialWarningVisibility
    {
        get
        {
            // The warning appears only when the chosen actor count exceeds what GetMinor allows.
            if ((int)ActorCount <= subscrPermissions.GetMinor())
                return Visibility.Collapsed; // hide if it's suitable....

            return Visibility.Visible;
        }
    }

    public Visibility TwoActorsCamerasCountHintVisibility
    {
        get
        {
            if (ActorCount != ItemCount.Two)
                return Visibility.Collapsed;

            int reqiredCamersCount;
            // The threshold depends on whether the layout has depth. For example, two actors on
            // four colour-only cameras fall short of six, so the hint shows.
            if (videoLayout.HasDepth)
                reqiredCamersCount = twoActorDepthCameras;
            else
                reqiredCamersCount = twoActorColorCameras;

            if (videoLayout.CamerasCount >= reqiredCamersCount)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }
    }

    public Visibility ThreeActorsCamerasCountHintVisibility
    {
        get
        {
            if (ActorCount != ItemCount.Three)
                return Visibility.Collapsed;

            int reqiredCamersCount;
            // Same check for three actors: depth layouts need four cameras and colour-only layouts
            // nine.
            if (videoLayout.HasDepth)
                reqiredCamersCount = threeActorDepthCameras;
            else
                reqiredCamersCount = threeActorColorCameras;

            if (videoLayout.CamerasCount >= reqiredCamersCount)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }
    }

    #region PropertyChanged interface

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(String info)
    {
        // The handler is copied to a local first so a listener that unsubscribes between the null
        // check and the call cannot leave a null to invoke.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
            handler(this, new PropertyChangedEventArgs(info));
    }
    #endregion
}
