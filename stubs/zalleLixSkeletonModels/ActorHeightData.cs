// Stand-in for the maker's skeleton-model library (zalleLixSkeletonModels): an actor height estimated from sensor frames, written from its callers.
using System;

namespace zalleLixSkeletonModels
{
    /// <summary>
    /// The height of one actor, in metres, and the number of frames it was averaged over.
    /// Compared by value.
    /// </summary>
    [Serializable]
    public struct ActorHeightData : IEquatable<ActorHeightData>
    {
        public double ActorHeight;
        public int FramesUsedForCalculation;

        public ActorHeightData(double actorHeight, int framesUsedForCalculation)
        {
            ActorHeight = actorHeight;
            FramesUsedForCalculation = framesUsedForCalculation;
        }

        public bool Equals(ActorHeightData other) => ActorHeight == other.ActorHeight && FramesUsedForCalculation == other.FramesUsedForCalculation;
        public override bool Equals(object obj) => obj is ActorHeightData other && Equals(other);
        public override int GetHashCode() => ActorHeight.GetHashCode() ^ FramesUsedForCalculation;
    }
}
