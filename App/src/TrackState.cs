/// <summary>
/// Reset gives empty arrays rather than null, and currentIndex -1 means no current entry.
/// </summary>
public sealed class TrackState
{
    public int currentIndex;
    public int[] indices;
    public bool[] flags;
    public double[] weights;
    public ComplexNumber[] nodes;

    public TrackState()
    {
        Reset();
    }

    public void Reset()
    {
        currentIndex = -1;
        indices = new int[0];
        flags = new bool[0];
        weights = new double[0];
        nodes = new ComplexNumber[0];
    }
}
