/*
 * Describes a recording setup: its video format, number of cameras and gyros, camera model flags
 * and an optional calibration flag. Values are validated once and read-only afterwards. The
 * compare and compatibility methods look only at parts of this state, and the Check variants throw
 * when a layout does not match.
 */
using evveTix.Optics;
using zalleLixMath;
using System;
using System.Collections.Generic;

namespace evveTix.Video
{
  public class VideoLayout
  {
    private readonly VideoFormat format;
    private readonly int camerasCount;
    private readonly int gyroCount;

    private readonly CameraModelFlags cameraModelsCombination;
    private readonly bool? darkedForCalibration;

    public VideoLayout(VideoFormat format, int camerasCount, int gyroCount, CameraModelFlags cameraModelsCombination = CameraModelFlags.None, bool? darkedForCalibration = null)
    {
      // A layout always has at least one camera and a non-negative gyro count.
      if (camerasCount < 1) throw new ArgumentOutOfRangeException("There must be at least 1 camera!");
      if (gyroCount < 0) throw new ArgumentOutOfRangeException("Gyro count cannot be negative!");

      this.format = format;
      this.camerasCount = camerasCount;
      this.gyroCount = gyroCount;
      this.cameraModelsCombination = cameraModelsCombination;
      this.darkedForCalibration = darkedForCalibration;
    }

    /// <summary>
    /// Shared default of one color camera and no gyros.
    /// </summary>
    public static readonly VideoLayout Dummy = new VideoLayout(VideoFormat.Color, 1, 0);

    public VideoFormat Format
    {
      get { return format; }
    }

    public bool HasDepth
    {
      // DepthAndColor counts as having depth and, in HasColor, as having color.
      get { return Format == VideoFormat.Depth || Format == VideoFormat.DepthAndColor; }
    }
    public bool HasColor
    {
      get { return Format == VideoFormat.Color || Format == VideoFormat.DepthAndColor; }
    }
    public bool HasBothDepthAndColor
    {
      get { return Format == VideoFormat.DepthAndColor; }
    }

    public int CamerasCount
    {
      get { return camerasCount; }
    }

    public bool HasGyros
    {
      get { return gyroCount > 0; }

    }

    public int GyroCount
    {
      get { return gyroCount; }
    }

    public CameraModelFlags CameraModelsCombination
    {
      get { return cameraModelsCombination; }
    }

    public bool? DarkedForCalibration
    {
      get { return darkedForCalibration; }
    }

    /// <summary>
    /// Compares format, camera count and gyro count only; camera model flags and the calibration
    /// flag are ignored.
    /// </summary>
    public bool EqualTo(VideoLayout l2)
    {
      if (Format != l2.Format) return false;
      if (CamerasCount != l2.CamerasCount) return false;
      if (GyroCount != l2.GyroCount) return false;
      return true;
    }

    /// <summary>
    /// Looser than EqualTo: the camera counts must match and both must agree on having depth. For
    /// example, Depth and DepthAndColor layouts are compatible, while Color and Depth are not.
    /// </summary>
    public bool IsCompatibleWith(VideoLayout other)
    {
      if (other == null) return false;
      if (other.CamerasCount != CamerasCount) return false;
      if (other.HasDepth != HasDepth) return false;
      return true;
    }

    public void CheckCompatibleWith(VideoLayout other)
    {
      CheckCompatibe(IsCompatibleWith(other));
    }

    /// <summary>
    /// Compatible when the list has exactly one camera per layout camera.
    /// </summary>
    public bool IsCompatibleWith(IReadOnlyList<Camera> cameras)
    {
      if (cameras == null) return false;
      if (cameras.Count != CamerasCount) return false;
      return true;
    }

    public void CheckCompatibleWith(IReadOnlyList<Camera> cameras)
    {
      CheckCompatibe(IsCompatibleWith(cameras));
    }

    private void CheckCompatibe(bool isCompatible)
    {
      // Throws ApplicationException so callers can fail fast instead of checking the result.
      if (!isCompatible) throw new ApplicationException("Layout is not compatible!");
    }
  }
}
