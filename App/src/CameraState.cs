/// <summary>
/// Captures a camera's resolution, field of view, pixel aspect ratio, position, rotation and target
/// distance at construction, and can write them back later through Apply. A null camera yields an
/// invalid snapshot with default fields, which Apply refuses to use. Apply compares each stored
/// value with the camera's current one and assigns only those that differ, so its result tells
/// whether anything changed. Equality, hashing and the operators cover every captured field plus
/// the validity flag.
/// </summary>
internal sealed class CameraState : System.IEquatable<CameraState>
{
    private readonly bool isValid;
    private readonly float fieldOfView;
    private readonly float pixelAspectRatio;
    private readonly SharpDX.Vector3 position;
    private readonly SharpDX.Quaternion rotation;
    private readonly float targetDistance;
    private readonly int resolutionWidth;
    private readonly int resolutionHeight;
    /// <summary>
    /// With a null camera nothing is assigned, so isValid stays false and every field keeps its
    /// default; two such snapshots compare equal.
    /// </summary>
    public CameraState(evveTix.Optics.Camera camera)
    {
        if (camera != null)
        {
            fieldOfView = camera.FieldOfViewInDegrees;
            pixelAspectRatio = camera.PixelAspectRatio;
            position = camera.Position;
            rotation = camera.Rotation;
            targetDistance = camera.TargetDistance;
            resolutionWidth = camera.ResolutionWidth;
            resolutionHeight = camera.ResolutionHeight;
            isValid = true;
        }
    }
    public bool Apply(evveTix.Optics.Camera camera)
    {
        if (camera == null || !isValid)
        {
            return false;
        }
        // Becomes true once any property is written; false means either the camera already matched
        // or the snapshot could not be applied.
        bool flag = false;
        if (resolutionWidth != camera.ResolutionWidth)
        {
            camera.ResolutionWidth = resolutionWidth;
            flag = true;
        }
        if (resolutionHeight != camera.ResolutionHeight)
        {
            camera.ResolutionHeight = resolutionHeight;
            flag = true;
        }
        // Floats are compared exactly, so even a tiny drift causes a write and a true result.
        if (fieldOfView != camera.FieldOfViewInDegrees)
        {
            camera.FieldOfViewInDegrees = fieldOfView;
            flag = true;
        }
        if (pixelAspectRatio != camera.PixelAspectRatio)
        {
            camera.PixelAspectRatio = pixelAspectRatio;
            flag = true;
        }
        if (position != camera.Position)
        {
            camera.Position = position;
            flag = true;
        }
        if (rotation != camera.Rotation)
        {
            camera.Rotation = rotation;
            flag = true;
        }
        if (targetDistance != camera.TargetDistance)
        {
            camera.TargetDistance = targetDistance;
            flag = true;
        }
        return flag;
    }
    public bool Equals(CameraState other)
    {
        if ((object)other == null)
        {
            return false;
        }
        if (!(other.isValid == isValid))
        {
            return false;
        }
        // Exact float comparison: a NaN in any float field makes a snapshot unequal even to
        // itself.
        if (other.fieldOfView == fieldOfView && other.pixelAspectRatio == pixelAspectRatio && other.position == position && other.rotation == rotation && other.targetDistance == targetDistance && other.resolutionWidth == resolutionWidth)
        {
            return other.resolutionHeight == resolutionHeight;
        }
        return false;
    }
    public override bool Equals(object obj)
    {
        return Equals(obj as CameraState);
    }
    public override int GetHashCode()
    {
        float num = default(float);
        int result = isValid.GetHashCode();
        num = fieldOfView;
        result ^= num.GetHashCode();
        num = pixelAspectRatio;
        result ^= num.GetHashCode() ^ position.GetHashCode() ^ rotation.GetHashCode();
        num = targetDistance;
        // XOR ignores order, so swapping width and height (1920 and 1080) leaves the hash
        // unchanged; equal snapshots still always hash alike.
        return result ^ num.GetHashCode() ^ resolutionWidth ^ resolutionHeight;
    }
    public static bool operator ==(CameraState left, CameraState right)
    {
        if ((object)left == null)
        {
            // Two nulls are equal, and null against a snapshot is not.
            return (object)right == null;
        }
        return left.Equals(right);
    }
    public static bool operator !=(CameraState left, CameraState right)
    {
        return !(left == right);
    }
}
