/*
 * Applies the given color to an actor appearance's hands.
 */
using evveTix.CharacterAnimation;
using SharpDX;

public sealed class HandColorBinder : AppearanceCostModel
{
    protected override void ApplyAppearance(Color color, ActorAppearance appearance)
    {
        appearance.HandsColor = color;
    }
}
