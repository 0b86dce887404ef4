namespace brideRo
{
    /// <summary>
    /// Result of one pose estimation; Pose2 and Pose3 are null when no body was found.
    /// </summary>
    public sealed class PoseOutput
    {
        public BoundingBox? BoundingBox { get; internal set; }
        public PoseData2 Pose2 { get; internal set; }
        public PoseData3 Pose3 { get; internal set; }
    }
}
