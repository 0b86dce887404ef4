/*
 * Holds the summary figures of a multi-camera calibration: a quality grade, four reprojection
 * error statistics, and the bad-marker percentages before and after calibration, all as plain
 * get/set fields. Min and Max choose between grades by their enum order, and Clone returns a
 * memberwise copy.
 */
namespace evveTix.Optics {
    public class MultiCameraSystemCalibrationStatistics {
        /// <summary>
        /// Min and Max compare by declared position, so Unknown &lt; Failed &lt; Good &lt; Perfect,
        /// and reordering these members changes their results.
        /// </summary>
        public enum Quality {
            Unknown,
            Failed,
            Good,
            Perfect
        }

        Quality calibrationQuality;

        float medianReprojectionError;
        float averageReprojectionError;
        float rmsReprojectionError;
        float maxReprojectionError;

        /// <summary>
        /// Returns the worse grade, e.g. Min(Good, Failed) gives Failed; on a tie q2 is returned,
        /// which is the same value.
        /// </summary>
        public static Quality Min(Quality q1, Quality q2) {
            if (q1 < q2)
                return q1;
            return q2;
        }

        public static Quality Max(Quality q1, Quality q2) {
            if (q1 > q2)
                return q1;
            return q2;
        }

        float badMarkerPercentInitial;
        float badMarkerPercentCalibrated;

        /// <summary>
        /// Error and percentage fields start at 0 until a caller sets them.
        /// </summary>
        public MultiCameraSystemCalibrationStatistics() {
            CalibrationQuality = Quality.Unknown;
        }

        public Quality CalibrationQuality {
            get { return calibrationQuality; }
            set { calibrationQuality = value; }
        }
        public float MedianReprojectionError {
            get { return medianReprojectionError; }
            set { medianReprojectionError = value; }
        }
        public float AverageReprojectionError {
            get { return averageReprojectionError; }
            set { averageReprojectionError = value; }
        }
        public float RMSReprojectionError {
            get { return rmsReprojectionError; }
            set { rmsReprojectionError = value; }
        }
        public float MaxReprojectionError {
            get { return maxReprojectionError; }
            set { maxReprojectionError = value; }
        }
        public float BadMarkerPercentInitial {
            get { return badMarkerPercentInitial; }
            set { badMarkerPercentInitial = value; }
        }
        public float BadMarkerPercentCalibrated {
            get { return badMarkerPercentCalibrated; }
            set { badMarkerPercentCalibrated = value; }
        }

        /// <summary>
        /// Every field is a float or an enum, so the copy shares no state with the original.
        /// </summary>
        public MultiCameraSystemCalibrationStatistics Clone() {
            return (MultiCameraSystemCalibrationStatistics)MemberwiseClone();
        }

    }
}
