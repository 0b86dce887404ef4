/// <summary>
/// Gives named access to a humanoid skeleton's bones as Bone3D values: the root and pelvis, the
/// spinal chain from lower spine through spine and chest to neck, the head, and left and right
/// collars, shoulders, elbows, hands, thighs, knees, ankles and feet. The head is the only
/// property; the other 22 bones come from getter methods.
/// </summary>
public interface ISkeleton
{
    evveTix.CharacterAnimation.Bone3D GetPelvis();
    evveTix.CharacterAnimation.Bone3D GetSpine();
    evveTix.CharacterAnimation.Bone3D GetChest();
    evveTix.CharacterAnimation.Bone3D GetLowerSpine();
    evveTix.CharacterAnimation.Bone3D GetNeck();
    evveTix.CharacterAnimation.Bone3D GetLeftCollar();
    evveTix.CharacterAnimation.Bone3D Head { get; }
    evveTix.CharacterAnimation.Bone3D GetRightCollar();
    evveTix.CharacterAnimation.Bone3D GetLeftShoulder();
    evveTix.CharacterAnimation.Bone3D GetRightShoulder();
    evveTix.CharacterAnimation.Bone3D GetLeftElbow();
    evveTix.CharacterAnimation.Bone3D GetRightElbow();
    evveTix.CharacterAnimation.Bone3D GetLeftHand();
    evveTix.CharacterAnimation.Bone3D GetRightHand();
    evveTix.CharacterAnimation.Bone3D GetLeftThigh();
    evveTix.CharacterAnimation.Bone3D GetRightThigh();
    evveTix.CharacterAnimation.Bone3D GetLeftKnee();
    evveTix.CharacterAnimation.Bone3D GetRightKnee();
    evveTix.CharacterAnimation.Bone3D GetLeftAnkle();
    evveTix.CharacterAnimation.Bone3D GetRightAnkle();
    evveTix.CharacterAnimation.Bone3D GetLeftFoot();
    evveTix.CharacterAnimation.Bone3D GetRightFoot();
    evveTix.CharacterAnimation.Bone3D GetRoot();
}
