/*
 * Holds the motion-capture calibration options as bindable properties: marker size, marker colour,
 * calibration mode, skeleton height, a choice between the older and newer algorithm, and many
 * debug switches for solver and stage behaviour. Every setter passes its new value and backing
 * field to the base class's SetPropertyValue, and no property checks or limits the value it is
 * given. Besides storing values, the class does two things. It keeps static lists describing the
 * two enums for selection controls. It also turns a stored solver-script name into a fixed script
 * string, and a static helper maps an integer index to one of those names.
 */
using System.Collections.Generic;
using cytaRia;
using zensaNix;
using SharpDX;

namespace evveTix.MotionCapture
{
    public sealed class CalibrationSettings : ViewModelBase
    {
        /// <summary>
        /// Defaults below are what a new instance exposes until a caller sets something else;
        /// fields without an initializer start at the type's default value.
        /// </summary>
        private bool _autoDetectInitialCamera = true;
        private CalibrationMarkerSize _calibrationMarkerSize = CalibrationMarkerSize.Medium;
        /// <summary>
        /// Kept apart from _calibrationMarkerSize with the same Medium default; writing one
        /// property never changes the other.
        /// </summary>
        private CalibrationMarkerSize _calibrationMarkerSizeUsedForDetection = CalibrationMarkerSize.Medium;
        private CalibrationMode _calibrationMode = CalibrationMode.Normal;
        private bool _debugCalibrationCalibrateTimeShift = true;
        private bool _debugCalibrationSolverExtendedMode = false;
        private string _debugCalibrationSolverExtendedParams = "";
        private bool _debugCalibrationSolverOverrideCalibrationScript = false;
        /// <summary>
        /// Field initializers run before any constructor body, so this static call is evaluated for
        /// each instance; index 0 falls to the helper's default branch and yields "File", which
        /// becomes the stored script.
        /// </summary>
        private string _debugCalibrationSolverCalibrationScript = DebugGetCalibrationSolverCalibrationScriptKinect(0);
        /// <summary>
        /// Also starts as the name "File". The matching getter has no "File" case, so a fresh
        /// instance reports the "Safe" script text through
        /// DebugCalibrationSolverCalibrationScriptKinect.
        /// </summary>
        private string _debugCalibrationSolverCalibrationScriptKinect = DebugGetCalibrationSolverCalibrationScriptKinect(0);
        private bool _debugCalibrationSolverUseMarkerKinect = true;
        private bool _debugCalibrationSolverUseSkeletonKinect = false;
        private bool _debugCalibrationStageComputeMarkerCoordinates = false;
        private bool _debugCalibrationStageFindMisdetections = true;
        private bool _debugCalibrationStageFine = true;
        private bool _debugCalibrationStageForceMarkerPass = false;
        private bool _debugCalibrationStageReset = true;
        private bool _debugCalibrationStageSaveStatistics = false;
        private bool _debugCalibrationStageScaleAndSetGround = true;
        private bool _debugCalibrationStageSkipMarkerPass = false;
        private bool _debugCalibrationStageTrifocal = true;
        private bool _debugCalibrationUseDnnJointsFromFile = false;
        private bool _autoAdjustFov = false;
        /// <summary>
        /// Both colours default to white independently; changing MarkerColor leaves
        /// MarkerColorUsedForDetection as it was.
        /// </summary>
        private SharpDX.Color _markerColor = Color.White;
        private SharpDX.Color _markerColorUsedForDetection = Color.White;
        private float _skeletonHeight = 1.8f;
        /// <summary>
        /// No initializer, so this is 0f until it is set. Nothing in this class derives it from
        /// _skeletonHeight.
        /// </summary>
        private float _skeletonHeightToScaleFactor;
        private bool _useOldCalibrationAlgorithm = false;
        private bool _useOldCalibrationAlgorithmKinect = false;
        /// <summary>
        /// Static readonly, so each list is built once when the class is initialized and is then
        /// shared by every instance.
        /// </summary>
        private static readonly IList<ValueDescription> CalibrationMarkerSizes = ValueDescription.GetAllForEnum<CalibrationMarkerSize>();
        private static readonly IList<ValueDescription> CalibrationModes = ValueDescription.GetAllForEnum<CalibrationMode>();

        public bool AutoDetectInitialCamera
        {
            get { return _autoDetectInitialCamera; }
            set { SetPropertyValue(value, ref _autoDetectInitialCamera); }
        }

        public bool AutoAdjustFOV
        {
            get { return _autoAdjustFov; }
            set { SetPropertyValue(value, ref _autoAdjustFov); }
        }

        public CalibrationMarkerSize CalibrationMarkerSize
        {
            get { return _calibrationMarkerSize; }
            set { SetPropertyValue(value, ref _calibrationMarkerSize); }
        }

