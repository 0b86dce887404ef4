using System;
using System.Numerics;
using velveMex;

using DnnPoseData = brideRo.PoseData3;

/// <summary>
/// Corrects a detected 3D pose so that its screen projection matches the 2D detections, by fitting
/// rotation, shift and scale with a simplex search.
/// </summary>
public sealed class PoseFitter2
{
  DnnPoseData pose;
  Vector2[] recognitions;
  IScreenProjection projection;
  IDepthToCameraSpaceTable depthTable;

  public PoseFitter2(IScreenProjection projection, IDepthToCameraSpaceTable depthTable)
  {
    this.projection = projection;
    this.depthTable = depthTable;
  }

  public void SetInput(DnnPoseData pose, Vector2[] recognitions)
  {
    this.pose = pose;
    this.recognitions = recognitions;
  }

  public bool TryFit()
  {
    // Throws when no input is set; SetInput must be called first.
    if (projection == null || pose == null || recognitions == null)
      throw new ArgumentException();

    var tp = new PoseOptimizer(projection, depthTable, pose, recognitions);

    // Returns false without touching the pose when no anchor joint has a detection or the anchor
    // cannot be projected.
    if (!tp.HasValidFit())
      return false;

    var simplex = new SimplexOptimizer(tp, 100);

    // The search starts from all four parameters at zero, which is no rotation, no shift and the
    // initial scale estimate.
    simplex.Optimize(new DoubleVector2(tp.ValueCount(), 0d));

    // The pose joints are overwritten in place with the best parameters found.
    tp.ApplyPose();

    return true;
  }

  private sealed class PoseOptimizer : VectorStateBase
  {
    DnnPoseData pose;
    Vector2[] references;
    IScreenProjection projection;

    Vector3 center;
    Vector3 offset;

    float scaleError = 1f;

    static double[] wrights;
    static int[] valuableIndices;
    static int[] additionalIndices;

    bool isCorrectData = true;

    /// <summary>
    /// One step of the first parameter is about 0.1 degree in radians, so a value of 10 rotates by
    /// roughly 1 degree.
    /// </summary>
    readonly float angleStep = 0.0017453294f;
    readonly Vector2 shift_limitation = new Vector2(0.025f, 0.075f);

    public PoseOptimizer(IScreenProjection projection, IDepthToCameraSpaceTable depthTable, DnnPoseData poseData, Vector2[] recognitions)
    {
      this.projection = projection;
      this.pose = poseData;
      this.references = recognitions;

      Initialize(depthTable);
    }

    private int VariableCount
    {
      get { return wrights.Length; }
    }

    public bool HasValidFit()
    {
      return isCorrectData;
    }

    public override int ValueCount()
    {
      return 4;
    }

    public override double Evaluate(double[] p)
    {
      Quaternion rotationQ;
      Vector2 shiftV;
      float scaleV;

      GetCorrectParams(p, out rotationQ, out shiftV, out scaleV);

      return GetErrorObjectiveFunction(ref rotationQ, ref shiftV, scaleV);
    }

    void Initialize(IDepthToCameraSpaceTable depthTable)
    {
      // The anchor joint is searched in the additional index order first, then by plain index.
      int? begin = FindFirstAvailableJoint();

      if (begin == null)
      {
        isCorrectData = false;
        return;
      }

      isCorrectData = true;

      Vector2 reference = references[begin.Value];
      var spaceCoordinats = pose.JointPositionsM[begin.Value];
      // The anchor is moved to where its 2D detection back-projects at the joint's negated depth,
      // and the same offset is applied to every joint.
      var correctSpase = NumericsExtensions.ToNumerics(depthTable.GetSpaceCoordinates(reference.X, reference.Y, -pose.JointPositionsM[begin.Value].Z));

      offset = correctSpase - spaceCoordinats;
      center = pose.JointPositionsM[begin.Value] + offset;

      var projectCenter = projection.TryProjectToScreen(VectorConversions.ToSharpDXVector3(center));
      if (projectCenter == null)
      {
        isCorrectData = false;
        return;
      }
      
      float reverseSum = 0;
      float directSum = 0;

      foreach (var i in valuableIndices)
      {
        var joint = pose.JointPositionsM[i] + offset;

        var proj = projection.TryProjectToScreen(VectorConversions.ToSharpDXVector3(joint));
        if (NumericsExtensions.IsNaN(references[i]) || proj == null)
          continue;


        // The initial scale is the ratio of summed detection distances to summed projected
        // distances from the anchor; for example 120 px against 100 px gives 1.2.
        reverseSum += (references[i] - reference).Length();
        directSum += (proj.Value - projectCenter.Value).Length();
      }

      // If nothing projects, the scale is left at its previous value.
      if(directSum > 0)
        scaleError = reverseSum / directSum;
    }
    
    int? FindFirstAvailableJoint()
    {
      for (int i = 0; i < VariableCount; i++)
      {
        int index = i < additionalIndices.Length ? additionalIndices[i] : i;

        if (!NumericsExtensions.IsNaN(references[index]))
          return index;
      }

      return null;
    }
    
    public void ApplyPose()
    {
      Quaternion rotationQ;
      Vector2 shiftV;
      float scaleV;

      GetCorrectParams(GetValues(), out rotationQ, out shiftV, out scaleV);

      for (int i = 0; i < pose.JointPositionsM.Length; i++)
        pose.JointPositionsM[i] = GetCorrectPosition(ref pose.JointPositionsM[i], ref rotationQ, ref shiftV, scaleV);
    }

    void GetCorrectParams(double[] p, out Quaternion correctRotation, out Vector2 correctShift, out float correctScale)
    {
      // The rotation axis is the anchor position, not a fixed axis.
      correctRotation = Quaternion.CreateFromAxisAngle(Vector3.Normalize(center), angleStep * (float)p[0]);
      correctShift = new Vector2(shift_limitation.X * (float)p[1], shift_limitation.Y * (float)p[2]);
      // One step of the fourth parameter changes the scale by 0.1 %; for example 50 gives 1.05
      // times the initial estimate.
      correctScale = scaleError * (1f + (float)p[3] * 0.001f);
    }


    /// <summary>
    /// Weighted RMS pixel distance between detections and projected joints; joints without a
    /// detection or projection are skipped.
    /// </summary>
    double GetErrorObjectiveFunction(ref Quaternion rotation, ref Vector2 shift, float scale)
    {
      double varWrights = 0;
      double sum = 0;
      Vector3[] joints = pose.JointPositionsM;

      for (int j = 0; j < joints.Length; j++)
      {
        if (NumericsExtensions.IsNaN(references[j]))
          continue;

        var correcrtPosition = GetCorrectPosition(ref joints[j], ref rotation, ref shift, scale);
        var local = projection.TryProjectToScreen(VectorConversions.ToSharpDXVector3(correcrtPosition));
        if (local == null)
          continue;

        varWrights += wrights[j];
        sum += wrights[j] * (references[j] - new Vector2(local.Value.X, local.Value.Y)).LengthSquared();
      }

      // Returns a fixed large error of 100 when no joint contributed, so the search moves away
      // from such parameters.
      if (!(varWrights > 0))
        return 100;

      return Math.Sqrt(sum / varWrights);
    }

    Vector3 GetCorrectPosition(ref Vector3 position, ref Quaternion rotation, ref Vector2 shift, float scale)
    {
      // Scales about the anchor, then rotates, then shifts only in X and Y.
      Vector3 localj = Vector3.Transform(center + (position + offset - center) * scale, rotation);
      localj.X += shift.X;
      localj.Y += shift.Y;

      return localj;
    }
  }
}
