/// <summary>
/// Which key pose of a frame an export reads: the tracked pose (KeyPose1) or the user's edited pose
/// (KeyPose2), where there is one.
/// </summary>
public enum ExportPoseType
{
    Default,
    User
}