        public CalibrationMarkerSize CalibrationMarkerSizeUsedForDetection
        {
            get { return _calibrationMarkerSizeUsedForDetection; }
            set { SetPropertyValue(value, ref _calibrationMarkerSizeUsedForDetection); }
        }

        /// <summary>
        /// Returns the shared static list itself, so every instance and every call hands out the
        /// same list object.
        /// </summary>
        public IList<ValueDescription> AllCalibrationMarkerSizes
        {
            get { return CalibrationMarkerSizes; }
        }
        
        public CalibrationMode CalibrationMode
        {
            get { return _calibrationMode; }
            set { SetPropertyValue(value, ref _calibrationMode); }
        }

        public IList<ValueDescription> AllCalibrationModes
        {
            get { return CalibrationModes; }
        }

        public SharpDX.Color MarkerColor
        {
            get { return _markerColor; }
            set { SetPropertyValue(value, ref _markerColor); }
        }

        public SharpDX.Color MarkerColorUsedForDetection
        {
            get { return _markerColorUsedForDetection; }
            set { SetPropertyValue(value, ref _markerColorUsedForDetection); }
        }
        /// <summary>
        /// Defaults to 1.8f. Setting it does not update SkeletonHeightToScaleFactor; any link
        /// between the two values must come from the caller.
        /// </summary>
        public float SkeletonHeight
        {
            get { return _skeletonHeight; }
            set { SetPropertyValue(value, ref _skeletonHeight); }
        }

        public float SkeletonHeightToScaleFactor
        {
            get { return _skeletonHeightToScaleFactor; }
            set { SetPropertyValue(value, ref _skeletonHeightToScaleFactor); }
        }

        public bool UseOldCalibrationAlgorithm
        {
            get { return _useOldCalibrationAlgorithm; }
            set { SetPropertyValue(value, ref _useOldCalibrationAlgorithm); }
        }

        /// <summary>
        /// A separate flag from UseOldCalibrationAlgorithm; the two are stored and changed
        /// independently.
        /// </summary>
        public bool UseOldCalibrationAlgorithmKinect
        {
            get { return _useOldCalibrationAlgorithmKinect; }
            set { SetPropertyValue(value, ref _useOldCalibrationAlgorithmKinect); }
        }

        public bool DebugCalibrationSolverUseMarkerKinect
        {
            get { return _debugCalibrationSolverUseMarkerKinect; }
            set { SetPropertyValue(value, ref _debugCalibrationSolverUseMarkerKinect); }
        }

        public bool DebugCalibrationSolverUseSkeletonKinect
        {
            get { return _debugCalibrationSolverUseSkeletonKinect; }
            set { SetPropertyValue(value, ref _debugCalibrationSolverUseSkeletonKinect); }
        }

        /// <summary>
        /// This flag and DebugCalibrationStageSkipMarkerPass are separate fields, and nothing here
        /// stops both from being true at once.
        /// </summary>
        public bool DebugCalibrationStageForceMarkerPass
        {
            get { return _debugCalibrationStageForceMarkerPass; }
            set { SetPropertyValue(value, ref _debugCalibrationStageForceMarkerPass); }
        }

        public bool DebugCalibrationStageSkipMarkerPass
        {
            get { return _debugCalibrationStageSkipMarkerPass; }
            set { SetPropertyValue(value, ref _debugCalibrationStageSkipMarkerPass); }
        }

        public bool DebugCalibrationStageReset
        {
            get { return _debugCalibrationStageReset; }
            set { SetPropertyValue(value, ref _debugCalibrationStageReset); }
        }

        public bool DebugCalibrationStageFindMisdetections
        {
            get { return _debugCalibrationStageFindMisdetections; }
            set { SetPropertyValue(value, ref _debugCalibrationStageFindMisdetections); }
        }

        public bool DebugCalibrationStageTrifocal
        {
            get { return _debugCalibrationStageTrifocal; }
            set { SetPropertyValue(value, ref _debugCalibrationStageTrifocal); }
        }

        public bool DebugCalibrationStageFine
        {
            get { return _debugCalibrationStageFine; }
            set { SetPropertyValue(value, ref _debugCalibrationStageFine); }
        }

        /// <summary>
        /// Only stores the flag; this class never uses it to choose between
        /// DebugCalibrationSolverCalibrationScript and the Kinect script.
        /// </summary>
        public bool DebugCalibrationSolverOverrideCalibrationScript
        {
            get { return _debugCalibrationSolverOverrideCalibrationScript; }
            set { SetPropertyValue(value, ref _debugCalibrationSolverOverrideCalibrationScript); }
        }

