/*
 * Keeps a calibration snapshot (one transform per camera, plus optional marker positions per
 * frame) and a camera-system transform built from a scale, two rotations and three translations.
 * Capture methods fill the snapshot, and Apply methods write it back to cameras and, through a
 * setter delegate, to markers. ApplyCameraSystemUnityTransform writes it back as stored, while
 * ApplyCameraSystemTransform first composes the system transform on top.
 * CaptureCalibrationResultCompleteMarkers stores markers through the inverse of the current
 * transform. The forward transform in ApplyCameraSystemTransform undoes this while the transform
 * parts stay unchanged. Reset restores an identity transform and drops the camera result, but
 * keeps the marker array and the settings.
 */
namespace evveTix.MotionCapture.Persistence
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using evveTix.Optics;
    using SharpDX;
    #endregion

    public class CalibrationHeader
    {
        /// <summary>
        /// These transform parts are public and freely writable. Reset sets the scale to 1, every
        /// translation to zero and both rotations to identity.
        /// </summary>
        public float CameraSystemScale;
        /// <summary>
        /// This scalar is used only as a Y-axis offset when the transform matrices are built.
        /// </summary>
        public float CameraSystemGroundTranslation;
        public Vector3 CameraSystemGroundTranslation3;
        public Quaternion CameraSystemGroundRotation;
        public Vector3 CameraSystemTranslation;
        public Quaternion CameraSystemRotation;
        /// <summary>
        /// Holds one entry per camera. Both Apply methods index it by the position of each camera
        /// in their list, so it needs at least as many entries as that list.
        /// </summary>
        private CameraTransform[] cameraCalibrationResult;
        /// <summary>
        /// Reset does not touch this value.
        /// </summary>
        private CalibrationSettings calibrationSettings = new CalibrationSettings();

        /// <summary>
        /// Indexed as [frame, marker]. Its first dimension is the end of the capture range, so
        /// frames below the range start keep the default (Zero, not found).
        /// </summary>
        private MarkerCalibration[,] markerCalibrationResult;
        public float DistanceFromCamera0ToOrigin;

        public CalibrationHeader()
        {
            // Starts from the identity transform with nothing captured.
            Reset();
        }

        /// <summary>
        /// The result of the calibration.
        /// </summary>
        public CameraTransform[] CameraCalibrationResult
        {
            get { return cameraCalibrationResult; }
            private set
            {
                cameraCalibrationResult = value;
            }
        }

        /// <summary>
        /// CalibrationSettings to keep track of.
        /// </summary>
        public CalibrationSettings CalibrationSettings
        {
            get { return calibrationSettings; }
            set { calibrationSettings = value; }
        }

        /// <summary>
        /// After this call CalibrationResultCaptured and CalibrationResultIncomplete both return
        /// false, even when marker data is still stored.
        /// </summary>
        public void Reset()
        {
            CameraSystemScale = 1.0f;
            CameraSystemGroundTranslation = 0.0f;
            CameraSystemGroundTranslation3 = Vector3.Zero;
            CameraSystemGroundRotation = Quaternion.Identity;
            CameraSystemTranslation = Vector3.Zero;
            CameraSystemRotation = Quaternion.Identity;

            CameraCalibrationResult = null;
        }

        /// <summary>
        /// Copies the stored rotations and positions directly, with no system transform. When
        /// nothing has been captured it returns silently, whereas ApplyCameraSystemTransform
        /// throws.
        /// </summary>
        public void ApplyCameraSystemUnityTransform(List<Camera> cameras, MarkerPositionSetter setMarkerPosition, Tuple<int, int> markerIndexRange)
        {
            // Apply the calibration result to the cameras.
            if (CameraCalibrationResult == null)
            {
                return;
            }

            for (int i = 0; i < cameras.Count; i++)
            {
                cameras[i].Rotation = CameraCalibrationResult[i].GetRotation();
                cameras[i].Position = CameraCalibrationResult[i].Position;
            }

            // Also apply a marker result
            if (markerCalibrationResult != null && setMarkerPosition != null)
            {
                // The loop stops at the stored frame count. For example, with 10 stored frames and
                // a range of (5, 12), frames 5–9 come from the store, and the next loop reports
                // frames 10 and 11 as Zero and not found.
                for (int f = markerIndexRange.Item1; f < markerIndexRange.Item2; f++)
                {
                    if (f >= markerCalibrationResult.GetLength(0))
                        break;

                    for (int i = 0; i < markerCalibrationResult.GetLength(1); i++)
                    {
                        if (markerCalibrationResult[f, i].Found)
                        {
                            setMarkerPosition(f, i, markerCalibrationResult[f, i].WorldPosition, true);
                        }
                        else
                        {
                            setMarkerPosition(f, i, Vector3.Zero, false);
                        }
                    }
                }

                for (int f = markerCalibrationResult.GetLength(0); f < markerIndexRange.Item2; f++)
                {
                    for (int i = 0; i < markerCalibrationResult.GetLength(1); i++)
                    {
                        setMarkerPosition(f, i, Vector3.Zero, false);
                    }
                }
            }
        }

        public bool CalibrationResultCaptured()
        {
            // True once any camera capture has run, whether or not markers were captured with it.
            return CameraCalibrationResult != null;
        }

        public bool CalibrationResultIncomplete()
        {
            // "Incomplete" means cameras are stored but markers are not. This is the state left by
            // the CaptureCalibrationResultIncomplete overloads until
            // CaptureCalibrationResultCompleteMarkers runs.
            if (CameraCalibrationResult != null)
            {
                return markerCalibrationResult == null;
            }

            return false;
        }

        public void CaptureCalibrationResultIncomplete(IEnumerable<Camera> cameras)
        {
            // Converts each Camera explicitly to a CameraTransform. The array is filled at call
            // time, and any earlier marker data is dropped.
            CameraCalibrationResult = cameras.Select(a => (CameraTransform)a).ToArray();
            markerCalibrationResult = null;
        }

        public void CaptureCalibrationResultIncomplete(IEnumerable<CameraTransform> cameras)
        {
            CameraCalibrationResult = cameras.ToArray();
            markerCalibrationResult = null;
        }

        /// <summary>
        /// The getter's return value says whether the marker was found. The setter receives
        /// Vector3.Zero with found set to false for missing markers.
        /// </summary>
        public delegate bool MarkerPositionGetter(int frame, int marker, out Vector3 position);
        public delegate void MarkerPositionSetter(int frame, int marker, Vector3 position, bool found);

        /// <summary>
        /// Replaces the marker array but leaves the camera result as it is, so it completes an
        /// earlier camera-only capture. Markers that are not found keep the default (Zero, false).
        /// </summary>
        public void CaptureCalibrationResultCompleteMarkers(MarkerPositionGetter getMarkerPosition, Tuple<int, int> markerIndexRange, int markersPerFrame)
        {
            // Capture the calibration result
            Matrix transform = GetInverseTransform();
            markerCalibrationResult = new MarkerCalibration[markerIndexRange.Item2, markersPerFrame];
            for (int f = markerIndexRange.Item1; f < markerIndexRange.Item2; f++)
            {
                for (int i = 0; i < markerCalibrationResult.GetLength(1); i++)
                {
                    Vector3 position;
                    if (getMarkerPosition(f, i, out position))
                    {
                        // For example, if the transform is only a scale of 2, a marker at (4,0,0)
                        // is stored as (2,0,0), and ApplyCameraSystemTransform with the same scale
                        // gives back (4,0,0).
                        markerCalibrationResult[f, i].WorldPosition = Vector3.TransformCoordinate(position, transform);
                        markerCalibrationResult[f, i].Found = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stores camera transforms and raw marker positions without any inverse transform. When
        /// the getter is null, any marker array from before is left in place.
        /// </summary>
        public void CaptureCalibrationResult(IEnumerable<Camera> cameras, int markersPerFrame, MarkerPositionGetter getMarkerPosition, Tuple<int, int> markerIndexRange)
        {
            // Capture the calibration result
            CameraCalibrationResult = cameras.Select(a => (CameraTransform)a).ToArray();

            if (getMarkerPosition != null)
            {
                markerCalibrationResult = new MarkerCalibration[markerIndexRange.Item2, markersPerFrame];
                for (int f = markerIndexRange.Item1; f < markerIndexRange.Item2; f++)
                {
                    for (int i = 0; i < markerCalibrationResult.GetLength(1); i++)
                    {
                        // The out argument writes straight into the array element, and Found takes
                        // the getter's return value.
                        markerCalibrationResult[f, i].Found = getMarkerPosition(f, i, out markerCalibrationResult[f, i].WorldPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the inverse of the camera system transform.
        /// </summary>
        Matrix GetInverseTransform()
        {
            Matrix groundRotation = Matrix.RotationQuaternion(CameraSystemRotation);
            Matrix groundTranslation = Matrix.Translation(CameraSystemTranslation);

            Matrix cameraRotation = Matrix.RotationQuaternion(CameraSystemGroundRotation);
            Matrix cameraTranslation = Matrix.Translation(0, CameraSystemGroundTranslation, 0);

            Matrix groundRotationTranslation = Matrix.Translation(CameraSystemGroundTranslation3);

            Matrix scale = Matrix.Scaling(CameraSystemScale);
            // SharpDX multiplies row vectors from the left, so a point is first rotated by the
            // ground rotation, then moved up in Y, moved by the 3D ground translation, scaled,
            // translated and finally rotated by the system rotation. This is the same matrix that
            // ApplyCameraSystemTransform builds.
            Matrix transform = cameraRotation * cameraTranslation * groundRotationTranslation * scale * groundTranslation * groundRotation;
            // A transform within tolerance of identity returns exact identity, so no rounding from
            // the inversion creeps in.
            if (IsNearIdentity(transform))
            {
                return Matrix.Identity;
            }
            return Matrix.Invert(transform);
        }

        /// <summary>
        /// Each of the 16 entries must be within 0.000001 of the identity matrix's value.
        /// </summary>
        private static bool IsNearIdentity(Matrix transform)
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (i == j)
                    {
                        if (Math.Abs(transform[i, j] - 1) > 0.000001)
                            return false;
                    }
                    else
                    {
                        if (Math.Abs(transform[i, j]) > 0.000001)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Throws ApplicationException when nothing has been captured. The transform is applied to
        /// camera positions and found markers, while rotations compose only the two system
        /// quaternions.
        /// </summary>
        public void ApplyCameraSystemTransform(List<Camera> cameras, MarkerPositionSetter setMarkerPosition, Tuple<int, int> markerIndexRange, bool resetTransformAfterApplying)
        {
            // Apply the calibration result to the cameras.
            if (CameraCalibrationResult == null)
            {
                throw new ApplicationException("No calibration result was made available.");
            }

            Matrix rotation = Matrix.RotationQuaternion(CameraSystemRotation);
            Matrix translation = Matrix.Translation(CameraSystemTranslation);
            Matrix cameraRotation = Matrix.RotationQuaternion(CameraSystemGroundRotation);
            Matrix cameraTranslation = Matrix.Translation(0, CameraSystemGroundTranslation, 0);
            Matrix groundRotationTranslation = Matrix.Translation(CameraSystemGroundTranslation3);
            Matrix scale = Matrix.Scaling(CameraSystemScale);
            Matrix transform = cameraRotation * cameraTranslation * groundRotationTranslation * scale * translation * rotation;

            for (int i = 0; i < cameras.Count; i++)
            {
                cameras[i].Rotation = CameraSystemRotation * CameraSystemGroundRotation * CameraCalibrationResult[i].GetRotation();
                // Scale and translation affect only positions. The orientation comes solely from
                // the quaternion product above.
                cameras[i].Position = Vector3.TransformCoordinate(CameraCalibrationResult[i].Position, transform);
            }

            // Also apply a marker result
            if (markerCalibrationResult != null && setMarkerPosition != null)
            {
                for (int f = markerIndexRange.Item1; f < markerIndexRange.Item2; f++)
                {
                    if (f >= markerCalibrationResult.GetLength(0))
                        break;

                    for (int i = 0; i < markerCalibrationResult.GetLength(1); i++)
                    {
                        if (markerCalibrationResult[f, i].Found)
                        {
                            // Stored markers are put through the forward transform. Markers from
                            // CaptureCalibrationResultCompleteMarkers were stored through its
                            // inverse, and ones from CaptureCalibrationResult were not.
                            Vector3 markerPosition = Vector3.TransformCoordinate(markerCalibrationResult[f, i].WorldPosition, transform);
                            setMarkerPosition(f, i, markerPosition, true);
                        }
                        else
                        {
                            setMarkerPosition(f, i, Vector3.Zero, false);
                        }
                    }
                }

                for (int f = markerCalibrationResult.GetLength(0); f < markerIndexRange.Item2; f++)
                {
                    for (int i = 0; i < markerCalibrationResult.GetLength(1); i++)
                    {
                        setMarkerPosition(f, i, Vector3.Zero, false);
                    }
                }
            }

            // After a reset the camera result is null, so calling this method again without a new
            // capture throws.
            if (resetTransformAfterApplying)
                Reset();
        }

        /// <summary>
        /// The default value, Zero with Found false, is what marks a marker that was not captured.
        /// </summary>
        public struct MarkerCalibration
        {
            public Vector3 WorldPosition;
            public bool Found;
        }
    }
}
