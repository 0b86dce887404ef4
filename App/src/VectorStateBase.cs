/// <summary>
/// Holds a parameter array whose length is given either by ValueCount or by an explicit count.
/// </summary>
internal abstract class VectorStateBase
{
    private double[] _cachedParameters;

    public abstract int ValueCount();

    public abstract double Evaluate(double[] parameters);

    public VectorStateBase()
    {
        // Calls the abstract ValueCount from the base constructor, so it must not depend on fields
        // the derived constructor sets.
        SetValues(new double[this.ValueCount()]);
    }

    protected VectorStateBase(int parametersCount)
    {
        SetValues(new double[parametersCount]);
    }

    public double[] GetValues()
    {
        return _cachedParameters;
    }

    protected void SetValues(double[] parameters)
    {
        _cachedParameters = parameters;
    }
}
