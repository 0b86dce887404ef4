/*
 * Relaxes old entries in place, starting where SeekFrame leaves frameStart and wrapping modulo
 * count. Each entry moves by value times its gap to micro plus the force difference.
 */
using System.Numerics;

using zalleLixMath;

public sealed class MetropolisSweeper:SolverBase
{
    public override void Integrate(double value, double rate, int count, double[] old, double[] micro, double[][] forces)
    {
        SeekFrame(count);

        do
        {
            old[frameStart]+=value*(micro[frameStart]-old[frameStart]+(forces[0][frameStart]-forces[1][frameStart]));
            frameStart=(frameStart+1)%count;
        }
        // Each pass updates at least one entry. sampleIndex only advances when the fraction is
        // below rate.
        while(lookup.NextFraction()<rate
            && ++sampleIndex<count);
    }
}
