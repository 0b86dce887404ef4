/// <summary>
/// How <see cref="OutlineBuilder"/> builds the feet: evenly from the toes, or in lines from the
/// ankle.
/// </summary>
public enum ClothingFit
{
    Even,
    Lines
}
