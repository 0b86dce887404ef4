/// <summary>
/// A GenerationCounter built with a size and starting generation, carrying public Total and Count.
/// </summary>
public sealed class GenerationConfig : GenerationCounter
{
    public long Total;
    public int Count;

    public GenerationConfig(int generationSize, int generation)
    {
        this.GenerationSize = generationSize;
        this.SetCurrentGeneration(generation);
    }
}
