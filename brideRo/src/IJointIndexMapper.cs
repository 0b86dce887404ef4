/*
 * Maps a joint index from a source pose model to a destination model, returning a nullable index.
 */
namespace brideRo
{
    public interface IJointIndexMapper
    {
        PoseModelId SrcPoseModelId { get; }

        PoseModelId DstPoseModelId { get; }

        int? MapJointIndex(int srcJointIndex);
    }
}
