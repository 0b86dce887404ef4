public sealed class ModelIntegrator : SolverBase {
    /// <summary>
    /// Walks count entries cyclically from frameStart, each time adding step times samples 0 to 2
    /// minus samples 3 to 5. The last visited entry is always written, whatever the random draw.
    /// </summary>
    public override void Integrate(double step, double crossoverRate, int count, double[] result, double[] current, double[][] samples) {
        SeekFrame(count);
        while (sampleIndex++ < count) {
            if (lookup.NextFraction() < crossoverRate || sampleIndex == count) {
                result[frameStart] = current[frameStart] + step * (samples[0][frameStart] + samples[1][frameStart] + samples[2][frameStart] - samples[3][frameStart] - samples[4][frameStart] - samples[5][frameStart]);
            }
            // The index wraps with modulo count, so frameStart must lie in 0..count-1.
            frameStart = (frameStart + 1) % count;
        }
    }
}
