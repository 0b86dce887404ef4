/*
 * Finds thin, roughly planar patches in a height grid at up to three resolutions and returns each
 * as a box-shaped patch with a centre, two in-plane axes, a normal and half-sizes. The constructor
 * builds a chain of grids, each fed from the previous one through AverageInto, with one AreaFitter
 * per grid. FindEllipses searches the middle grid first and falls back to the coarsest one only
 * when nothing is found. It then refines the candidates from coarse to fine and keeps those that
 * pass the plausibility check at 85 percent coverage on the finest fitter.
 */
using evveTix;
using System;
using System.Collections.Generic;
using zalleLixMath;
using System.Linq;

internal sealed class BlobFinder {
  /// <summary>
  /// A patch frame with centre Origin, in-plane axes AxisU and AxisV, and Normal, each axis paired
  /// with a half-size; HalfSizeW is the half-thickness along the normal.
  /// </summary>
  public struct BlobEllipse {
    public Vector3d Origin;
    public Vector3d Normal;
    public double HalfSizeW;
    public double HalfSizeU;
    public Vector3d AxisU;
    public double HalfSizeV;
    public Vector3d AxisV;

    /// <summary>
    /// Box test, not an ellipse test: the offset from Origin is projected with the | operator onto
    /// each axis and compared with the scaled half-size. For example, HalfSizeW 0.02 with tolerance
    /// 2 accepts points up to 0.04 off the plane.
    /// </summary>
    public bool Contains(Vector3d p, double sizeFactorU, double sizeFactorV, double tolerance) {
      var d = p - Origin;
      return
        Math.Abs(AxisU | d) <= HalfSizeU * sizeFactorU &&
        Math.Abs(AxisV | d) <= HalfSizeV * sizeFactorV &&
        Math.Abs(Normal | d) <= HalfSizeW * tolerance;
    }
  }
  
  /// <summary>
  /// Works on one fixed grid; the normal map, area labelling and depth cache are sized to that grid
  /// once and reused on every call.
  /// </summary>
  private sealed class AreaFitter {
    readonly HeightGrid _frame;
    readonly NormalMapBuilder _normalsCalculator;
    readonly ConnectedAreas2d _areas;
    readonly DepthViewCache _viewCache;
    
    public AreaFitter(HeightGrid frame) {
      _frame = frame;
      _normalsCalculator = new NormalMapBuilder(frame.Width, frame.Height, 3);
      _areas = new ConnectedAreas2d(frame.Width, frame.Height);
      _viewCache = new DepthViewCache(frame.Width, frame.Height);
    }
    
    /// <summary>
    /// Normals must be computed before labelling, because the neighbour predicate reads them; each
    /// labelled area is then size-filtered, fitted with principal axes and kept only if plausible
    /// at 75 percent coverage.
    /// </summary>
    public BlobEllipse[] FindAreas() {
      _normalsCalculator.ComputeNormals(_frame);
      
      _areas.CalculateFor(
        NormalIsCloseToNeighbor,
        p => !_frame.IsOutOfBounds(p.X, p.Y));

      var result = new List<BlobEllipse>();
      foreach (var a in _areas.Areas) {
        if (!IsSizeTolerable(a.Size)) {
          continue;
        }
        
        var ps = _areas.GetAreaPoints(a).ToArray();
        var pvs = _frame.GetPoints(ps);
        var proj = GetPlaneInfo(PrincipalAxes.ComputePrincipalAxes(pvs, null, pvs.Length));
        if (IsPlausibleBlob(proj, 75)) {
          result.Add(proj);
        }
      }
      
      return result.ToArray();
    }

    /// <summary>
    /// The minimum pixel count scales with resolution; a 320-wide grid, for example, needs at least
    /// 100 pixels per area.
    /// </summary>
    bool IsSizeTolerable(int size) {
      if (_frame.Width >= 512) {
        return size >= 400;
      } else if (_frame.Width >= 256) {
        return size >= 100;
      } else {
        return size >= 50;
      }
    }
    