        /// <summary>
        /// Stored and returned exactly as given, with no name-to-script mapping like the Kinect
        /// variant below.
        /// </summary>
        public string DebugCalibrationSolverCalibrationScript
        {
            get { return _debugCalibrationSolverCalibrationScript; }
            set { SetPropertyValue(value, ref _debugCalibrationSolverCalibrationScript); }
        }

        /// <summary>
        /// The getter and setter work on different things: the setter stores a script name, and the
        /// getter returns the full script text for that name. For example, setting "Minimal" makes
        /// the getter return the long Minimal string, so reading the value and writing it back
        /// stores script text instead of a name.
        /// </summary>
        public string DebugCalibrationSolverCalibrationScriptKinect
        {
            get 
            {
                string script;
                // A string switch sends any value without its own case to default, and that
                // includes null, "File" and names that differ only in letter case.
                switch (_debugCalibrationSolverCalibrationScriptKinect)
                {
                    // The default label shares this section with "Safe", so every unrecognized
                    // name produces the same text as "Safe".
                    default:
                    case "Safe":
                        script = "L 2D-2D 1 -- P 2D-2D 1 -- L 2D-2D 4 -- P 2D-2D 1 -- L 2D-2D 8 -- P 2D-2D 1 -- L 2D-2D 12 -- P 2D-2D 1 --"
                            + " L 2D-2D 16 -- P 2D-2D 1 -- L 2D-3D 6 -- L 2D-3D 8 -- L 2D-3D 10 3.0 3D-3D 4.0 -- P 2D-3D 1 -- L 2D-3D 8"
                            + " -- L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D 750 -- P 2D-3D 1,11,21 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 --"
                            + " L 2D-3D 750 -- P 2D-3D 1 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D 1500 -- P 2D-3D 1 -- L 2D-3D 8"
                            + " -- L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D 25000 T -- P 2D-3D 1 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D"
                            + " 500 -- P 2D-3D 1 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D 10000 -- P 2D-3D 1 -- L 2D-3D 8 --"
                            + " L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D 19000 -- P 2D-3D 1";
                        break;

                    case "Minimal":
                        script = "18 L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 1.0 3D-3D 1.0 -- L 2D-3D 3 5.0 -- P 2D-3D 1 -- L 2D-3D 8 -- L 2D-3D 1 --"
                            + " L 2D-3D 4 1.0 3D-3D 1.0 -- L 2D-3D 3 5.0 -- P 2D-3D 1,11,21 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 10000"
                            + " 3D-3D 40000.0 -- L 2D-3D 3 5.0 -- P 2D-3D 1 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 10000 3D-3D 40000.0 --"
                            + " L 2D-3D 3 5.0 -- P 2D-3D 1 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 10000 3D-3D 40000.0 -- L 2D-3D 3 5.0 T"
                            + " -- P 2D-3D 1 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 10000 3D-3D 40000.0 -- L 2D-3D 3 5.0 -- P 2D-3D 1 --"
                            + " L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 10000 3D-3D 40000.0 -- L 2D-3D 3 5.0 T -- P 2D-3D 1,11,21 -- L 2D-3D"
                            + " 8 -- L 2D-3D 1 -- L 2D-3D 4 10000 3D-3D 40000.0 -- L 2D-3D 3 5.0 -- P 2D-3D 1,11,21,31 -- L 2D-3D 4 8000"
                            + " 3D-3D 2000.0 -- L 2D-3D 3 500.0 -- P 2D-3D 1,11,21,31 -- L 2D-3D 6 8000 3D-3D 2000.0 -- L 2D-3D 3 500.0 --"
                            + " P 2D-3D 1,11,21 -- L 2D-3D 6 -- L 2D-3D 4 -- L 2D-3D 8 -- L 2D-3D 3 0.01";
                        break;

                    // Each named case builds its script by concatenating literals and then leaves
                    // the switch with break, so exactly one assignment reaches the return.
                    case "Trifocal":
                        script = "L 2D-3D 3 2D-2D 500000 -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D 3 2D-2D 500000 -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D"
                            + " 3 2D-2D 500000 -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D 3 2D-2D 500000 -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D"
                            + " 3 2D-2D 500000 T -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D 3 2D-2D 500000 -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D"
                            + " 3 2D-2D 500000 -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D 3 2D-2D 500000 T -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D"
                            + " 3 2D-2D 500000 -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D 3 2D-2D 500000 -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D"
                            + " 3 2D-2D 500000 -- P 2D-3D 1,11,21 -- L 2D-3D 9 -- L 2D-3D 3 2D-2D 500000 T -- P 2D-3D 1 -- L 2D-3D 9 --"
                            + " L 2D-3D 3 2D-2D 500000 -- P 2D-3D 1 -- L 2D-3D 9 -- L 2D-3D 3 2D-2D 500000 -- P 2D-3D 1,11,21,31 -- L"
                            + " 2D-3D 3 2D-2D 5000000 -- P 2D-3D 1,11,21,31 -- L 2D-3D 3 2D-2D 5000000 -- P 2D-3D 1,11,21,31 -- L 2D-3D"
                            + " 3";
                        break; 
                    
                    case "Fine":
                        script = "L 2D-2D 1 -- P 2D-2D 1 -- L 2D-2D 4 -- P 2D-2D 1 -- L 2D-2D 8 -- P 2D-2D 1 -- L 2D-2D 12 -- P 2D-2D 1 --"
                            + " L 2D-2D 16 -- P 2D-2D 1 -- L 2D-3D 6 -- L 2D-3D 8 -- L 2D-3D 10 3.0 3D-3D 4.0 --  -- P 2D-3D 1 -- L"
                            + " 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D 750 -- P 2D-3D 1,11,21 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D"
                            + " 4 -- L 2D-3D 750 -- P 2D-3D 1 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D 1500 -- P 2D-3D 1 -- L"
                            + " 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D 25000 T -- P 2D-3D 1 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D"
                            + " 4 -- L 2D-3D 500 -- P 2D-3D 1 -- L 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D 10000 -- P 2D-3D 1 -- L"
                            + " 2D-3D 8 -- L 2D-3D 1 -- L 2D-3D 4 -- L 2D-3D 19000 -- P 2D-3D 1";
                        break;
                }

                // Every call rebuilds the text from the stored name; nothing is cached, so it
                // always follows the latest setter value.
                return script;
            }
            // The name is stored with no check, so a misspelled name is accepted here and only
            // shows up later as the "Safe" script from the getter.
            set { SetPropertyValue(value, ref _debugCalibrationSolverCalibrationScriptKinect); }
        }

