/*
 * A prop pose made of a translation vector and a rotation quaternion.
 */
namespace evveTix.MotionCapture;

public partial class PropPose
{
    public SharpDX.Vector3 Translation;
    public SharpDX.Quaternion Rotation;
}
