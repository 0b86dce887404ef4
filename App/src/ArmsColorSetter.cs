/*
 * Applies a given color to the arms of an actor appearance.
 */
using evveTix.CharacterAnimation;
using SharpDX;

public sealed class ArmsColorSetter : AppearanceCostModel
{
	protected override void ApplyAppearance(Color color, ActorAppearance appearance)
	{
		appearance.ArmsColor = color;
	}
}
