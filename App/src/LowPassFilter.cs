/*
 * Second-order Butterworth low-pass filter built with the bilinear transform (2·cos(π/4) = √2). It
 * stores only coefficients, so on every sample the caller passes in the current input, the
 * previous two inputs and the previous two outputs.
 */
using System;
using System.Numerics;

public sealed class LowPassFilter
{
	private double b0;

	private double b1;

	private double b2;

	private double a1;

	private double a2;

	public LowPassFilter(double sampleRate, double cutoffFrequency)
	{
		// For 100 Hz sampling and a 10 Hz cutoff, num is 10 and num2 is tan(π/10), about 0.325.
		double num = sampleRate/cutoffFrequency;
		double num2 = Math.Tan(3.1415926535897931/num);
		double num3 = 1.0 + 2.0*Math.Cos(0.78539816339744828)*num2 + num2*num2;
		this.b0 = num2*num2/num3;
		this.b1 = 2.0*this.b0;
		this.b2 = this.b0;
		this.a1 = 2.0*(num2*num2 - 1.0)/num3;
		this.a2 = (1.0 - 2.0*Math.Cos(0.78539816339744828)*num2 + num2*num2)/num3;
	}

	public double Filter(double x0, double x1, double x2, double y1, double y2)
	{
		return this.b0*x0 + this.b1*x1 + this.b2*x2 - this.a1*y1 - this.a2*y2;
	}

	public Vector3 Filter(Vector3 x0, Vector3 x1, Vector3 x2, Vector3 y1, Vector3 y2)
	{
		return new Vector3
		{
			X = (float)this.Filter(x0.X, x1.X, x2.X, y1.X, y2.X),
			Y = (float)this.Filter(x0.Y, x1.Y, x2.Y, y1.Y, y2.Y),
			Z = (float)this.Filter(x0.Z, x1.Z, x2.Z, y1.Z, y2.Z)
		};
	}
}
