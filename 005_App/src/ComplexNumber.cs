/// <summary>
/// A complex number: hym is the real part, hyn the imaginary part.
/// </summary>
public struct ComplexNumber
{
	public double hym;

	public double hyn;
}
