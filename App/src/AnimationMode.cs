/// <summary>
/// The scene view's tool (ISceneController.GetSelection): the value is the tool's place in the
/// scene view's tool list, so the order here follows that list.
/// </summary>
public enum AnimationMode
{
    Select,
    Move,
    Rotate,
    Scale,
    Pose,
    FloorAdjust,
    Jump
}
