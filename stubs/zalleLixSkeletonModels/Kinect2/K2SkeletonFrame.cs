// Stand-in for the maker's skeleton-model library (zalleLixSkeletonModels.Kinect2): a sensor skeleton frame, written from its callers.
using System;
using zalleLixMath;

namespace zalleLixSkeletonModels.Kinect2
{
    /// <summary>
    /// The bodies that a sensor saw in one frame; a slot is null when no body was seen there.
    /// </summary>
    [Serializable]
    public sealed class K2SkeletonFrame
    {
        public K2SkeletonBody[] Bodies;

        public K2SkeletonFrame(K2SkeletonBody[] bodies)
        {
            Bodies = bodies;
        }

        public int BodyCount => Bodies == null ? 0 : Bodies.Length;
    }

    /// <summary>
    /// One body in sensor (camera) space, in metres: a tracking status, position and rotation per
    /// joint, indexed by the sensor's joint order (0 is the hip centre).
    /// </summary>
    [Serializable]
    public sealed class K2SkeletonBody
    {
        public const int JointCount = 25;

        public TrackingStatus[] JointTrackingStatuses;
        public Vector3d[] JointGlobalPositions;
        public Quaternion[] JointGlobalRotations;

        public K2SkeletonBody(TrackingStatus[] jointTrackingStatuses, Vector3d[] jointGlobalPositions, Quaternion[] jointGlobalRotations)
        {
            JointTrackingStatuses = jointTrackingStatuses;
            JointGlobalPositions = jointGlobalPositions;
            JointGlobalRotations = jointGlobalRotations;
        }
    }
}
