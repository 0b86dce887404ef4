/*
 * Holds per-project tracking, filtering, export and viewport settings as a mix of public fields
 * and plain properties, with no validation or change notification. The constructor sets only three
 * defaults: jitter removal options built with false, the viewport background taken from
 * CharacterViewport.DefaultBackground, and the QUATERNION_DIFFS prediction type. Every other
 * member keeps its type's default, so flags start false, counts and the export frame rate start at
 * zero, and the export format string starts as null.
 */
using SharpDX;
using App.Views;

namespace evveTix.MotionCapture.Persistence
{
    public class ProjectOptions
    {
        public TrackingMode FootTrackingMode;

        public bool GroundCollisionsDisabled;

        public TrackingMode HeadTrackingMode;

        public bool ShoulderTrackingEnabled;

        private SpineTrackingOptions spineFlexibility;

        private int levelOfDetail;

        /// <summary>
        /// Starts at zero; nothing here limits the number of passes.
        /// </summary>
        public int TrajectoryFilterPasses;

        private JitterRemovalOptions jitterRemovalOptions;

        private bool exportTPoseEnabled;

        private bool recenterOnExportEnabled;

        private bool exportCamerasEnabled;

        /// <summary>
        /// Starts at zero because the constructor never sets it, and assigned values are not
        /// checked.
        /// </summary>
        private float exportFramesPerSecond;

        private bool exportLoopAnimationEnabled;

        private bool exportStoreRemovedTranslationToRootEnabled;

        /// <summary>
        /// Null until first assigned; the constructor provides no default format.
        /// </summary>
        private string mruExportFileFormat;

        private Color viewportBackgroundColor;

        /// <summary>
        /// These public tracking flags can be set directly and all start false.
        /// </summary>
        public bool UseOldTrackingAlgorithm;

        public bool UseGaussianCostForTracking;

        public bool HandTrackingDnnEnabled;

        public bool AutoRecoverWithAI;

        private JointLimits.JointLimitsType jointLimitsType;

        private PredictionType predictionType;

        public SpineTrackingOptions SpineFlexibility
        {
            get
            {
                return spineFlexibility;
            }
            set
            {
                spineFlexibility = value;
            }
        }
        /// <summary>
        /// Any int is accepted, including negative values; no range is enforced.
        /// </summary>
        public int LevelOfDetail
        {
            get
            {
                return levelOfDetail;
            }
            set
            {
                levelOfDetail = value;
            }
        }

        public JitterRemovalOptions JitterRemovalOptions
        {
            get
            {
                return jitterRemovalOptions;
            }
            set
            {
                jitterRemovalOptions = value;
            }
        }

        public bool ExportTPoseEnabled
        {
            get
            {
                return exportTPoseEnabled;
            }
            set
            {
                exportTPoseEnabled = value;
            }
        }

        public bool RecenterOnExportEnabled
        {
            get
            {
                return recenterOnExportEnabled;
            }
            set
            {
                recenterOnExportEnabled = value;
            }
        }

        public bool ExportCamerasEnabled
        {
            get
            {
                return exportCamerasEnabled;
            }
            set
            {
                exportCamerasEnabled = value;
            }
        }

        public float ExportFramesPerSecond
        {
            get
            {
                return exportFramesPerSecond;
            }
            set
            {
                exportFramesPerSecond = value;
            }
        }

        public bool ExportLoopAnimationEnabled
        {
            get
            {
                return exportLoopAnimationEnabled;
            }
            set
            {
                exportLoopAnimationEnabled = value;
            }
        }

        public bool ExportStoreRemovedTranslationToRootEnabled
        {
            get
            {
                return exportStoreRemovedTranslationToRootEnabled;
            }
            set
            {
                exportStoreRemovedTranslationToRootEnabled = value;
            }
        }

        public string MruExportFileFormat
        {
            get
            {
                return mruExportFileFormat;
            }
            set
            {
                mruExportFileFormat = value;
            }
        }

        public Color ViewportBackgroundColor
        {
            get
            {
                return viewportBackgroundColor;
            }
            set
            {
                viewportBackgroundColor = value;
            }
        }
        /// <summary>
        /// Goes through the property setters, which only store the values, so the order of these
        /// three assignments does not matter.
        /// </summary>
        public ProjectOptions()
        {
            JitterRemovalOptions = new JitterRemovalOptions(false);
            // Copies the viewport's shared default, so a new project starts with the background
            // that the viewport class defines.
            ViewportBackgroundColor = CharacterViewport.DefaultBackground;
            PredictionType = PredictionType.QUATERNION_DIFFS;
        }

        /// <summary>
        /// Unlike PredictionType, this is left at the enum's default value, because the constructor
        /// does not set it.
        /// </summary>
        public JointLimits.JointLimitsType JointLimitsType
        {
            get
            {
                return jointLimitsType;
            }
            set
            {
                jointLimitsType = value;
            }
        }
        /// <summary>
        /// Set explicitly in the constructor instead of being left at the enum's default.
        /// </summary>
        public PredictionType PredictionType
        {
            get
            {
                return predictionType;
            }
            set
            {
                predictionType = value;
            }
        }
    }
}
