/// <summary>
/// Builds a trial by binomial crossover with the mutant donors[0] + scale * (donors[1] -
/// donors[2]), walking the positions from frameStart with wrap-around; the loop's final position is
/// always taken.
/// </summary>
public sealed class PopulationEvolver : SolverBase {
    public override void Integrate(double scale, double crossoverRate, int dimension, double[] trial, double[] best, double[][] donors) {
        SeekFrame(dimension);
        while (sampleIndex++ < dimension) {
            if (lookup.NextFraction() < crossoverRate || sampleIndex == dimension) {
                trial[frameStart] = donors[0][frameStart] + scale * (donors[1][frameStart] - donors[2][frameStart]);
            }
            frameStart = (frameStart + 1) % dimension;
        }
    }
}
