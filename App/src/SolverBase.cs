/// <summary>
/// Base for integrators; SetFrameLookup must precede SeekFrame, which draws frameStart from the
/// lookup and resets sampleIndex to zero.
/// </summary>
public abstract class SolverBase
{
    protected RandomSource4 lookup;

    protected int frameStart;

    protected int sampleIndex;

    public abstract void Integrate(double start, double end, int steps, double[] state, double[] rates, double[][] results);

	public void SetFrameLookup(RandomSource4 source)
    {
		lookup = source;
	}

	protected void SeekFrame(int seed)
    {
		frameStart = lookup.NextInt(seed);
		sampleIndex = 0;
	}
}
