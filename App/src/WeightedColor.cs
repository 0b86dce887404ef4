using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;

/// <summary>
/// A color summary: the mean color plus its spread, stored as a weight.
/// </summary>
public struct WeightedColor
{
  private Color mMean;
  private double mVar;
  public WeightedColor(IEnumerable<ColorRange> images)
  {
    // Assigning default first lets the setters run on this struct before every field has been
    // assigned.
    this = default(WeightedColor);
    var colors = images.Select(i => i.GetColor()).ToArray();
    SetMean(ComputeMean(colors));
    SetVar(ComputeVar(GetColor(), colors));
  }
  public WeightedColor(IEnumerable<WeightedColor> objs)
  {
    this = default(WeightedColor);
    var means = objs.Select(o => o.GetColor());
    this.SetMean(ComputeMean(means));
    // The spread adds each input's own weight to the spread of the means around the new mean.
    this.SetVar(ComputeVar(GetColor(), means) + objs.Sum(o => o.GetWeight()));
  }
  public WeightedColor(Color muVector, double intensityError)
  {
    this = default(WeightedColor);
    this.SetMean(muVector);
    this.SetVar(intensityError);
  }
  public Color GetColor()
  {
    return mMean;
  }
  private void SetMean(Color x)
  {
    mMean = x;
  }
  public double GetWeight()
  {
    return mVar;
  }
  private void SetVar(double x)
  {
    mVar = x;
  }
  private static Color ComputeMean(IEnumerable<Color> images)
  {
    // An empty input makes cnt zero, and the integer division throws.
    var cnt = images.Count();
    var sr = 0;
    var sg = 0;
    var sb = 0;
    foreach (var image in images)
    {
      sr += image.R;
      sg += image.G;
      sb += image.B;
    }
    // Integer division truncates, for example channel sums of 255 over 2 give 127, and alpha is
    // always 255.
    var r = sr / cnt;
    var g = sg / cnt;
    var b = sb / cnt;
    return new Color(r, g, b, 255);
  }
  private static double ComputeVar(Color mean, IEnumerable<Color> images)
  {
    var r = 0D;
    var i = 0;
    foreach (var image in images)
    {
      r +=
        Math.Pow(mean.R - image.R, 2D) +
        Math.Pow(mean.G - image.G, 2D) +
        Math.Pow(mean.B - image.B, 2D);
      ++i;
    }
    // The RMS distance is divided by 255 to scale it, for example one color 255 away in one
    // channel gives 1.0.
    return Math.Sqrt(r / i) / 0xFF;
  }
}
