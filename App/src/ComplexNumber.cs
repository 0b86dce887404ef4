/// <summary>
/// A complex number.
/// </summary>
public struct ComplexNumber
{
	public double Real;

	public double Imaginary;

	public static explicit operator ComplexNumber(double value)
	{
		return new ComplexNumber { Real = value };
	}

	public static ComplexNumber operator +(ComplexNumber a, ComplexNumber b)
	{
		return new ComplexNumber { Real = a.Real + b.Real, Imaginary = a.Imaginary + b.Imaginary };
	}

	public static ComplexNumber operator *(ComplexNumber a, ComplexNumber b)
	{
		return new ComplexNumber { Real = a.Real * b.Real - a.Imaginary * b.Imaginary, Imaginary = a.Real * b.Imaginary + a.Imaginary * b.Real };
	}

	public static ComplexNumber operator -(ComplexNumber a, ComplexNumber b)
	{
		return new ComplexNumber { Real = a.Real - b.Real, Imaginary = a.Imaginary - b.Imaginary };
	}

	public static ComplexNumber operator /(ComplexNumber a, ComplexNumber b)
	{
		double d = b.Real * b.Real + b.Imaginary * b.Imaginary;
		return new ComplexNumber { Real = (a.Real * b.Real + a.Imaginary * b.Imaginary) / d, Imaginary = (a.Imaginary * b.Real - a.Real * b.Imaginary) / d };
	}

	public static bool operator ==(ComplexNumber a, ComplexNumber b)
	{
		return a.Real == b.Real && a.Imaginary == b.Imaginary;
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
		return Real.GetHashCode() ^ Imaginary.GetHashCode();
	}
}
