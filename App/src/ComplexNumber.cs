/// <summary>
/// A complex number: hym is the real part, hyn the imaginary part.
/// </summary>
public struct ComplexNumber
{
	public double hym;

	public double hyn;

	public static explicit operator ComplexNumber(double value)
	{
		return new ComplexNumber { hym = value };
	}

	public static ComplexNumber operator +(ComplexNumber a, ComplexNumber b)
	{
		return new ComplexNumber { hym = a.hym + b.hym, hyn = a.hyn + b.hyn };
	}

	public static ComplexNumber operator *(ComplexNumber a, ComplexNumber b)
	{
		return new ComplexNumber { hym = a.hym * b.hym - a.hyn * b.hyn, hyn = a.hym * b.hyn + a.hyn * b.hym };
	}

	public static ComplexNumber operator -(ComplexNumber a, ComplexNumber b)
	{
		return new ComplexNumber { hym = a.hym - b.hym, hyn = a.hyn - b.hyn };
	}

	public static ComplexNumber operator /(ComplexNumber a, ComplexNumber b)
	{
		double d = b.hym * b.hym + b.hyn * b.hyn;
		return new ComplexNumber { hym = (a.hym * b.hym + a.hyn * b.hyn) / d, hyn = (a.hyn * b.hym - a.hym * b.hyn) / d };
	}

	public static bool operator ==(ComplexNumber a, ComplexNumber b)
	{
		return a.hym == b.hym && a.hyn == b.hyn;
	}

	public static bool operator !=(ComplexNumber a, ComplexNumber b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is ComplexNumber other && this == other;
	}

	public override int GetHashCode()
	{
		return hym.GetHashCode() ^ hyn.GetHashCode();
	}
}
