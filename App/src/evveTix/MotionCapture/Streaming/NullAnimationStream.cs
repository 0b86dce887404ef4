/*
 * Does the same bookkeeping as a packet stream but sends nothing. SetFrame only records how many
 * names it was given, so GetNameCount reports what a real stream would, and WritePose does
 * nothing.
 */
namespace evveTix.MotionCapture.Streaming
{
    internal sealed class NullAnimationStream : AnimationStreamBase
    {
        public static readonly NullAnimationStream Instance = new NullAnimationStream();
        /// <summary>
        /// This count is zero until SetFrame is first called.
        /// </summary>
        private int _transformCount;

        public int GetNameCount()
        {
            return _transformCount;
        }

        public void SetFrame(string[] names, int[] parentIndices, SharpDX.Vector3[] initialTranslations, int channelsPerJoint)
        {
            SetTransformCount(names.Length);
        }

        public void WritePose(evveTix.CharacterAnimation.Pose3D mPose)
        {
        }

        private void SetTransformCount(int count)
        {
            _transformCount = count;
        }
    }
}
