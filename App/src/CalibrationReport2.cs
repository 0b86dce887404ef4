/*
 * Rates each camera's calibration as Perfect, Good or Failed from its median reprojection error
 * and bad-marker percent, and folds the per-camera stats into one summary stored on the session.
 * The camera count that picks the limits is saved by ComputeStatistics and read by
 * EvaluateQuality, so ComputeStatistics must run for a project before its cameras are rated.
 * Limits widen by 1.5 unless the project tracks exactly one marker per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using evveTix.Optics;
using zensaNix;

public static class CalibrationReport2
{
  /// <summary>
  /// Scales both error limits and both bad-marker percent limits whenever markers per frame is not
  /// 1.
  /// </summary>
  private static readonly float multiCameraFactor = 1.5f;
  /// <summary>
  /// Written by ComputeStatistics and read by EvaluateQuality; it stays 0 until ComputeStatistics
  /// first runs, which selects the zero entries of both tables.
  /// </summary>
  private static int cameraCount;
  /// <summary>
  /// The limit tables are indexed by camera count; counts from 6 up use the last entry. Entries 0 and 1 are
  /// zero, which makes a camera rated there Perfect only at zero error.
  /// </summary>
  private static readonly float[] perfectErrorLimits = new float[6]
  {
    0.0f,
    0.0f,
    0.1525f,
    0.16f,
    0.175f,
    0.1875f
  };
  /// <summary>
  /// A camera whose median error exceeds the entry for its camera count, times the error factor, is
  /// rated Failed.
  /// </summary>
  private static readonly float[] failedErrorLimits = new float[6]
  {
    0.0f,
    0.0f,
    0.1725f,
    0.175f,
    0.185f,
    0.195f
  };

  public static void ApplyCalibrationStatistics(MotionCaptureSession calibSessionCaptureStats)
  {
    // Clearing every rating first means the summary's quality is computed from these reset ratings
    // rather than from earlier ones.
    foreach (Camera camera in calibSessionCaptureStats.Project.GetCameras())
      camera.Stats.CalibrationQuality = MultiCameraSystemCalibrationStatistics.Quality.Unknown;
    calibSessionCaptureStats.RGBCameraCalibrationStatistics = CalibrationReport2.ComputeStatistics(calibSessionCaptureStats.Project);
  }

  public static void UpdateCameraQuality(MotionCaptureSession calibSessionCaptureStats)
  {
    // Each camera is rated against the camera count saved by the previous ComputeStatistics call,
    // then the summary is recomputed from the new ratings.
    foreach (Camera camera in calibSessionCaptureStats.Project.GetCameras())
      camera.Stats.CalibrationQuality = CalibrationReport2.EvaluateQuality(camera.Stats, calibSessionCaptureStats.Project);
    calibSessionCaptureStats.RGBCameraCalibrationStatistics = CalibrationReport2.ComputeStatistics(calibSessionCaptureStats.Project);
  }

  public static MultiCameraSystemCalibrationStatistics ComputeStatistics(MotionProject project)
  {
    CalibrationReport2.cameraCount = project.GetCameras().Count;
    // The system rating is the lowest per-camera rating in enum order and the maximum error is the
    // largest, while the other figures are plain means across cameras; an empty camera list makes
    // these LINQ aggregates throw.
    return new MultiCameraSystemCalibrationStatistics()
    {
      CalibrationQuality = project.GetCameras().Min<Camera, MultiCameraSystemCalibrationStatistics.Quality>(cam => cam.Stats.CalibrationQuality),
      MedianReprojectionError = project.GetCameras().Average<Camera>(cam => cam.Stats.MedianReprojectionError),
      AverageReprojectionError = project.GetCameras().Average<Camera>(cam => cam.Stats.AverageReprojectionError),
      RMSReprojectionError = project.GetCameras().Average<Camera>(cam => cam.Stats.RMSReprojectionError),
      MaxReprojectionError = project.GetCameras().Max<Camera>(cam => cam.Stats.MaxReprojectionError),
      BadMarkerPercentCalibrated = project.GetCameras().Average<Camera>(cam => cam.Stats.BadMarkerPercentCalibrated),
      BadMarkerPercentInitial = project.GetCameras().Average<Camera>(cam => cam.Stats.BadMarkerPercentInitial)
    };
  }

  private static MultiCameraSystemCalibrationStatistics.Quality EvaluateQuality(
    MultiCameraSystemCalibrationStatistics stats,
    MotionProject proj)
  {
    float num = CalibrationReport2.GetErrorFactor(proj);
    // Counts above 5 clamp to the last table entry, so 9 cameras use index 5.
    int index = Math.Min(CalibrationReport2.cameraCount, CalibrationReport2.perfectErrorLimits.Length - 1);
    // Perfect needs both tests within the perfect limits; otherwise either test over the failed
    // limits means Failed, else Good. Example: 3 cameras with 2 markers per frame give factor 1.5,
    // so Perfect needs median error ≤ 0.24 and bad markers ≤ 52.5%, and Failed starts above 0.2625
    // or 90%.
    return (double) stats.MedianReprojectionError <= CalibrationReport2.perfectErrorLimits[index] * (double) num && (double) stats.BadMarkerPercentCalibrated <= 35.0 * (double) num ? MultiCameraSystemCalibrationStatistics.Quality.Perfect : ((double) stats.MedianReprojectionError > CalibrationReport2.failedErrorLimits[index] * (double) num || (double) stats.BadMarkerPercentCalibrated > 60.0 * (double) num ? MultiCameraSystemCalibrationStatistics.Quality.Failed : MultiCameraSystemCalibrationStatistics.Quality.Good);
  }

  private static float GetErrorFactor(MotionProject proj)
  {
    int num = proj.GetMarkersPerFrame();
    return num != 1 ? CalibrationReport2.multiCameraFactor : 1f;
  }

  public static bool ConfirmBadMarkers(MotionProject proj)
  {
    // A single marker per frame tolerates 15% initial bad markers per camera, anything else 30%.
    float limit = proj.GetMarkersPerFrame() == 1 ? 15f : 30f;
    List<Camera> list = proj.GetCameras().Where<Camera>(a => a.Stats.BadMarkerPercentInitial > limit).ToList<Camera>();
    // No camera over the limit means no dialog and a true result.
    if (list.Count == 0)
      return true;
    string text = ResourceStrings4.GetString(-194634991);
    foreach (Camera camera in list)
      text += string.Format(ResourceStrings4.GetString(-194634884), proj.GetCameras().IndexOf(camera) + 1, camera.Stats.BadMarkerPercentInitial);
    text += ResourceStrings4.GetString(-194634855);
    text += ResourceStrings4.GetString(-194634826);
    text += ResourceStrings4.GetString(-194634774);
    text += ResourceStrings4.GetString(-194635257);
    // The result is whatever the timed confirmation dialog returns; one of its texts differs for
    // single-marker projects, and 30 is passed as its timer argument.
    return DialogWithTimer.ConfirmExecution(Application.Current.MainWindow, ResourceStrings4.GetString(-194635209), text, proj.GetMarkersPerFrame() == 1 ? ResourceStrings4.GetString(-194635060) : ResourceStrings4.GetString(-194635194), 30, ResourceStrings4.GetString(-194520981), ResourceStrings4.GetString(-194636496));
  }
}
