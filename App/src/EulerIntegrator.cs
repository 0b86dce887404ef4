/// <summary>
/// Explicit integration step that advances each sample
/// by a weighted sum of four derivative terms.
/// </summary>
public sealed class EulerIntegrator : SolverBase
{
    public override void Integrate(
        double step,
        double threshold,
        int count,
        double[] output,
        double[] input,
        double[][] derivatives)
    {
        // Processing starts at the frame chosen here and wraps around modulo count.
        SeekFrame(count);
        do
        {
            // The first two derivative terms are added and the last two subtracted, all scaled by
            // one step size.
            output[frameStart] = input[frameStart] + step * (derivatives[0][frameStart] + derivatives[1][frameStart] - derivatives[2][frameStart] - derivatives[3][frameStart]);
            frameStart = (frameStart + 1) % count;
        }
        while (lookup.NextFraction() < threshold && ++sampleIndex < count);
    }
}