    /// <summary>
    /// Axis3 becomes the normal. Of the other two axes, the one with the larger absolute Y becomes
    /// AxisV and the other becomes AxisU, so V is always the more vertical in-plane direction.
    /// </summary>
    static BlobEllipse GetPlaneInfo(PrincipalAxes.AxisFit p) {
      var result = new BlobEllipse();
      result.Origin = p.Centroid;
      result.Normal = p.Axis3.Normalize();
      result.HalfSizeW = PrincipalAxes.AxisFit.ScaleBySqrt3(p.Length3);
      if (Math.Abs(p.Axis1.Y) >= Math.Abs(p.Axis2.Y)) {
        result.AxisU = p.Axis2.Normalize();
        result.HalfSizeU = PrincipalAxes.AxisFit.ScaleBySqrt3(p.Length2);
        result.AxisV = p.Axis1.Normalize();
        result.HalfSizeV = PrincipalAxes.AxisFit.ScaleBySqrt3(p.Length1);
      } else {
        result.AxisU = p.Axis1.Normalize();
        result.HalfSizeU = PrincipalAxes.AxisFit.ScaleBySqrt3(p.Length1);
        result.AxisV = p.Axis2.Normalize();
        result.HalfSizeV = PrincipalAxes.AxisFit.ScaleBySqrt3(p.Length2);
      }
      return result;
    }
    
    /// <summary>
    /// The patch is accepted only if it is thinner than 0.05 half-thickness, at least 0.14
    /// half-size along both U and V, and has a normal with |Y| under 0.5 and |Z| above 0.25. A
    /// minSquare of zero or less skips the coverage test.
    /// </summary>
    public bool IsPlausibleBlob(BlobEllipse p, double minSquare) {
      const double minWidthOrHeight = 0.28;
      bool result = false;
      if ((p.HalfSizeW < 0.1 / 2) &&
          (p.HalfSizeU >= minWidthOrHeight / 2) && (p.HalfSizeV >= minWidthOrHeight / 2) &&
          Math.Abs(p.Normal.Y) < 0.5 && Math.Abs(p.Normal.Z) > 0.25) {
        result = minSquare <= 0 || CalculateSquare(p) >= minSquare;
      }
      return result;
    }
    
    /// <summary>
    /// Casts each pixel ray in the patch bounds onto the fitted plane. Hits inside the footprint,
    /// with a loose thickness of 100, count as expected; those whose measured point also lies
    /// within twice the thickness count as matched. If no ray hits, 0/0 gives NaN, which fails the
    /// &gt;= test in IsPlausibleBlob.
    /// </summary>
    double CalculateSquare(BlobEllipse p) {
      var projArea = GetProjectedArea(p, 1, 1);
      int totalDepthsCount = 0;
      int deviatedDepthsCount = 0;
      for (int v = projArea.MinY; v < projArea.MaxY; v++) {
        for (int u = projArea.MinX; u < projArea.MaxX; u++) {
          var dp = _frame.GetRayDirection(u, v);
          var denom = dp | p.Normal;
          if (Math.Abs(denom) > double.Epsilon) {
            // The ray through the grid origin meets the plane at parameter
            // (Origin·Normal)/(dp·Normal); rays nearly parallel to the plane are skipped by the
            // epsilon check above.
            var idp = dp * ((p.Origin | p.Normal) / denom);
            if (p.Contains(idp, 1, 1, 100)) {
              totalDepthsCount++;
              if (p.Contains(_frame.GetPoint(u, v), 1, 1, 2)) {
                deviatedDepthsCount++;
              }
            }
          }
        }
      }
      return 100.0 * deviatedDepthsCount / totalDepthsCount;
    }

    /// <summary>
    /// The view cache is cleared first so depth data loaded on an earlier call is not reused;
    /// patches are replaced in place in the caller's array.
    /// </summary>
    public void RefineAll(BlobEllipse[] planes, bool refineBig) {
      _viewCache.Clear();
      for (int i = 0; i < planes.Length; ++i) {
        planes[i] = Refine(planes[i], refineBig);
      }
    }

    /// <summary>
    /// Optionally widens the patch twice at factor 1.4, then refits it from grid points within 1.1
    /// of its footprint and twice its thickness, and finally widens it once at factor 1.3.
    /// </summary>
    BlobEllipse Refine(BlobEllipse p, bool refineBig) {
      if (refineBig) {
        p = ExpandTo(p, 1.4, 2);
      }
      var points = GetViewPointsIn(p, 1.1, 1.1, 2).ToArray();
      p = GetPlaneInfo(PrincipalAxes.ComputePrincipalAxes(points, null, points.Length));
      return ExpandTo(p, 1.3, 1);
    }

