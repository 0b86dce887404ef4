/*
 * Holds a camera position and rotation, and converts an evveTix.Optics.Camera into a new
 * CameraTransform by copying both values.
 */
using SharpDX;

public sealed class CameraTransform
{
    public Vector3 Position {  get; set; }
    private Quaternion rotation;
    public Quaternion GetRotation() => this.rotation;
    public void SetRotation(Quaternion value) => this.rotation = value;

    public static implicit operator CameraTransform(evveTix.Optics.Camera value)
    {
        // A null camera converts to null instead of throwing.
        if (value is null)
            return null;

        var result = new CameraTransform()
        {
            Position = value.Position,
        };
        result.SetRotation(value.Rotation);
        return result;
    }
}
