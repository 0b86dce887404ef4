/*
 * Static helpers covering random numbers from one shared generator, a finiteness test, squaring,
 * and complex magnitude, conjugate and square.
 */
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
		// The result lies in 0 to max − 1.
		return random.Next(max);
	}

	public static double Square(double value)
	{
		return value * value;
	}

	public static double ComplexAbs(ComplexNumber z)
	{
		double absReal = Math.Abs(z.Real);
		double absImaginary = Math.Abs(z.Imaginary);
		double larger = ((absReal > absImaginary) ? absReal : absImaginary);
		double smaller = ((absReal < absImaginary) ? absReal : absImaginary);
		double ratio = smaller / larger;
		// When both parts are 0, ratio is NaN from 0/0, but this branch returns 0 before it is
		// used.
		if (smaller == 0.0)
		{
			return larger;
		}
		// Factoring out the larger part keeps the square from overflowing: (3, 4) gives 4·√(1 +
		// 0.5625) = 5.
		return larger * Math.Sqrt(1.0 + ratio * ratio);
	}

	public static ComplexNumber ComplexConjugate(ComplexNumber z)
	{
		// Subtracting from 0.0 turns an imaginary part of 0 into +0.0 rather than −0.0.
		return new ComplexNumber
		{
			Real = z.Real,
			Imaginary = 0.0 - z.Imaginary
		};
	}

	public static ComplexNumber ComplexSquare(ComplexNumber z)
	{
		// For example, (1 + 2i) squared is −3 + 4i.
		return new ComplexNumber
		{
			Real = z.Real * z.Real - z.Imaginary * z.Imaginary,
			Imaginary = 2.0 * z.Real * z.Imaginary
		};
	}
}
