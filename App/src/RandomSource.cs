using System;

public sealed class RandomSource
{
	private static Random random = new Random();

	public static bool IsFiniteNumber(double value)
	{
		if (double.IsNaN(value))
		{
			return false;
		}
		return !double.IsInfinity(value);
	}

	public static double NextDouble()
	{
		return random.NextDouble();
	}

	public static int NextInt(int max)
	{
		return random.Next(max);
	}

	public static double Square(double value)
	{
		return value * value;
	}

	/// <summary>
	/// Scaling by the larger component avoids overflow in squaring. The zero check covers both
	/// parts being zero, where min/max would give NaN.
	/// </summary>
	public static double ComplexAbs(ComplexNumber z)
	{
		double num = Math.Abs(z.Real);
		double num2 = Math.Abs(z.Imaginary);
		double num3 = ((num > num2) ? num : num2);
		double num4 = ((num < num2) ? num : num2);
		double num5 = num4 / num3;
		if (num4 == 0.0)
		{
			return num3;
		}
		return num3 * Math.Sqrt(1.0 + num5 * num5);
	}

	public static ComplexNumber ComplexConjugate(ComplexNumber z)
	{
		return new ComplexNumber
		{
			Real = z.Real,
			Imaginary = 0.0 - z.Imaginary
		};
	}

	public static ComplexNumber ComplexSquare(ComplexNumber z)
	{
		return new ComplexNumber
		{
			Real = z.Real * z.Real - z.Imaginary * z.Imaginary,
			Imaginary = 2.0 * z.Real * z.Imaginary
		};
	}
}
