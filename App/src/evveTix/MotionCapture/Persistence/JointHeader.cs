/*
 * Holds one joint's serializable description as public fields: name, parent referenced by name,
 * offsets, scale, T-pose rotation and morph vector.
 */
using SharpDX;

namespace evveTix.MotionCapture.Persistence
{
    [System.Serializable]
    public class JointHeader
    {
        public string Name;
        public string ParentName;
        public Vector3 DefaultOffset;
        public Vector3 LocalScale;

        public Vector3 ExtraOffset;
        public Vector3 Offset;
        public Quaternion RotationInTPose;
        public Vector3 Morph;
    }
}
