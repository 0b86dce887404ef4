/// <summary>
/// Crossover step: starting from the sampleIndex and frameStart positions left by SeekFrame, it
/// walks positions cyclically modulo dimension. Where a random fraction is below crossoverRate, or
/// on the final step, it sets trial to the base plus weight times (donor0 + donor1 − donor2 −
/// donor3).
/// </summary>
public sealed class OptimizerStep
    : SolverBase
{
    public override void Integrate(double weight, double crossoverRate, int dimension, double[] trial, double[] baseVector, double[][] donors)
    {
        SeekFrame(dimension);
        while (sampleIndex++ < dimension)
        {
            if (lookup.NextFraction() < crossoverRate || sampleIndex == dimension)
            {
                trial[frameStart] = baseVector[frameStart] + (weight * ((donors[0][frameStart] + donors[1][frameStart]) - donors[2][frameStart] - donors[3][frameStart]));
            }
            frameStart = (frameStart + 1) % dimension;
        }
    }
}
