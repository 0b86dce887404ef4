/*
 * Exposes the display, tracking and filtering options of MocapContext as bindable properties and
 * routes change notifications between them. Most display properties read and write the scene or
 * its character visualizer directly, while tracking settings are written both to the object
 * returned by Project.muq() and to the scene, after CancelJobs has been called. The
 * OnPropertyChanged override turns some notifications into further ones, and
 * OnScenePropertyChanged forwards or reacts to changes raised by the scene. Some pairs of settings
 * keep each other consistent: skin visibility with skin opacity, and the old tracking algorithm
 * with the Gaussian cost option.
 */
namespace evveTix.MotionCapture
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using ActorWardrobe;
    using evveTix.Annotations;
    using evveTix.IO;
    using evveTix.ModelData;
    using evveTix.ModelData.Application;

    public sealed partial class MocapContext : ContextBase, IDisposable
    {
        /// <summary>
        /// The base notification is raised first, then chosen property names cascade into further
        /// notifications or actions. Each cascaded OnPropertyChanged call re-enters this override,
        /// so a derived name can trigger its own cascade in turn.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propNames = null)
        {
            base.OnPropertyChanged(propNames);

            if (propNames == StringLookup.cpr(-2113539813) || propNames == StringLookup.cpr(-2113654532))
            {
                OnPropertyChanged(StringLookup.cpr(-2113567664));
                // Either of the two matched names can change the playing or processing state, so
                // edit mode on the scene is re-synced here: editing is enabled only while nothing
                // is playing or processing.
                Scene.IsInEditMode = !IsPlayingOrProcessing;
            }
            else if (propNames == StringLookup.cpr(-2113650698))
            {
                OnPropertyChanged(StringLookup.cpr(-2113655964));
            }
            else if (propNames == StringLookup.cpr(-2113656057))
            {
                // BeginInvoke queues RefreshLicenseState on the dispatcher instead of running it
                // inline, so it runs after the current notification has finished.
                Dispatcher.BeginInvoke(new Action(RefreshLicenseState));
            }
            else if (propNames == StringLookup.cpr(-2113651708))
            {
                UpdateBiomechTabVisibility();
            }
            else if (propNames == StringLookup.cpr(-2113539834))
            {
                // Project is tested first so the short-circuiting && never calls muc() or reads
                // ProjectDescriptor when no project is loaded. The four dependent notifications
                // are raised only for a calibration project whose descriptor check returns false.
                if (Project != null && Project.muc() == ProjectSubKind.Calibration && !Project.ProjectDescriptor.__n72c482a4e2b8b98ab7ec5432())
                {
                    OnPropertyChanged(StringLookup.cpr(-2113654575));
                    OnPropertyChanged(StringLookup.cpr(-2113654734));
                    OnPropertyChanged(StringLookup.cpr(-2113654764));
                    OnPropertyChanged(StringLookup.cpr(-2113654676));
                }
            }
        }

        /// <summary>
        /// Handles PropertyChanged events raised by the scene. One scene property is re-raised
        /// under a context property name, a second causes camera calibrations to be rebuilt, and
        /// every other name is ignored.
        /// </summary>
        public void OnScenePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            string propertyName = args.PropertyName;
            if (propertyName == StringLookup.cpr(-2113655993))
            {
                OnPropertyChanged(StringLookup.cpr(-2113656150));
                return;
            }

            if (propertyName != StringLookup.cpr(-2113655981))
            {
                return;
            }

            // Calls RebuildCameraCalibrations with false and raises no notification of its own
            // here.
            RebuildCameraCalibrations(false);
        }

        public MocapScene Scene => scene;

        /// <summary>
        /// Backed by the lastTickSeconds field. The setter stores the value and notifies on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public double CurrentPoseCost
        {
            get => lastTickSeconds;
            set
            {
                lastTickSeconds = value;
                OnPropertyChanged(StringLookup.cpr(-2113656188));
            }
        }

        /// <summary>
        /// Passes straight through to the scene and raises nothing itself; the change reaches the
        /// UI when the scene raises the event handled by OnCharacterSelectionChanged.
        /// </summary>
        public int SelectedCharacterIndex
        {
            get => scene.SelectedCharacterIndex;
            set => scene.SelectedCharacterIndex = value;
        }

        /// <summary>
        /// Runs when the scene's character selection changes. It copies the new index into
        /// project.mtu while a project is loaded, raises six dependent notifications, then redraws
        /// the views through RefreshAllViews2.
        /// </summary>
        private void OnCharacterSelectionChanged(object sender, EventArgs e)
        {
            if (project != null)
            {
                project.mtu = scene.SelectedCharacterIndex;
            }

            OnPropertyChanged(StringLookup.cpr(-2113553492));
            OnPropertyChanged(StringLookup.cpr(-2113601011));
            OnPropertyChanged(StringLookup.cpr(-2113651025));
            OnPropertyChanged(StringLookup.cpr(-2113651321));
            OnPropertyChanged(StringLookup.cpr(-2113650875));
            OnPropertyChanged(StringLookup.cpr(-2113650856));

            RefreshAllViews2();
        }

        /// <summary>
        /// The video and depth properties delegate to their layer objects and raise no change
        /// notification here.
        /// </summary>
        public bool ShowVideo
        {
            get => videoLayer.IsEnabled();
            set => videoLayer.SetEnabled(value);
        }

        public float VideoOpacity
        {
            get => videoLayer.GetValue();
            set => videoLayer.SetValue(value);
        }

        public bool ShowDepth
        {
            get => depthLayer.IsEnabled();
            set => depthLayer.SetEnabled(value);
        }

        public float DepthOpacity
        {
            get => depthLayer.GetValue();
            set => depthLayer.SetValue(value);
        }

        /// <summary>
        /// Skin visibility and SkinOpacity keep each other in step. Setting ShowSkin to true while
        /// opacity is 0.05 raises opacity to 0.5; that SkinOpacity setter then assigns ShowSkin =
        /// true, which is already true, so the recursion stops.
        /// </summary>
        public bool ShowSkin
        {
            get => scene.CharacterArrayVisualizer.ShowSkin;
            set
            {
                if (value != ShowSkin)
                {
                    // Both the main and the target character visualizers are updated, so their
                    // skin visibility stays matched.
                    scene.CharacterArrayVisualizer.ShowSkin = value;
                    scene.TargetCharacterArrayVisualizer.ShowSkin = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651007));
                    if (value && SkinOpacity < 0.1f)
                    {
                        SkinOpacity = 0.5f;
                    }
                }
            }
        }

        public float SkinOpacity
        {
            get => scene.SkinOpacity;
            // A change is applied only when the value differs. Any opacity below 0.1 hides the
            // skin: setting 0.05 sets ShowSkin to false, and that setter does not touch opacity
            // because it only raises opacity when turning the skin on.
            set
            {
                if (value != SkinOpacity)
                {
                    scene.SkinOpacity = value;

                    OnPropertyChanged(StringLookup.cpr(-2113650994));
                    ShowSkin = value >= 0.1f;
                }
            }
        }

        /// <summary>
        /// The visualizer flags below are written unconditionally and notify on every assignment,
        /// with no equality check and no job cancellation.
        /// </summary>
        public bool ShowBones
        {
            get => scene.CharacterArrayVisualizer.ShowBones;
            set
            {
                scene.CharacterArrayVisualizer.ShowBones = value;
                OnPropertyChanged(StringLookup.cpr(-2113651168));
            }
        }

        public bool ShowPredictedPose
        {
            get => scene.CharacterArrayVisualizer.ShowPredictedPose;
            set
            {
                scene.CharacterArrayVisualizer.ShowPredictedPose = value;
                OnPropertyChanged(StringLookup.cpr(-2113656166));
            }
        }

        public bool ShowLimits
        {
            get => scene.CharacterArrayVisualizer.ShowLimits;
            set
            {
                scene.CharacterArrayVisualizer.ShowLimits = value;
                OnPropertyChanged(StringLookup.cpr(-2113656078));
            }
        }

        public bool ShowCollisionObjects
        {
            get => scene.CharacterArrayVisualizer.ShowCollisionObjects;
            set
            {
                scene.CharacterArrayVisualizer.ShowCollisionObjects = value;
                OnPropertyChanged(StringLookup.cpr(-2113651152));
            }
        }

        public bool ShowMassObjects
        {
            get => scene.CharacterArrayVisualizer.ShowMassObjects;
            set
            {
                scene.CharacterArrayVisualizer.ShowMassObjects = value;
                OnPropertyChanged(StringLookup.cpr(-2113651187));
            }
        }

        public bool ShowTrajectories
        {
            get => scene.CharacterArrayVisualizer.ShowTrajectories;
            set
            {
                scene.CharacterArrayVisualizer.ShowTrajectories = value;
                OnPropertyChanged(StringLookup.cpr(-2113651078));
            }
        }

        public bool ShowStrobe
        {
            get => scene.CharacterArrayVisualizer.ShowStrobe;
            set
            {
                scene.CharacterArrayVisualizer.ShowStrobe = value;
                OnPropertyChanged(StringLookup.cpr(-2113567087));
            }
        }

        public bool ShowExtraStrobe
        {
            get => scene.CharacterArrayVisualizer.ShowExtraStrobe;
            set
            {
                scene.CharacterArrayVisualizer.ShowExtraStrobe = value;
                OnPropertyChanged(StringLookup.cpr(-2113567008));
            }
        }

        public int SkeletonStrobeStep
        {
            get => scene.CharacterArrayVisualizer.SkeletonStrobeStep;
            set
            {
                scene.CharacterArrayVisualizer.SkeletonStrobeStep = value;
                OnPropertyChanged(StringLookup.cpr(-2113651101));
            }
        }

        public bool ShowCameraTrajectories
        {
            // Reads and writes the mtc flag on the scene's camera array visualizer.
            get => scene.CameraArrayVisualizer.mtc;
            set
            {
                scene.CameraArrayVisualizer.mtc = value;

                OnPropertyChanged(StringLookup.cpr(-2113651117));
            }
        }

        /// <summary>
        /// Tracking settings follow one pattern: an unchanged value does nothing, otherwise
        /// CancelJobs runs before the new value is written to Project.muq() and mirrored on the
        /// scene, so stored and live settings stay equal. The getters read Project.muq() directly
        /// and therefore expect a loaded Project.
        /// </summary>
        public bool FootTrackingEnabled
        {
            get => Project.muq().FootTrackingEnabled;
            set
            {
                if (FootTrackingEnabled != value)
                {
                    CancelJobs();

                    Project.muq().FootTrackingEnabled = value;
                    scene.FootTrackingEnabled = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651215));
                }
            }
        }

        public bool GroundCollisionsEnabled
        {
            // The stored flag is negated, so true here means GroundCollisionsDisabled is false;
            // the setter writes the inverse back.
            get => !Project.muq().GroundCollisionsDisabled;
            set
            {
                if (GroundCollisionsEnabled != value)
                {
                    CancelJobs();

                    Project.muq().GroundCollisionsDisabled = !value;
                    scene.GroundCollisionsEnabled = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651253));
                }
            }
        }

        public bool ShoulderTrackingEnabled
        {
            get => Project.muq().ShoulderTrackingEnabled;
            set
            {
                if (ShoulderTrackingEnabled != value)
                {
                    CancelJobs();

                    Project.muq().ShoulderTrackingEnabled = value;
                    scene.ShoulderTrackingEnabled = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651415));
                }
            }
        }

        public int SpineFlexibility
        {
            // The enum is exposed as its underlying int for binding, and the setter casts the int
            // back to SpineTrackingOptions for both the project options and the scene.
            get => (int)Project.muq().SpineFlexibility;
            set
            {
                if (SpineFlexibility != value)
                {
                    CancelJobs();

                    Project.muq().SpineFlexibility = (SpineTrackingOptions)value;
                    scene.SpineFlexibility = (SpineTrackingOptions)value;

                    OnPropertyChanged(StringLookup.cpr(-2113651449));
                }
            }
        }

        public bool HeadTrackingEnabled
        {
            get => Project.muq().HeadTrackingEnabled;
            set
            {
                if (HeadTrackingEnabled != value)
                {
                    CancelJobs();

                    Project.muq().HeadTrackingEnabled = value;
                    scene.HeadTrackingEnabled = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651428));
                }
            }
        }

        public bool UseOldTrackingAlgorithm
        {
            get => Project.muq().UseOldTrackingAlgorithm;
            set
            {
                if (UseOldTrackingAlgorithm != value)
                {
                    CancelJobs();

                    Project.muq().UseOldTrackingAlgorithm = value;
                    scene.UseOldTrackingAlgorithm = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651338));

                    // The old algorithm and the Gaussian cost are mutually exclusive. Turning this
                    // on clears UseGaussianCostForTracking, whose setter only re-enters this one
                    // when its own value is true, so the pair settles after one step.
                    if (value)
                    {
                        UseGaussianCostForTracking = false;
                    }
                }
            }
        }

        /// <summary>
        /// True only when both minimums are met: for example (2, 6) gives true, while (1, 8) and
        /// (3, 5) give false.
        /// </summary>
        private static bool IsAboveThreshold(int gpuArch, int gpuCores)
        {
            return gpuArch >= 2 && gpuCores >= 6;
        }

        public bool UseGaussianCostForTracking
        {
            get => Project.muq().UseGaussianCostForTracking;
            set
            {
                if (UseGaussianCostForTracking != value)
                {
                    CancelJobs();

                    Project.muq().UseGaussianCostForTracking = value;
                    scene.UseGaussianCostForTracking = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651372));
                    // Two notifications are raised because a second property depends on this
                    // setting.
                    OnPropertyChanged(StringLookup.cpr(-2113654596));

                    if (value)
                    {
                        // Turning the Gaussian cost on clears UseOldTrackingAlgorithm; setting
                        // that to false does not re-enter this setter.
                        UseOldTrackingAlgorithm = false;
                    }
                }
            }
        }

        /// <summary>
        /// JointLimitsType and PredictionType follow the same int-to-enum pattern as
        /// SpineFlexibility.
        /// </summary>
        public int JointLimitsType
        {
            get => (int)Project.muq().JointLimitsType;
            set
            {
                if (JointLimitsType != value)
                {
                    CancelJobs();

                    Project.muq().JointLimitsType = (BoneData.JointLimitsType)value;
                    scene.JointLimitsType = (BoneData.JointLimitsType)value;

                    OnPropertyChanged(StringLookup.cpr(-2113651559));
                }
            }
        }

        public int PredictionType
        {
            get => (int)Project.muq().PredictionType;
            set
            {
                if (this.PredictionType != value)
                {
                    CancelJobs();

                    Project.muq().PredictionType = (PredictionType)value;
                    scene.PredictionType = (PredictionType)value;

                    OnPropertyChanged(StringLookup.cpr(-2113651473));
                }
            }
        }

        /// <summary>
        /// The per-limb Track properties cancel jobs and update only the scene; nothing is written
        /// to Project.muq(), so these values are held by the scene alone.
        /// </summary>
        public bool TrackTorso
        {
            get => scene.TrackTorso;
            set
            {
                if (TrackTorso != value)
                {
                    CancelJobs();

                    scene.TrackTorso = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651684));
                }
            }
        }

        public bool TrackHead
        {
            get => scene.TrackHead;
            set
            {
                if (TrackHead != value)
                {
                    CancelJobs();

                    scene.TrackHead = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651601));
                }
            }
        }

        public bool TrackLeftArm
        {
            get => scene.TrackLeftArm;
            set
            {
                if (TrackLeftArm != value)
                {
                    CancelJobs();

                    scene.TrackLeftArm = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651585));
                }
            }
        }

        public bool TrackRightArm
        {
            get => scene.TrackRightArm;
            set
            {
                if (TrackRightArm != value)
                {
                    CancelJobs();

                    scene.TrackRightArm = value;

                    OnPropertyChanged(StringLookup.cpr(-2113651632));
                }
            }
        }

        public bool TrackLeftLeg
        {
            get => scene.TrackLeftLeg;
            set
            {
                if (TrackLeftLeg != value)
                {
                    CancelJobs();

                    scene.TrackLeftLeg = value;

                    OnPropertyChanged(StringLookup.cpr(-2113653852));
                }
            }
        }

        public bool TrackRightLeg
        {
            get => scene.TrackRightLeg;
            set
            {
                if (TrackRightLeg != value)
                {
                    CancelJobs();

                    scene.TrackRightLeg = value;

                    OnPropertyChanged(StringLookup.cpr(-2113653831));
                }
            }
        }

        public bool AutoAdjustCharacterAvailable => false;

        /// <summary>
        /// True only when the descriptor check passes, exactly one character exists and exactly one
        /// GPU is in use; for example one character on two GPUs gives false.
        /// </summary>
        public bool IsGaussianTrackingAvailable
        {
            get
            {
                if (ProjectDescriptor.__n72c482a4e2b8b98ab7ec5432() && CharacterCount == 1)
                {
                    return scene.GpusInUse.Count == 1;
                }
                return false;
            }
        }

        public bool ShowPoseMismatch
        {
            get => scene.ShowPoseMismatch;
            set
            {
                scene.ShowPoseMismatch = value;
                OnPropertyChanged(StringLookup.cpr(-2113651282));
            }
        }

        public double? CurrentPoseMismatch => scene.CurrentPoseMismatch;

        public bool ShowViewportDimensions
        {
            get => scene.ShowViewportDimensions;
            set
            {
                scene.ShowViewportDimensions = value;
                OnPropertyChanged(StringLookup.cpr(-2113656123));
            }
        }

        /// <summary>
        /// Backed by the afgr field and notifies on every assignment.
        /// </summary>
        public bool FilterTrajectoriesAfterRefit
        {
            get => afgr;
            set
            {
                afgr = value;
                OnPropertyChanged(StringLookup.cpr(-2113656288));
            }
        }

        /// <summary>
        /// Saved in Project.muq(). Any real change clears the value saved by
        /// SuspendTrajectoryFilterPasses in afgs, so a value set from outside wins over a later
        /// restore.
        /// </summary>
        public int TrajectoryFilterPasses
        {
            get => Project.muq().TrajectoryFilterPasses;
            set
            {
                if (TrajectoryFilterPasses != value)
                {
                    Project.muq().TrajectoryFilterPasses = value;
                    afgs = null;
                    OnPropertyChanged(StringLookup.cpr(-2113654559));
                }
            }
        }

        /// <summary>
        /// Writes the saved count back when one exists. Because that setter clears afgs, a second
        /// call does nothing.
        /// </summary>
        private void RestoreTrajectoryFilterPasses()
        {
            if (afgs.HasValue)
            {
                TrajectoryFilterPasses = afgs.Value;
            }
        }

        /// <summary>
        /// Sets the filter passes to zero and keeps the old count in afgs. If the count is already
        /// zero, it returns early and leaves any earlier saved value in place.
        /// </summary>
        private void SuspendTrajectoryFilterPasses()
        {
            int trajectoryFilterPasses = TrajectoryFilterPasses;
            if (trajectoryFilterPasses == 0)
            {
                return;
            }
            TrajectoryFilterPasses = 0;
            // The saved count must be stored after the assignment above, since the
            // TrajectoryFilterPasses setter resets afgs to null; in the reverse order, a count of
            // 3 would be lost and a later restore would have nothing to apply.
            afgs = trajectoryFilterPasses;
        }

        /// <summary>
        /// Backed by the evaluations field and notifies on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public int Evaluations
        {
            get => evaluations;
            set
            {
                evaluations = value;
                OnPropertyChanged(StringLookup.cpr(-2113656315));
            }
        }
    }
}
