/// <summary>
/// Event arguments carrying a pose as a rotation quaternion and a translation.
/// </summary>
public sealed class PoseEventArgs : System.EventArgs
{
    public SharpDX.Quaternion Rotation;
    public SharpDX.Vector3 Translation;
}
