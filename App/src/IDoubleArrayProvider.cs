/// <summary>
/// An AnimationLayer that also hands out its values as a double array.
/// </summary>
public interface IDoubleArrayProvider : AnimationLayer
{
    double[] GetDoubleValues();
}
