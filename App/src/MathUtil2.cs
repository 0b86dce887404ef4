using System;




/// <summary>
/// Single-precision wrappers over System.Math; each double result is narrowed to float.
/// </summary>
internal static class MathUtil2
{
	public static float Cosine(float value)
	{
		return (float)Math.Cos(value);
	}



	/// <summary>
	/// Inputs outside [-1, 1] give NaN.
	/// </summary>
	public static float ArcCosine(float value)
	{
		return (float)Math.Acos(value);
	}



	public static float Sine(float value)
	{
		return (float)Math.Sin(value);
	}



	public static float ArcSine(float value)
	{
		return (float)Math.Asin(value);
	}



	public static float ArcTangent2(float y, float x)
	{
		return (float)Math.Atan2(y, x);
	}



	public static float Absolute(float value)
	{
		return Math.Abs(value);
	}



	/// <summary>
	/// Returns -1, 0 or 1; NaN input throws ArithmeticException.
	/// </summary>
	public static float Sign(float value)
	{
		return Math.Sign(value);
	}



	public static float Power(float value, float exponent)
	{
		return (float)Math.Pow(value, exponent);
	}



	public static float SquareRoot(float value)
	{
		return (float)Math.Sqrt(value);
	}



	/// <summary>
	/// Max is tested first, so if min &gt; max the result is max. NaN passes through unchanged.
	/// Clamp(5, 0, 1) = 1.
	/// </summary>
	public static float Clamp(float value, float min, float max)
	{
		if (value > max)
		{
			return max;
		}

		if (value < min)
		{
			return min;
		}

		return value;
	}



	public static float Exponential(float value)
	{
		return (float)Math.Exp(value);
	}



	public static float NaturalLog(float value)
	{
		return (float)Math.Log(value);
	}
}
