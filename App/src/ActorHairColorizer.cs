/*
 * Overrides the appearance step so the passed color becomes the hair color.
 */
using SharpDX;

public sealed class ActorHairColorizer : AppearanceCostModel
{
    protected override void ApplyAppearance(Color skinColor, evveTix.CharacterAnimation.ActorAppearance appearance)
    {
        appearance.HairColor= skinColor;
    }
}
