/*
 * Wraps Random, seeded or not, to give fractions, bounded integers and symmetric scatter.
 */
using System;

public sealed class RandomSource4
{
	private Random random;

	public RandomSource4()
	{
		random = new Random();
	}

	public RandomSource4(int seed)
	{
		random = new Random(seed);
	}

	public double NextFraction()
	{
		return random.NextDouble();
	}

	public int NextInt(int maxValue)
	{
		return random.Next(maxValue);
	}

	public double Scatter(double amplitude)
	{
		// Because NextDouble is in [0,1), a positive amplitude gives a value in (-amplitude,
		// amplitude].
		return amplitude * (1d - 2d * random.NextDouble());
	}
}
