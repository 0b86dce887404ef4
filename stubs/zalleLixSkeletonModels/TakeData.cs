// Stand-in for the maker's skeleton-model library (zalleLixSkeletonModels): a take (a run of frames with a tracked actor), written from its callers.
using System;

namespace zalleLixSkeletonModels
{
    /// <summary>
    /// A take: the frames from BeginFrameIndex to EndFrameIndex, both included.
    /// </summary>
    [Serializable]
    public sealed class TakeData : IEquatable<TakeData>
    {
        public int BeginFrameIndex;
        public int EndFrameIndex;

        public TakeData(int beginFrameIndex, int endFrameIndex)
        {
            BeginFrameIndex = beginFrameIndex;
            EndFrameIndex = endFrameIndex;
        }

        /// <summary>
        /// Clamps the take to the frames [firstFrame, frameCount).
        /// </summary>
        public void Clip(int firstFrame, int frameCount)
        {
            BeginFrameIndex = Math.Max(firstFrame, Math.Min(BeginFrameIndex, frameCount - 1));
            EndFrameIndex = Math.Max(BeginFrameIndex, Math.Min(EndFrameIndex, frameCount - 1));
        }

        public bool Equals(TakeData other) => other != null && BeginFrameIndex == other.BeginFrameIndex && EndFrameIndex == other.EndFrameIndex;
        public override bool Equals(object obj) => Equals(obj as TakeData);
        public override int GetHashCode() => BeginFrameIndex * 397 ^ EndFrameIndex;
    }
}
