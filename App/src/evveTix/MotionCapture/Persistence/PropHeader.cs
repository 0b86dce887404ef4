/*
 * Prop data: relative model path, handle offset and rotation, and an array of prop frames.
 */
namespace evveTix.MotionCapture.Persistence;

public partial class PropHeader
{
    public string ModelRelativePath;
    public SharpDX.Vector3 HandleOffset;
    public SharpDX.Quaternion HandleRotation;
    public evveTix.MotionCapture.PropFrame[] PropFrames;
}
