/// <summary>
/// Applies one color to both the shoes and the shoe soles of an appearance.
/// </summary>
public sealed class ShoeColorizer : AppearanceCostModel
{
    protected override void ApplyAppearance(SharpDX.Color color, evveTix.CharacterAnimation.ActorAppearance appearance)
    {
        appearance.ShoesColor = color;
        appearance.ShoeSolesColor = color;
    }
}
