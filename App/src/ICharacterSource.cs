/// <summary>
/// Supplies bone states and clothing triplets, applies an actor appearance, checks whether a
/// character can be animated, and samples a color at a UV coordinate.
/// </summary>
internal interface ICharacterSource
{
    System.Collections.Generic.IReadOnlyList<JointState2> GetBones();
    System.Collections.Generic.IReadOnlyList<Triplet> GetClothing();
    void ApplyAppearance(evveTix.CharacterAnimation.ActorAppearance appearance);
    bool CanAnimate(evveTix.CharacterAnimation.Character3D character);
    SharpDX.Color SampleColor(SharpDX.Vector2 uv);
}
