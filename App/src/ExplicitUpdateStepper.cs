public sealed class ExplicitUpdateStepper : SolverBase
{
    /// <summary>
    /// Writes updated values frame by frame until the random draw exceeds the threshold or all steps are done.
    /// </summary>
    /// <param name="t">The scale of the update.</param>
    /// <param name="h">The threshold for continuing.</param>
    /// <param name="numSteps">Number of steps.</param>
    /// <param name="x">The output values.</param>
    /// <param name="dW">Unused increments.</param>
    /// <param name="y">The source values.</param>
    public override void Integrate(double t, double h, int numSteps, double[] x, double[] dW, double[][] y)
    {
        // Positions frameStart before the loop; at least one value is always written even when the
        // first draw already stops it.
        this.SeekFrame(numSteps);
        while (true)
        {
            // Each output is the source plus t times the sum of the second and third rows minus
            // the fourth and fifth at the same index.
            x[this.frameStart] = y[0][this.frameStart] + t * (y[1][this.frameStart] + y[2][this.frameStart] - y[3][this.frameStart] - y[4][this.frameStart]);
            // FrameStart wraps modulo numSteps, so writing continues from index 0 after the last
            // step; numSteps of zero throws here.
            this.frameStart = (this.frameStart + 1) % numSteps;
            // A draw equal to or above h ends the loop, so h of zero or less stops after one
            // write.
            if (!(this.lookup.NextFraction() < h))
            {
                break;
            }

            this.sampleIndex++;
            // SampleIndex is not reset here, so a later call continues counting from where this
            // one stopped.
            if (this.sampleIndex >= numSteps)
            {
                break;
            }
        }
    }
}
