/// <summary>
/// Builds a trial vector by exponential crossover: starting at frameStart, which SeekFrame sets,
/// each pass writes donors[0] plus differentialWeight times (donors[1] minus donors[2]) at one
/// index and moves to the next, wrapping modulo dimension. At least one index is always written,
/// and the loop stops when a random draw reaches crossoverProbability or sampleIndex reaches
/// dimension.
/// </summary>
public sealed class IntegratorStep : SolverBase
{
    public override void Integrate(double differentialWeight, double crossoverProbability, int dimension, double[] trial, double[] target, double[][] donors)
    {
        SeekFrame(dimension);
        while (true)
        {
            trial[frameStart] = donors[0][frameStart] + differentialWeight * (donors[1][frameStart] - donors[2][frameStart]);
            frameStart = (frameStart + 1) % dimension;
            if (!(lookup.NextFraction() < crossoverProbability))
            {
                break;
            }
            sampleIndex = sampleIndex + 1;
            if (sampleIndex >= dimension)
            {
                break;
            }
        }
    }
}
