/*
 * Three clothing models: long sleeve shirt, T-shirt, or both layered.
 */
namespace evveTix.CharacterAnimation;

public enum ClothingModel
{
    LongSleeveShirt = 0,
    TShirt = 1,
    TShirtOverLongSleeveShirt = 2,
}
