/*
 * Sets the pants colour of an actor's appearance to the given colour, as one case of the
 * appearance base class.
 */
using evveTix.CharacterAnimation;
using ColorValues = SharpDX.Color;

public sealed class AppearancePantsColor : AppearanceCostModel
{
	protected override void ApplyAppearance(ColorValues color, ActorAppearance appearance)
	{
		appearance.PantsColor = color;
	}
}
