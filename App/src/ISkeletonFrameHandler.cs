/*
 * A Command that takes a K2SkeletonFrame through HandleSkeletonFrame.
 */
using zalleLixSkeletonModels.Kinect2;

internal interface ISkeletonFrameHandler : Command
{
    void HandleSkeletonFrame(K2SkeletonFrame K2_frame);
}
