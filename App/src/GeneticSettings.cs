/// <summary>
/// Generation counter with crossover and mutation rates.
/// </summary>
public sealed class GeneticSettings : GenerationCounter
{
    private double crossoverRate;

    private double mutationRate;

    /// <summary>
    /// Applied by the private constructor, which the two shorter public constructors chain to; the
    /// four-argument constructor sets both rates from its own arguments instead.
    /// </summary>
    private double defaultCrossoverRate = 0.8;

    private double defaultMutationRate = 0.9;

    public GeneticSettings(GenerationCounter source)
        : this()
    {
        SetCurrentGeneration(source.GetCurrentGeneration());
        GenerationSize = source.GenerationSize;
    }

    public GeneticSettings(int currentGeneration, int generationSize)
        : this()
    {
        SetCurrentGeneration(currentGeneration);
        GenerationSize = generationSize;
    }

    /// <summary>
    /// The int rate arguments widen to double, so only whole-number rates such as 0 or 1 can be
    /// passed through this constructor.
    /// </summary>
    public GeneticSettings(int currentGeneration, int generationSize, int crossover, int mutation)
    {
        SetCurrentGeneration(currentGeneration);
        GenerationSize = generationSize;
        SetCrossoverRate(crossover);
        SetMutationRate(mutation);
    }

    private GeneticSettings()
    {
        SetCrossoverRate(defaultCrossoverRate);
        SetMutationRate(defaultMutationRate);
    }

    public double GetCrossoverRate()
    {
        return crossoverRate;
    }

    public void SetCrossoverRate(double value)
    {
        crossoverRate = value;
    }

    public double GetMutationRate()
    {
        return mutationRate;
    }

    public void SetMutationRate(double value)
    {
        mutationRate = value;
    }
}
