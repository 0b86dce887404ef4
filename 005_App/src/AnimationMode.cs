/// <summary>
/// The tool selected in the scene controller (ISceneController.GetSelection).
/// </summary>
public enum AnimationMode
{
    None,
    CAMERA_SYSTEM_TRANSLATE,
    CAMERA_SYSTEM_SCENE_ORIENT
}