    /// <summary>
    /// Projects the four corners of the scaled footprint to grid coordinates and takes their
    /// bounding box, padded by one below and two above and clamped to the grid. Max is exclusive:
    /// corners at x 10 to 20 give MinX 9 and MaxX 22.
    /// </summary>
    SearchBounds GetProjectedArea(BlobEllipse plane, double eu, double ev) {
      int minX = _frame.Width;
      int maxX = 0;
      int minY = _frame.Height;
      int maxY = 0;
      foreach(var sc in new[] {new Point2d(-1, -1), new Point2d(1, -1), new Point2d(-1, 1), new Point2d(1, 1)}) {
        var ip = plane.Origin + sc.X * eu * plane.HalfSizeU * plane.AxisU + sc.Y * ev * plane.HalfSizeV * plane.AxisV;
        var pt = _frame.ToGridCoordinates(ip).Round();
        if (pt.X < minX) {
          minX = pt.X; 
        }
        if (pt.X > maxX) {
          maxX = pt.X;
        }
        if (pt.Y < minY) {
          minY = pt.Y;
        }
        if (pt.Y > maxY) {
          maxY = pt.Y;
        }
      }
      return new SearchBounds {
        MinX = Math.Max(0, minX - 1),
        MinY = Math.Max(0, minY - 1),
        MaxX = Math.Min(_frame.Width, maxX + 2),
        MaxY = Math.Min(_frame.Height, maxY + 2)
      };
    }

    BlobEllipse ExpandTo(BlobEllipse p, double k, int times) {
      // Multiplying the tolerance by HalfSizeW inside Contains makes the thickness limit an
      // absolute 0.2, whatever the current thickness.
      var pointDepthPairs = GetViewPointDepthPairsIn(p, k, k, 0.2 / p.HalfSizeW);
      var directPoints = new Vector2d[pointDepthPairs.Count];
      var depthCodes = new int[pointDepthPairs.Count];
      for (int i = 0; i < pointDepthPairs.Count; i++) {
        var d = pointDepthPairs[i].Key - p.Origin;
        directPoints[i] = new Vector2d(d | p.AxisU, d | p.AxisV);
        depthCodes[i] = pointDepthPairs[i].Value;
      }
      var o = _frame.ToGridCoordinates(p.Origin);
      var m = _frame.ToGridCoordinates(p.Origin + p.AxisU * p.HalfSizeU);
      var n = _frame.ToGridCoordinates(p.Origin + p.AxisV * p.HalfSizeV);
      // Pixel extents of the half-axes widened by 25 percent; an axis end 8 grid units from the
      // origin gives su = 10.
      var su = (int)((m - o).Length * 1.25);
      var sv = (int)((n - o).Length * 1.25);
      var rect = Rectangulator.ApplyFor2d(directPoints, depthCodes, su, sv, 25, times, p.HalfSizeU * 0.9, p.HalfSizeV * 0.9);
      var result = new BlobEllipse();
      // The rectangle is found in (U,V) plane coordinates, so its centre and axes map back to 3D
      // as combinations of the old AxisU and AxisV; the normal and thickness stay unchanged.
      result.Origin = p.Origin + p.AxisU * rect.Center.X + p.AxisV * rect.Center.Y;
      result.Normal = p.Normal;
      result.HalfSizeW = p.HalfSizeW;
      result.AxisU = p.AxisU * rect.HorizontalAxis.X + p.AxisV * rect.HorizontalAxis.Y;
      result.HalfSizeU = rect.HorizontalHalfSize;
      result.AxisV = p.AxisU * rect.VerticalAxis.X + p.AxisV * rect.VerticalAxis.Y;
      result.HalfSizeV = rect.VerticalHalfSize;
      return result;
    }

    List<Vector3d> GetViewPointsIn(BlobEllipse plane, double eu, double ev, double tolerance) {
      var points = new List<Vector3d>();
      var area = GetProjectedArea(plane, eu, ev);
      for (int v = area.MinY; v < area.MaxY; v++) {
        for (int u = area.MinX; u < area.MaxX; u++) {
          var p = _frame.GetPoint(u, v);
          if (plane.Contains(p, eu, ev, tolerance)) {
            points.Add(p);
          }
        }
      }
      return points;
    }

