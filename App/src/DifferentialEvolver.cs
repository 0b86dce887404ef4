/// <summary>
/// Writes basePoint plus weight times the first two donors' difference into trial, starting at
/// frameStart and wrapping around. The do-while writes at least one component, then more while a
/// random fraction stays below crossoverRate and sampleIndex stays below dimension.
/// </summary>
public sealed class DifferentialEvolver : SolverBase
{
    public override void Integrate(double weight, double crossoverRate, int dimension, double[] trial, double[] basePoint, double[][] donors)
    {
        SeekFrame(dimension);

        do
        {
            trial[frameStart] = basePoint[frameStart] + weight * (donors[0][frameStart] - donors[1][frameStart]);
            frameStart = (frameStart + 1) % dimension;
        }
        while (lookup.NextFraction() < crossoverRate && ++sampleIndex < dimension);
    }
}
