using SharpDX;

using evveTix.CharacterAnimation;

/// <summary>
/// Applies the colour to the shirt, and also to the arms for the long-sleeve shirt model.
/// </summary>
public sealed class ClothingColorizer : AppearanceCostModel
{
    protected override void ApplyAppearance(Color color, ActorAppearance appearance)
    {
        appearance.ShirtColor = color;

        if (appearance.ClothingModel == ClothingModel.LongSleeveShirt)
        {
            appearance.ArmsColor = color;
        }
    }
}