        /// <summary>
        /// Maps an index to a script name: 1 gives "Minimal", 2 gives "Fine" and 3 gives
        /// "Trifocal". It never returns "Safe".
        /// </summary>
        public static string DebugGetCalibrationSolverCalibrationScriptKinect(int index)
        {
            switch (index)
            {
                case 1:
                    return "Minimal";
                case 2:
                    return "Fine";
                case 3:
                    return "Trifocal";
                // Default is stacked on case 4, so 0, 4, negatives and anything above 4 all return
                // "File". For example, index 0 (used by the field initializers) gives "File",
                // which the Kinect getter then turns into the "Safe" script.
                default:
                case 4:
                    return "File";
            }
        }

        /// <summary>
        /// A plain flag. This class does not read it, and it has no effect on
        /// DebugCalibrationSolverExtendedParams.
        /// </summary>
        public bool DebugCalibrationSolverExtendedMode
        {
            get { return _debugCalibrationSolverExtendedMode; }
            set { SetPropertyValue(value, ref _debugCalibrationSolverExtendedMode); }
        }

        /// <summary>
        /// Stored verbatim with no parsing or validation here.
        /// </summary>
        public string DebugCalibrationSolverExtendedParams
        {
            get { return _debugCalibrationSolverExtendedParams; }
            set { SetPropertyValue(value, ref _debugCalibrationSolverExtendedParams); }
        }

        public bool DebugCalibrationStageComputeMarkerCoordinates
        {
            get { return _debugCalibrationStageComputeMarkerCoordinates; }
            set { SetPropertyValue(value, ref _debugCalibrationStageComputeMarkerCoordinates); }
        }

        /// <summary>
        /// Defaults to true, like the reset, misdetection, trifocal and fine stage flags; the
        /// marker-coordinate, statistics and forced-marker flags default to false.
        /// </summary>
        public bool DebugCalibrationStageScaleAndSetGround
        {
            get { return _debugCalibrationStageScaleAndSetGround; }
            set { SetPropertyValue(value, ref _debugCalibrationStageScaleAndSetGround); }
        }

        public bool DebugCalibrationStageSaveStatistics
        {
            get { return _debugCalibrationStageSaveStatistics; }
            set { SetPropertyValue(value, ref _debugCalibrationStageSaveStatistics); }
        }

        public bool DebugCalibrationUseDnnJointsFromFile
        {
            get { return _debugCalibrationUseDnnJointsFromFile; }
            set { SetPropertyValue(value, ref _debugCalibrationUseDnnJointsFromFile); }
        }

        /// <summary>
        /// Defaults to true and, like the other debug flags, only stores the value for other code
        /// to read.
        /// </summary>
        public bool DebugCalibrationCalibrateTimeShift
        {
            get { return _debugCalibrationCalibrateTimeShift; }
            set { SetPropertyValue(value, ref _debugCalibrationCalibrateTimeShift); }
        }
    }
}
