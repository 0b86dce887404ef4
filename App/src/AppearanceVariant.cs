/// <summary>
/// The variables the clothing appearance optimizer changes: the clothing colours, the camera
/// values, or both.
/// </summary>
public enum AppearanceVariant
{
    All,
    ColorOnly,
    CamerasOnly,
}