    /// <summary>
    /// The cache region must be loaded before GetDepth is read. Depths are rescaled to 0 to 1024
    /// between the region's minimum and maximum, values below 16 are dropped, and the rest become
    /// rounded log2 codes; for example, 300 becomes 8.
    /// </summary>
    List<KeyValuePair<Vector3d, int>> GetViewPointDepthPairsIn(BlobEllipse plane, double eu, double ev, double tolerance) {
      var result = new List<KeyValuePair<Vector3d, int>>();
      var area = GetProjectedArea(plane, eu, ev);
      _viewCache.LoadRegion(_frame, area.MinX, area.MinY, area.MaxX - area.MinX, area.MaxY - area.MinY);
      for (int v = area.MinY; v < area.MaxY; v++) {
        for (int u = area.MinX; u < area.MaxX; u++) {
          var p = _frame.GetPoint(u, v);
          if (plane.Contains(p, eu, ev, tolerance)) {
            int depth = _viewCache.GetDepth(u, v);
            depth = (depth - _viewCache.GetMinDepth()) * 1024 / (_viewCache.GetMaxDepth() - _viewCache.GetMinDepth());
            if (depth >= 16) {
              depth = (int)Math.Round(Math.Log(depth) / Math.Log(2));
              result.Add(new KeyValuePair<Vector3d, int>(p, depth));
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Two neighbouring pixels join the same area when their normals differ by less than 11
    /// degrees.
    /// </summary>
    bool NormalIsCloseToNeighbor(Point2d p1, Point2d p2) {
      return _normalsCalculator.GetNormal(p1.X, p1.Y).AngleInDegrees(_normalsCalculator.GetNormal(p2.X, p2.Y)) < 11;
    }
    
    /// <summary>
    /// Pixel bounds with inclusive minimums and exclusive maximums, as the scan loops use them.
    /// </summary>
    internal struct SearchBounds {
      public int MinX;
      public int MaxX;
      public int MinY;
      public int MaxY;
    }
  }

  /// <summary>
  /// The first-stage frame and its fitter are null when the input grid is narrower than 512.
  /// </summary>
  readonly AreaFitter _firstStageThreadSet;
  readonly AreaFitter _secondStageThreadSet;
  readonly AreaFitter _subStageThreadSet;
  readonly HeightGrid _firstStageFrame;
  readonly HeightGrid _secondStageFrame;
  readonly HeightGrid _subFrame;

  /// <summary>
  /// A grid 512 or wider becomes the first stage and a halved copy becomes the second; otherwise
  /// the input itself is the second stage. The sub-frame is always made from the second stage.
  /// </summary>
  public BlobFinder(HeightGrid frame) {
    if (frame == null) {
      throw new ArgumentNullException(nameof(frame));
    }
    if (frame.Width >= 512) {
      _firstStageFrame = frame;
      _secondStageFrame = HeightGrid.CreateHalved(frame);
    } else {
      _firstStageFrame = null;
      _secondStageFrame = frame;
    }
    _subFrame = HeightGrid.CreateHalved(_secondStageFrame);
    _firstStageThreadSet = _firstStageFrame != null ? new AreaFitter(_firstStageFrame) : null;
    _secondStageThreadSet = new AreaFitter(_secondStageFrame);
    _subStageThreadSet = new AreaFitter(_subFrame);
  }

  public BlobEllipse[] FindEllipses() {
    if (_firstStageFrame != null) {
      _firstStageFrame.AverageInto(_secondStageFrame);
    }
    // Area search always starts on the second stage, after it has been refreshed from the first
    // stage when one exists.
    var infos = _secondStageThreadSet.FindAreas();
    var refineBig = true;
    if (infos.Length == 0) {
      _secondStageFrame.AverageInto(_subFrame);
      infos = _subStageThreadSet.FindAreas();
      // Patches found on the coarse sub-frame are expanded there, so refineBig is turned off to
      // avoid expanding them again on the second stage.
      _subStageThreadSet.RefineAll(infos, true);
      refineBig = false;
    }
    _secondStageThreadSet.RefineAll(infos, refineBig);
    if (_firstStageThreadSet != null) {
      _firstStageThreadSet.RefineAll(infos, false);
    }
    var result = new List<BlobEllipse>();
    foreach (var pi in infos) {
      // The final 85 percent check runs on the finest grid available.
      if ((_firstStageThreadSet ?? _secondStageThreadSet).IsPlausibleBlob(pi, 85)) {
        result.Add(pi);
      }
    }
    return result.ToArray();
  }
}
