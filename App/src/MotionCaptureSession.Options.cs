/*
 * Exposes the session's display and tracking settings as bindable properties, and each setter
 * raises a change notification after it writes. Display toggles pass straight through to the
 * scene's visualizers. Tracking options check for a real change, call ResetTrackingJobs, store the
 * value in the project options, copy it to the scene, then notify. The older-algorithm and
 * Gaussian-cost flags switch each other off. Trajectory filter passes can be parked in
 * pendingFrame and restored later. Body measurements are fitted by running simplex optimizers over
 * actor scale objectives.
 */
using System;
using evveTix.Optimization;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
	/// <summary>
	/// The visualizer toggles below have no change check, so every assignment notifies, even when
	/// it repeats the current value.
	/// </summary>
	public bool ShowMassObjects
	{
        get
		{
            return this.scene.CharacterArrayVisualizer.ShowMassObjects;
		}
        set
		{
            scene.CharacterArrayVisualizer.ShowMassObjects = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194622573));
		}
	}

	public bool ShowTrajectories
	{
        get
		{
            return this.scene.CharacterArrayVisualizer.ShowTrajectories;
		}
        set
		{
            scene.CharacterArrayVisualizer.ShowTrajectories = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194622526));
		}
	}

	public bool ShowStrobe
	{
        get
		{
            return scene.CharacterArrayVisualizer.ShowStrobe;
		}
        set
		{
            scene.CharacterArrayVisualizer.ShowStrobe = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194529134));
		}
	}

	public bool ShowExtraStrobe
	{
        get
		{
            return scene.CharacterArrayVisualizer.ShowExtraStrobe;
		}
        set
		{
            scene.CharacterArrayVisualizer.ShowExtraStrobe = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194529117));
		}
	}

	public int SkeletonStrobeStep
	{
        get
		{
            return scene.CharacterArrayVisualizer.SkeletonStrobeStep;
		}
        set
		{
            scene.CharacterArrayVisualizer.SkeletonStrobeStep = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194622535));
		}
	}

	/// <summary>
	/// This binds to the camera visualizer's ShowTrackedObjects, not to the character visualizer
	/// like the properties above.
	/// </summary>
	public bool ShowCameraTrajectories
	{
        get
		{
            return scene.CameraArrayVisualizer.ShowTrackedObjects;
		}
        set
		{
            scene.CameraArrayVisualizer.ShowTrackedObjects = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194622487));
		}
	}

	public bool FootTrackingEnabled
	{
        get
		{
            return Project.GetOptions().FootTrackingMode == evveTix.MotionCapture.TrackingMode.Track;
		}
        set
		{
            // Any mode other than Track reads as false. Asking for false then returns here and
            // leaves that mode as it is. Otherwise the bool is mapped to Track or DoNotTrack and
            // handed to FootTrackingMode, which does the rest.
            if (value == FootTrackingEnabled)
			{
                return;
			}
            
            if (value)
			{
                this.FootTrackingMode = evveTix.MotionCapture.TrackingMode.Track;
			}
			else
			{
                this.FootTrackingMode = evveTix.MotionCapture.TrackingMode.DoNotTrack;
			}
		}
	}

	public bool GroundCollisionsEnabled
	{
        get
		{
            return !Project.GetOptions().GroundCollisionsDisabled;
		}
        set
		{
            // The project stores this inverted, as GroundCollisionsDisabled. The order is: reset
            // jobs, persist, update the scene, notify.
            if (GroundCollisionsEnabled != value)
			{
                ResetTrackingJobs();
                Project.GetOptions().GroundCollisionsDisabled = !value;
                scene.GroundCollisionsEnabled = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194622921));
			}
		}
	}

	public bool ShoulderTrackingEnabled
	{
        get
		{
            return Project.GetOptions().ShoulderTrackingEnabled;
		}
        set
		{
            if (ShoulderTrackingEnabled != value)
			{
                ResetTrackingJobs();
                Project.GetOptions().ShoulderTrackingEnabled = value;
                scene.ShoulderTrackingEnabled = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194622891));
			}
		}
	}

	public int SpineFlexibility
	{
        get
		{
            // The enum's underlying number is exposed as an int. The setter casts any int back to
            // the enum without a range check here.
            return (int)Project.GetOptions().SpineFlexibility;
		}
        set
		{
            if (SpineFlexibility != value)
			{
                ResetTrackingJobs();
                Project.GetOptions().SpineFlexibility = (evveTix.MotionCapture.SpineTrackingOptions)value;
                scene.SpineFlexibility = (evveTix.MotionCapture.SpineTrackingOptions)value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194622861));
			}
		}
	}

	public bool HeadTrackingEnabled
	{
        get
		{
            return Project.GetOptions().HeadTrackingMode == evveTix.MotionCapture.TrackingMode.Track;
		}
        set
		{
            // This works the same way as FootTrackingEnabled: a non-Track mode reads false, so
            // setting false returns early and leaves it unchanged.
            if (value == HeadTrackingEnabled)
			{
                return;
			}
			if (value)
			{
                this.HeadTrackingMode = evveTix.MotionCapture.TrackingMode.Track;
			}
			else
			{
                this.HeadTrackingMode = evveTix.MotionCapture.TrackingMode.DoNotTrack;
			}
		}
	}

	public bool UseOldTrackingAlgorithm
	{
        get
		{
            return Project.GetOptions().UseOldTrackingAlgorithm;
		}
        set
		{
            if (UseOldTrackingAlgorithm != value)
			{
                ResetTrackingJobs();
                Project.GetOptions().UseOldTrackingAlgorithm = value;
                scene.UseOldTrackingAlgorithm = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194622822));
                // Turning the older algorithm on also clears the Gaussian cost and
                // AutoRecoverWithAI flags. Turning it off leaves them as they are.
                if (value)
				{
                    this.UseGaussianCostForTracking = false;
                    this.AutoRecoverWithAI = false;
				}
			}
		}
	}

    /// <summary>
    /// Both limits must hold. For example, count 2 with span 6 gives true; count 1 with span 10
    /// gives false; count 5 with span 5 gives false.
    /// </summary>
    private static bool HasEnoughSamples(int count, int span)
	{
        if (count < 2)
		{
            return false;
		}
        return span >= 6;
	}

	public bool UseGaussianCostForTracking
	{
        get
		{
            return Project.GetOptions().UseGaussianCostForTracking;
		}
        set
		{
            if (UseGaussianCostForTracking != value)
			{
                ResetTrackingJobs();
                Project.GetOptions().UseGaussianCostForTracking = value;
                scene.UseGaussianCostForTracking = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194622792));
                // Three notifications are raised here, so bindings that depend on this flag
                // refresh too.
                RaisePropertyChanged(ResourceStrings4.GetString(-194623792));
				RaisePropertyChanged(ResourceStrings4.GetString(-194622369));
                // The recursion ends quickly: UseOldTrackingAlgorithm is set to false, and its
                // setter only clears flags when given true.
                if (value)
				{
                    this.UseOldTrackingAlgorithm = false;
				}
			}
		}
	}

	public int JointLimitsType
	{
        get
		{
            return (int)Project.GetOptions().JointLimitsType;
		}
        set
		{
            if (JointLimitsType != value)
			{
                ResetTrackingJobs();
                Project.GetOptions().JointLimitsType = (Animation2.JointLimits.JointLimitsType)value;
                scene.JointLimitsType = (Animation2.JointLimits.JointLimitsType)value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194622725));
			}
		}
	}

	public int PredictionType
	{
        get
		{
            return (int)Project.GetOptions().PredictionType;
		}
        set
		{
            if (PredictionType != value)
			{
                ResetTrackingJobs();
                Project.GetOptions().PredictionType = (evveTix.MotionCapture.PredictionType)value;
                scene.PredictionType = (evveTix.MotionCapture.PredictionType)value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194624255));
			}
		}
	}

	/// <summary>
	/// The per-limb flags are read from and written to the scene only. Unlike the options above,
	/// they are not written to the project options.
	/// </summary>
	public bool TrackTorso
	{
        get
		{
            return this.scene.TrackTorso;
		}
        set
		{
            if (this.TrackTorso != value)
			{
                ResetTrackingJobs();
                this.scene.TrackTorso = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194624144));
			}
		}
	}

	public bool TrackHead
	{
        get
		{
            return this.scene.TrackHead;
		}
        set
		{
            if (this.TrackHead != value)
			{
                ResetTrackingJobs();
                this.scene.TrackHead = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194624127));
				// This second notification is shared by the head, arm and leg setters, but not the
				// torso setter.
				RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
			}
		}
	}

	public bool TrackLeftArm
	{
        get
		{
            return this.scene.TrackLeftArm;
		}
        set
		{
            if (this.TrackLeftArm != value)
			{
                ResetTrackingJobs();
                this.scene.TrackLeftArm = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194624111));
				RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
			}
		}
	}

	public bool TrackRightArm
	{
        get
		{
            return this.scene.TrackRightArm;
		}
        set
		{
            if (this.TrackRightArm != value)
			{
                ResetTrackingJobs();
                this.scene.TrackRightArm = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194624092));
				RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
			}
		}
	}

	public bool TrackLeftLeg
	{
        get
		{
            return this.scene.TrackLeftLeg;
		}
        set
		{
            if (this.TrackLeftLeg != value)
			{
                ResetTrackingJobs();
                this.scene.TrackLeftLeg = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194624056));
				RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
			}
		}
	}

	public bool TrackRightLeg
	{
        get
		{
            return this.scene.TrackRightLeg;
		}
        set
		{
            if (this.TrackRightLeg != value)
			{
                ResetTrackingJobs();
                this.scene.TrackRightLeg = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194624037));
				RaisePropertyChanged(ResourceStrings4.GetString(-194621986));
			}
		}
	}

	public bool AutoAdjustCharacterAvailable
	{
        get
		{
            // This always reports false.
            return false;
		}
	}

	public bool IsGaussianTrackingAvailable
	{
        get
		{
            // Gaussian tracking needs calibration to be allowed, exactly one character, and
            // exactly one GPU in use. Any other count gives false.
            return ProjectDescriptor.IsCalibrationAllowed() && CharacterCount == 1 && scene.GpusInUse.Count == 1;
		}
	}

	public bool ShowPoseMismatch
	{
        get
		{
            return this.scene.ShowPoseMismatch;
		}
        set
		{
            this.scene.ShowPoseMismatch = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194622474));
		}
	}

	public double? CurrentPoseMismatch
	{
        get
		{
            return this.scene.CurrentPoseMismatch;
		}
	}

	public bool ShowViewportDimensions
	{
        get
		{
            return this.scene.ShowViewportDimensions;
		}
        set
		{
            this.scene.ShowViewportDimensions = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194617655));
		}
	}

	public bool FilterTrajectoriesAfterRefit
	{
        // This property is backed by the canToggleHeadTracking field. It has no change check, so
        // every set notifies.
        get
		{
            return canToggleHeadTracking;
		}
        set
		{
            canToggleHeadTracking = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194617642));
		}
	}

	public int TrajectoryFilterPasses
	{
        get
		{
            return Project.GetOptions().TrajectoryFilterPasses;
		}
        set
		{
            // Setting the value directly drops any parked value, so a later
            // ApplyPendingTrajectoryFilterPasses will not overwrite it.
            if (this.TrajectoryFilterPasses != value)
			{
                Project.GetOptions().TrajectoryFilterPasses = value;
                // This clears only on a real change. Assigning the current value leaves a parked
                // value in place.
                pendingFrame = null;
                RaisePropertyChanged(ResourceStrings4.GetString(-194623757));
			}
		}
	}

    /// <summary>
    /// This restores the value parked by SavePendingTrajectoryFilterPasses. The setter then clears
    /// pendingFrame. For example, parked 3 with current 0 ends with 3 and null. If nothing is
    /// parked, nothing happens.
    /// </summary>
    internal void ApplyPendingTrajectoryFilterPasses()
	{
        if (pendingFrame.HasValue)
		{
            this.TrajectoryFilterPasses = pendingFrame.Value;
		}
	}

    internal void SavePendingTrajectoryFilterPasses()
	{
        var passes = this.TrajectoryFilterPasses;
        // When zero passes are already set, nothing is parked, and any earlier parked value is
        // kept.
        if (passes == 0)
		{
            return;
		}
        
        // This order is required: the setter nulls pendingFrame, so the saved count must be stored
        // afterwards. For example, 3 passes becomes 0 in the options and 3 in pendingFrame.
        this.TrajectoryFilterPasses = 0;
        pendingFrame = passes;
	}

	public int Evaluations
	{
        get
		{
            return evaluationCount;
		}
        set
		{
            evaluationCount = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194619127));
		}
	}

	public double EvaluationsPerSecond
	{
        get
		{
            return evaluationRate;
		}
        set
		{
            evaluationRate = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194619109));
		}
	}

	public evveTix.CharacterAnimation.TimelineTrack MainTimelineTrack
	{
        get
		{
            return Project.MainTimelineTrack;
		}
	}

	public evveTix.CharacterAnimation.TimelineTrack Takes
	{
        get
		{
            var @project = Project;
            if (@project == null)
			{
                return null;
			}
            return @project.GetTakesTrack();
		}
	}

	public evveTix.CharacterAnimation.TimelineTrack RHandKeyFrames
	{
        get
		{
            // The characters array is indexed directly. An out-of-range SelectedCharacterIndex
            // throws, and a null project fails here, unlike Takes, which returns null.
            return project.GetCharacters()[SelectedCharacterIndex].RHandTrack;
		}
	}

	/// <summary>
	/// This handler is stored in the headPoseFilter field, and the left-hand handler is stored in
	/// footPoseFilter. Only this class can replace them.
	/// </summary>
	public KeyFrameHandler RHandKeyFrameHandler
	{
        get
		{
            return headPoseFilter;
		}
        private set
		{
            headPoseFilter = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194619098));
		}
	}

	public evveTix.CharacterAnimation.TimelineTrack LHandKeyFrames
	{
        get
		{
            return project.GetCharacters()[SelectedCharacterIndex].LHandTrack;
		}
	}

	public KeyFrameHandler LHandKeyFrameHandler
	{
        get
		{
            return footPoseFilter;
		}
        private set
		{
            footPoseFilter = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194619071));
		}
	}

    public MotionRetargeter GetActorTracker(int index)
	{
        // A missing actor collection yields null. The index itself is not checked here.
        if (this.actorCollection == null)
		{
            return null;
		}
        return this.actorCollection[index].GetFilter();
	}

	public evveTix.MotionCapture.ActorProperties ActorProperties
	{
        get
		{
            return scene.Character3DVisualizer.ActorProperties;
		}
	}

    /// <summary>
    /// Every measurement is optional, and null ones are ignored. Height is written first, so both
    /// objectives are built after the new height is in ActorProperties. The subset fit then runs
    /// before the core fit.
    /// </summary>
    public void ApplyBodyMeasurements(float? height, float? subsetFirst, float? coreFirst, float? coreSecond, float? coreThird, float? subsetSecond, float? subsetThird, float? subsetFourth)
	{
        if (height.HasValue)
		{
            this.ActorProperties.Height = height.Value;
		}
        
        // The subset fit runs only if one of the four subset measurements is given. Its optimizer
        // is built with 25, and the core optimizer with 15.
        if (subsetFirst.HasValue || subsetSecond.HasValue || subsetThird.HasValue || subsetFourth.HasValue)
		{
            var objective = ActorScaleObjective.CreateSubset(this.Character3D, this.ActorProperties, subsetFirst, subsetSecond, subsetThird, subsetFourth);
            var optimizer = new SimplexOptimizer2(objective, 25);
            // The search starts from a zero vector sized to the objective's parameter count.
            // ApplyCurrentParameters then writes the parameters the objective holds after
            // minimizing.
            var start = new DoubleVector(objective.GetParameterCount(), 0d);
            optimizer.Minimize(start);
            objective.ApplyCurrentParameters();
		}
        
        // The core fit runs only if at least one of the three core measurements is given. It runs
        // independently of the subset fit above.
        if (coreSecond.HasValue || coreThird.HasValue || coreFirst.HasValue)
		{
            var coreObjective = ActorScaleObjective.CreateCore(this.Character3D, this.ActorProperties, coreFirst, coreSecond, coreThird);
            var coreOptimizer = new SimplexOptimizer2(coreObjective, 15);
            var coreStart = new DoubleVector(coreObjective.GetParameterCount(), 0d);
            coreOptimizer.Minimize(coreStart);
            coreObjective.ApplyCurrentParameters();
		}
	}

	public bool RequireActorColorsSetting
	{
        get
		{
            // A missing project, missing characters or an empty character array gives false before
            // any visualizer is inspected.
            if (Project == null || Project.GetCharacters() == null || Project.GetCharacters().Length == 0)
			{
                return false;
			}
            for (var a = 0; a < scene.CharacterArrayVisualizer.Count; a++)
			{
                // The result is true as soon as any actor's colors equal the default appearance
                // for its index. It is false only when every actor differs from its default.
                if (scene.CharacterArrayVisualizer[a].ActorProperties.Appearance.ColorsAreEqualTo(evveTix.MotionCapture.ActorProperties.GetDefaultAppearance(scene.DefaultAppearance, a)))
				{
                    return true;
				}
			}
            return false;
		}
	}
}
