using System;

namespace evveTix.Video
{
  /// <summary>
  /// The camera models that a project's video was recorded with; a layout holds the combination.
  /// </summary>
  [Flags]
  public enum CameraModelFlags
  {
    None = 0,
    PsEye = 1 << 0,
    Webcam = 1 << 1,
    Kinect2HD = 1 << 2,
    Kinect2Depth = 1 << 3,
    Microsoft = 1 << 4,
    FixedFovA = 1 << 5,
    FixedFovB = 1 << 6,
    AdjustableFovA = 1 << 7,
    AdjustableFovB = 1 << 8,
    ModelA = 1 << 9,
    ModelB = 1 << 10,
    ModelC = 1 << 11,
    ModelD = 1 << 12,
  }
}
