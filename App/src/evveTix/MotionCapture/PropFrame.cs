/*
 * Each prop frame holds three poses: coarse, jitter-removed and Pose.
 */
namespace evveTix.MotionCapture;

public partial class PropFrame
{
    public PropPose CoarsePose;
    public PropPose JitterRemovedPose;
    public PropPose Pose;
}
