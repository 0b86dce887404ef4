/// <summary>
/// Holds a camera projection matrix together with a width and height, and projects homogeneous
/// points either to a reduced vector or to screen coordinates. Width and height are set only by the
/// constructors: from the camera's resolution, or 1 by 1 when built from a bare matrix.
/// </summary>
public sealed class CameraViewport
{
    //////////////////////////////////////////////////////////////////////////////////////////////////////
    // Private variables
    //////////////////////////////////////////////////////////////////////////////////////////////////////
    private CameraMatrix2 projection;
    private int width;
    private int height;
    
    //////////////////////////////////////////////////////////////////////////////////////////////////////
    // Constructor
    //////////////////////////////////////////////////////////////////////////////////////////////////////
    public CameraViewport(CameraMatrix2 camIntrinsics)
    {
        // With a 1 by 1 size, ProjectToScreen returns coordinates in the 0 to 1 range rather than
        // pixels.
        SetTransform(camIntrinsics);
        SetWidth(1);
        SetHeight(1);
    }
    public CameraViewport(evveTix.Optics.Camera c)
    {
        // Width and height come from the camera's resolution, so ProjectToScreen yields pixel
        // coordinates.
        SetTransform(new CameraMatrix2(c));
        SetWidth(c.ResolutionWidth);
        SetHeight(c.ResolutionHeight);
    }

    //////////////////////////////////////////////////////////////////////////////////////////////////////
    // Accessors
    //////////////////////////////////////////////////////////////////////////////////////////////////////
    public CameraMatrix2 GetTransform()
    {
        return projection;
    }
    private void SetTransform(CameraMatrix2 value)
    {
        projection = value;
    }
    public int GetWidth()
    {
        return width;
    }
    private void SetWidth(int value)
    {
        width = value;
    }
    public int GetHeight()
    {
        return height;
    }
    private void SetHeight(int value)
    {
        height = value;
    }

    //////////////////////////////////////////////////////////////////////////////////////////////////////
    // Public functions
    //////////////////////////////////////////////////////////////////////////////////////////////////////
    public Vector32 ProjectMatrix(Vector4Value p)
    {
        var projected = new Vector32(GetTransform() * p);
        // ProjectMatrix returns the reduced vector as is, with no scaling by width or height.
        projected.ReduceTop();
        return projected;
    }
    public SharpDX.Vector2 ProjectToScreen(Vector4Value localPos)
    {
        var projected = new Vector32(GetTransform() * localPos);
        projected.ReduceTop();
        // Maps x from -1..1 to 0..width and flips y so that +1 lands at the top; for x = 0 and y =
        // 0.5 on a 640 by 480 viewport this gives (320, 120).
        return new SharpDX.Vector2((float)((projected.GetX() + 1.0) * 0.5) * GetWidth(), (float)((-projected.GetY() + 1.0) * 0.5) * GetHeight());
    }
}
