public sealed class GaussianJitterModel : SolverBase
{
    protected double noiseSum;
    protected int sampleIndex2;
    public override void Integrate(double prob, double err, int Count, double[] Camera_Positions, double[] Camera_Rotations, double[][] Center_Positions)
    {
        SeekFrame(Count);
        // Sums 12 uniform samples and subtracts 6. If NextFraction is uniform on [0,1), this
        // gives an approximately normal value with mean 0 and variance 1.
        noiseSum = 0; sampleIndex2 = 0;
        while (sampleIndex2 < 12)
        {
            noiseSum += lookup.NextFraction();
            sampleIndex2++;
        }
        noiseSum -= 6;
        sampleIndex = 0;
        while (sampleIndex < Count)
        {
            // err is used as the chance of replacing an entry.
            if (lookup.NextFraction() < err)
            {
                // The one noise value computed above is shared by every replaced entry in this
                // call.
                Camera_Positions[frameStart] = Center_Positions[0][frameStart] + noiseSum * (Center_Positions[1][frameStart] - Center_Positions[2][frameStart]);
            }
            frameStart = (frameStart + 1) % Count;
            sampleIndex++;
        }
    }
}
