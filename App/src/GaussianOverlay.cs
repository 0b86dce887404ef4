/*
 * Projects a character's Gaussian blobs, posed and seen through a calibrated camera, onto the
 * pixels of a texture and reports which nodes of an interval tree built over those pixels lie near
 * any blob. The constructor turns each pixel into a ColorRange, places the blobs, then builds the
 * tree; GetRegions filters the tree's children by distance to the blobs. Each blob's stored Radius
 * is the square of its projected radius, so every distance test compares squared distances against
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.Tracking;
using ICO = evveTix.Optics.Camera;

public sealed class GaussianOverlay
{
  private Texture texture;
  private IntervalNode<ColorRange, WeightedColor> tree;
  private double elapsed;
  private List<GaussianObject> gaussians;
  private Character3D character;
  private ExpansionLevels levels;
  private ICO camera;

  public GaussianOverlay(Texture t, Character3D c, ExpansionLevels vtp, Pose3D pose, ICO calib)
  {
    this.texture = t;
    this.character = c;
    this.levels = vtp;
    this.camera = calib;
    uint[] data = new uint[t.Width * t.Height];
    t.GetData<uint>(data, 0, 0, false);
    ColorRange[] ranges;
    if (t.Format == PixelFormat.R8G8B8A8.UNorm)
      ranges = data.Select<uint, ColorRange>((value, index) => new ColorRange((double) (index % t.Width), index / t.Width, Color.FromRgba(value))).ToArray<ColorRange>();
    else if (t.Format == PixelFormats2.Bgrx8Unorm)
      ranges = data.Select<uint, ColorRange>((value, index) => new ColorRange((double) (index % t.Width), index / t.Width, Color.FromBgra(value))).ToArray<ColorRange>();
    else
      ranges = (ColorRange[]) null;
    this.BuildGaussians(pose);
    this.tree = new SplitNode<ColorRange, WeightedColor>(new ThresholdSelector(2), ranges);
    this.SetElapsed(this.tree.GetUpper() - this.tree.GetLower());
  }

  public double GetElapsed() => this.elapsed;

  private void SetElapsed(double value) => this.elapsed = value;

  private void BuildGaussians(Pose3D pose)
  {
    this.gaussians = new List<GaussianObject>();
    Matrix[] matrixArray1 = this.character.ToAbsolutePose(this.character.TPose);
    Matrix[] matrixArray2 = this.character.ToAbsolutePose(pose);
    foreach (GaussianTreeNode node in this.levels.GetLastLevel())
    {
      GaussianObject source = node.GetGaussian();
      GaussianObject gaussianObject;
      gaussianObject = new GaussianObject();
      // Each blob moves from the T-pose into the target pose by removing its joint's T-pose
      // absolute translation and then applying that joint's absolute matrix in the target pose.
      Vector4 vector4 = Vector3.Transform(source.Position - matrixArray1[node.GetIndex()].TranslationVector, matrixArray2[node.GetIndex()]);
      Vector3 position = new Vector3(vector4.X, vector4.Y, vector4.Z);
      gaussianObject.Color = source.Color;
      gaussianObject.Position = this.camera.Project(position);
      // The camera scales the blob's radius by its distance from the blob's unposed position;
      // squaring the result lets the distance tests skip square roots.
      gaussianObject.Radius = (float) Math.Pow((double) this.camera.Project(source.Radius, (source.Position - this.camera.Position).Length()), 2.0);
      this.gaussians.Add(gaussianObject);
    }
  }

  private bool IsInsideGaussian(ColorRange range)
  {
    foreach (GaussianObject gaussian in this.gaussians)
    {
      // With Radius squared, 9 times it means within three projected radii.
      if (this.DistanceSquared(range, gaussian.Position) < 9.0 * (double) gaussian.Radius)
        return true;
    }
    return false;
  }

  private bool IsNearGaussian(IntervalNode<ColorRange, WeightedColor> node)
  {
    foreach (GaussianObject gaussian in this.gaussians)
    {
      // The threshold adds half the node's width to the squared radius and scales by 16; a node
      // from 0 to 7 with radius 5 gives 16 × (25 + 4) = 464, about 21.5 pixels.
      if (this.DistanceSquared(node.GetMidpoint(), node.GetSecondMidpoint(), gaussian.Position) < 16.0 * ((double) gaussian.Radius + (node.GetUpper() - node.GetLower() + 1.0) / 2.0))
        return true;
    }
    return false;
  }

  private void PaintInsideGaussians(ColorRange[] ranges, Color color)
  {
    for (int index = 0; index < ranges.Length; ++index)
    {
      foreach (GaussianObject gaussian in this.gaussians)
      {
        // Only points within one projected radius are painted, and the break stops at the first
        // blob that covers a point.
        if (this.DistanceSquared(ranges[index], gaussian.Position) < (double) gaussian.Radius)
        {
          ranges[index].SetColor(color);
          break;
        }
      }
    }
  }

  private double DistanceSquared(double lx, double ly, Vector3 g)
  {
    return Math.Pow(lx - (double) g.X, 2.0) + Math.Pow(ly - (double) g.Y, 2.0);
  }

  private double DistanceSquared(ColorRange range, Vector3 g)
  {
    // The range's minimum serves as the x coordinate and its maximum as the y coordinate.
    return Math.Pow(range.GetMinimum() - (double) g.X, 2.0) + Math.Pow(range.GetMaximum() - (double) g.Y, 2.0);
  }

  public void Advance()
  {
    // Keeps replacing the tree with its Duplicate as long as the current tree reports empty; a
    // non-empty tree is left as it is.
    for (; this.tree.IsEmpty(); this.tree = this.tree.Duplicate())
      ;
  }

  public IEnumerable<GaussianOverlay.Region> GetRegions()
  {
    List<GaussianOverlay.Region> regions = new List<GaussianOverlay.Region>();
    foreach (IntervalNode<ColorRange, WeightedColor> node in this.tree.EnumerateChildren())
    {
      if (this.IsNearGaussian(node))
      {
        regions.Add(new GaussianOverlay.Region()
        {
          X = (int) node.GetMidpoint(),
          Y = (int) node.GetSecondMidpoint(),
          Size = (int) (node.GetUpper() - node.GetLower()) + 1,
          Color = node.GetValue().GetColor()
        });
      }
    }
    return regions;
  }

  public struct Region
  {
    public int X;
    public int Y;
    public int Size;
    public Color Color;
  }
}
