/*
 * Turns per-camera 2D and 3D joint estimates into one merged 3D pose per frame. Each
 * RefineSequence overload handles one camera view at a time: it runs the 3D joints through that
 * view's calibration, shifts their depth to agree with a reference, refits them with PoseFitter2,
 * passes them through ApplyCameraOffset and then hands all views to MergeViews. MergeViews
 * combines every pair of views by intersecting the rays from each camera through the joint, and
 * ResolveAnkles can take toe positions from a single view first. Views are matched to cameras by
 * array index, so each pose array must line up with Project.GetCameras(), and ignoreJointRatio
 * decides when a view has too few usable joints to keep. FlipInconsistentJoints and
 * ReleaseResources stand apart from this path.
 */
using velveMex;
using brideRo;
using zalleLixMath;
using SharpDX.Toolkit.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
  /// <summary>
  /// For each pair in JointPairs, checks whether any view has that pair's two joints swapped
  /// compared with the other views, and swaps them back in place in both the 2D and 3D pose at that
  /// view's index. Pairs are handled in JointPairs order, so a swap made for one pair changes the
  /// positions that later pairs sharing a joint will read.
  /// </summary>
  private static void FlipInconsistentJoints(PoseData2[] multiviewKeypointPoses, PoseData3[] multiviewKeypoint3DPoses, int multiviewKeypointPosesOrCount)
  {
    PoseData3[] all3Dposes = multiviewKeypoint3DPoses;
    // Only non-null views take part, and the direction array holds one slot per non-null view. The
    // count cursor therefore walks only the non-null entries, so index k in directions is the k-th
    // non-null view, not view k.
    var posesCount = all3Dposes.Count(q => q != null);
    if (0 == posesCount)
      return;
    var directions = new Vector3[posesCount];
    foreach (var segment in JointPairs)
    {
      //                              - collect directions per joint pair -

      int count = 0;
      for (int poseIndex = 0; poseIndex < multiviewKeypoint3DPoses.Length; poseIndex++)
      {
        var pose3 = multiviewKeypoint3DPoses[poseIndex];
        if (null != pose3)
        {
          var directionOriginPosition = pose3.JointPositionsM[segment.Item1];
          // Unit vector from the pair's first joint to its second joint, so every view counts
          // equally no matter how long the segment is.
          var directionDeltaPosition = Vector3.Normalize(pose3.JointPositionsM[segment.Item2] - directionOriginPosition);
          directions[count++] = directionDeltaPosition;
        }
      }

      // Each axis is reduced separately through SignalFilters.MedianAverage, so one flipped view
      // cannot drag the common direction far toward its own.
      var directionAlpha = SignalFilters.MedianAverage(directions.Select(q => q.X).ToArray());
      var directionBeta = SignalFilters.MedianAverage(directions.Select(q => q.Y).ToArray());
      var directionGamma = SignalFilters.MedianAverage(directions.Select(q => q.Z).ToArray());

      var medianDirection = new Vector3((float)directionAlpha, (float)directionBeta, (float)directionGamma);
      var scalesOrder = new float[directions.Length];
      // The dot product's sign tells whether a view's segment agrees with the common direction.
      // For example, with a common direction of (1,0,0), a view whose segment points along
      // (-1,0,0) scores -1 and will be swapped.
      for (int order = 0; order < directions.Length; order++)
        scalesOrder[order] = Vector3.Dot(medianDirection, directions[order]);

      //              - swap the joint pair where it points against the median direction -
      count = 0;
      for (int poseIndex = 0; poseIndex < multiviewKeypoint3DPoses.Length; poseIndex++)
      {
        if (null != multiviewKeypoint3DPoses[poseIndex])
        {
          // The same count cursor is reset and walked over the non-null views again, so
          // scalesOrder[count] lines up with the view at poseIndex. The 2D pose at that index is
          // swapped too, so it has to exist wherever the 3D pose does.
          if (scalesOrder[count] < 0)
          {
            SwapJoints(multiviewKeypointPoses[poseIndex], segment.Item1, segment.Item2);
            SwapJoints(multiviewKeypoint3DPoses[poseIndex], segment.Item1, segment.Item2);
          }
          count++;
        }
      }
    }

  }

  /// <summary>
  /// Swaps both the position and the confidence of the two joints, so each confidence stays with
  /// the position it describes.
  /// </summary>
  private static void SwapJoints(PoseData2 a, int item1, int item2)
  {
    SwapElements(a.JointPositionsPx, item1, item2);
    SwapElements(a.JointConfidences, item1, item2);
  }
  private static void SwapJoints(PoseData3 a, int item1, int item2)
  {
    SwapElements(a.JointPositionsM, item1, item2);
    SwapElements(a.JointConfidences, item1, item2);
  }
  private static void SwapElements<T>(T[] a, int item1, int item2)
  {
    var t = a[item1];
    a[item1] = a[item2];
    a[item2] = t;
  }

  /// <summary>
  /// Full per-view pipeline that reads image data. Every output array has one slot per camera, and
  /// a slot stays null when that view drops out at any step. The merged result is built from the
  /// fitted poses (modifiedMultiviewKeypointPoses), not from the corrected or reprojected ones.
  /// </summary>
  private PoseData3 RefineSequence(PoseData2[] multiviewKeypointPoses, PoseData3[] multiviewKeypoint3DPoses, out PoseData3[] correctedKeypoint3DPoses, out PoseData3[] modifiedMultiviewKeypointPoses, out PoseData3[] reprojectedKeypoint3DPoses, out PoseData2[] multiviewKeypoint2DPoses, PoseData3 previousAveragePose)
  {
    var multiviewKeypoint3DPosesProcessed = new PoseData3[GetCameraCount()];
    correctedKeypoint3DPoses = new PoseData3[GetCameraCount()];
    reprojectedKeypoint3DPoses = new PoseData3[GetCameraCount()];
    modifiedMultiviewKeypointPoses = new PoseData3[GetCameraCount()];
    multiviewKeypoint2DPoses = new PoseData2[GetCameraCount()];
    for (int viewIndex = 0; viewIndex < GetCameraCount(); viewIndex++)
    {
      var sensor = scene.GetCalibration(viewIndex);
      // The helpers work on arrays of views, so a one-element array is passed and element 0 is
      // read back.
      UndistortJoints(sensor, new[] { multiviewKeypoint3DPoses[viewIndex] }, out var undistortedPoses);
      multiviewKeypoint3DPosesProcessed[viewIndex] = undistortedPoses[0];
      var firstTexture = scene.PrimaryForeground[viewIndex];
      // Builds a single-channel float texture from this view's foreground, background and camera.
      // The texture feeds GetColorCoordinates, and the point tracker it returns maps 2D joint
      // pixels for this view.
      using (var renderer = new CameraTextureEffect(scene.Content, PixelFormats2.R32Float, firstTexture.Width, firstTexture.Height, 1d))
      {
        var foregroundProcessedTexture = renderer.RenderWithCamera(firstTexture, scene.PrimaryBackground[viewIndex], scene.Cameras[viewIndex]);
        using (var pointTracker = scene.GetCalibration(viewIndex).GetColorCoordinates(foregroundProcessedTexture))
        {
          ProjectJointsToPixels(pointTracker, new[] { multiviewKeypointPoses[viewIndex] }, out var pixelPoses);
          // Null means ProjectJointsToPixels found too few trackable joints. The continue leaves
          // every output slot for this view null, and the using blocks still dispose the renderer
          // and the tracker.
          if (null == pixelPoses[0])
            continue;
          multiviewKeypoint2DPoses[viewIndex] = pixelPoses[0];

          // The reprojected pose is stored even when depth correction drops the view. In that case
          // it skips the ApplyCameraOffset calls below.
          CorrectDepth(pointTracker, undistortedPoses, pixelPoses, out var correctedPoses, out var reprojectedPoses);
          correctedKeypoint3DPoses[viewIndex] = correctedPoses[0];
          reprojectedKeypoint3DPoses[viewIndex] = reprojectedPoses[0];

          if (null != correctedKeypoint3DPoses[viewIndex])
          {
            SmoothJoints(sensor.GetCalibrationInfo(), sensor.GetCameraSpaceTable(), pixelPoses, correctedPoses, out var smoothedPoses);
            modifiedMultiviewKeypointPoses[viewIndex] = smoothedPoses[0];

            // All three results for this view go through ApplyCameraOffset with the same camera
            // and factor, so the corrected, reprojected and fitted poses stay in one frame for
            // MergeViews.
            ApplyCameraOffset(Project.GetCameras()[viewIndex], correctedKeypoint3DPoses[viewIndex].JointPositionsM, 1f);
            ApplyCameraOffset(Project.GetCameras()[viewIndex], reprojectedKeypoint3DPoses[viewIndex].JointPositionsM, 1f);
            ApplyCameraOffset(Project.GetCameras()[viewIndex], modifiedMultiviewKeypointPoses[viewIndex].JointPositionsM, 1f);
          }
        }
      }
    }
    return MergeViews(modifiedMultiviewKeypointPoses, previousAveragePose);
  }

  /// <summary>
  /// Variant without image data. The editable 3D poses are taken through calibration, and their
  /// depth is shifted toward the matching joints of multiviewKeypoint3DPoses instead of toward
  /// joints tracked in the foreground texture.
  /// </summary>
  private PoseData3 RefineSequence(PoseData2[] multiviewKeypointPoses, PoseData3[] multiviewKeypoint3DPoses, PoseData3[] multiviewEditableKeypoint3DPoses, out PoseData3[] modifiedMultiviewKeypoint3DPoses, out PoseData3[] modifiedMultiviewKeypointPoses, PoseData3 previousAveragePose)
  {
    modifiedMultiviewKeypoint3DPoses = new PoseData3[GetCameraCount()];
    modifiedMultiviewKeypointPoses = new PoseData3[GetCameraCount()];
    for (int viewIndex = 0; viewIndex < GetCameraCount(); viewIndex++)
    {
      var sensor = scene.GetCalibration(viewIndex);
      UndistortJoints(sensor, new[] { multiviewEditableKeypoint3DPoses[viewIndex] }, out var undistortedPoses);
      // The reference poses are read as they are, while the editable ones have already gone
      // through UndistortJoints.
      CorrectDepth(new[] { multiviewKeypoint3DPoses[viewIndex] }, undistortedPoses, out var correctedPoses);
      modifiedMultiviewKeypoint3DPoses[viewIndex] = correctedPoses[0];
      if (null != modifiedMultiviewKeypoint3DPoses[viewIndex])
      {
        // This reads the 2D pose for every view whose depth correction succeeded, so those 2D
        // entries must not be null.
        SmoothJoints(sensor.GetCalibrationInfo(), sensor.GetCameraSpaceTable(), new[] { multiviewKeypointPoses[viewIndex] }, correctedPoses, out var smoothedPoses);
        modifiedMultiviewKeypointPoses[viewIndex] = smoothedPoses[0];
        ApplyCameraOffset(Project.GetCameras()[viewIndex], modifiedMultiviewKeypoint3DPoses[viewIndex].JointPositionsM, 1f);
        ApplyCameraOffset(Project.GetCameras()[viewIndex], modifiedMultiviewKeypointPoses[viewIndex].JointPositionsM, 1f);
      }
    }
    return MergeViews(modifiedMultiviewKeypointPoses, previousAveragePose);
  }

  /// <summary>
  /// Returns clones, so the input poses are never changed. Each joint is replaced by the
  /// calibration's ProjectPoint result, converted between System.Numerics and SharpDX vectors. Null
  /// views stay null.
  /// </summary>
  private void UndistortJoints(IDepthSensorInfo transformPoseData, PoseData3[] multiviewKeypoint3DPoses, out PoseData3[] multiviewKeypointPoses)
  {
    multiviewKeypointPoses = new PoseData3[multiviewKeypoint3DPoses.Length];
    for (int poseIndex = 0; poseIndex < multiviewKeypoint3DPoses.Length; poseIndex++)
    {
      if (null != multiviewKeypoint3DPoses[poseIndex])
      {
        multiviewKeypointPoses[poseIndex] = multiviewKeypoint3DPoses[poseIndex].Clone();
        for (int j = 0; j < multiviewKeypointPoses[poseIndex].JointPositionsM.Length; j++)
        {
          // With a null sensor the clone keeps the original joint positions unchanged.
          if (null != transformPoseData)
          {
            multiviewKeypointPoses[poseIndex].JointPositionsM[j] = VectorConversions.ToNumericsVector3(transformPoseData.GetCalibrationInfo().ProjectPoint(VectorConversions.ToSharpDXVector3(multiviewKeypointPoses[poseIndex].JointPositionsM[j])));
          }
        }
      }
    }
  }

  /// <summary>
  /// Maps each 2D joint through the point tracker and marks every joint it cannot track as invalid.
  /// Confidences are copied from the input unchanged, even for joints that become invalid.
  /// </summary>
  private void ProjectJointsToPixels(IPointTracker pointTracker, PoseData2[] multiviewKeypointPoses, out PoseData2[] multiviewPixelPoses)
  {
    multiviewPixelPoses = new PoseData2[multiviewKeypointPoses.Length];
    for (int poseIndex = 0; poseIndex < multiviewKeypointPoses.Length; poseIndex++)
    {
      if (null != multiviewKeypointPoses[poseIndex])
      {
        multiviewPixelPoses[poseIndex] = multiviewKeypointPoses[poseIndex].Clone();
        int trackedCount = 0;
        for (int j = 0; j < multiviewPixelPoses[poseIndex].JointPositionsPx.Length; j++)
        {
          var tracked = pointTracker.TrackPoint(VectorConversions.ToSharpDXVector2(multiviewKeypointPoses[poseIndex].JointPositionsPx[j]));
          if (tracked.HasValue)
          {
            multiviewPixelPoses[poseIndex].JointPositionsPx[j] = VectorConversions.ToNumericsVector2(tracked.Value);
            trackedCount++;
          }
          else
          {
            multiviewPixelPoses[poseIndex].JointPositionsPx[j] = NumericsExtensions.InvalidVector2;
          }
        }
        // A view survives only if its tracked count is strictly greater than the rounded share.
        // For example, if ignoreJointRatio were 0.5 with 25 joints, Math.Round(12.5) gives 12
        // under its default round-half-to-even rule, so a view needs at least 13 tracked joints.
        if (trackedCount <= (int)Math.Round(ignoreJointRatio * multiviewPixelPoses[poseIndex].JointPositionsPx.Length))
        {
          multiviewPixelPoses[poseIndex] = null;
        }
      }
    }
  }

  /// <summary>
  /// Projects each 3D pose with the same sensor. Every element must be non-null, because
  /// ProjectPose reads its arrays directly.
  /// </summary>
  public PoseData2[] ProjectPoses(IDepthSensorInfo transformProcessor, PoseData3[] viewTransformedKeypoint3DPoses)
  {
    return viewTransformedKeypoint3DPoses.Select(q => ProjectPose(transformProcessor, q)).ToArray();
  }

  /// <summary>
  /// Builds a new 2D pose for the same model. A joint keeps its confidence only if it was
  /// confident, not NaN and fell on screen, so a joint that fails is both invalid and
  /// zero-weighted.
  /// </summary>
  public PoseData2 ProjectPose(IDepthSensorInfo transformPoseData, PoseData3 viewTransformedKeypoint3DPose)
  {
    var jointPositions = viewTransformedKeypoint3DPose.JointPositionsM;

    var jointConfidences = viewTransformedKeypoint3DPose.JointConfidences;

    var jointCount = jointPositions.Length;

    var transformedKeypoint2DPose = new PoseData2(viewTransformedKeypoint3DPose.Model);

    for (int index = 0; index < jointCount; index++)
    {
      var jointConfidence = jointConfidences[index];
      var jointPosition = jointPositions[index];

      if (jointConfidence > 0 && !NumericsExtensions.IsNaN(jointPosition) && TryProjectPoint(transformPoseData, jointPosition, out var jointPosition2d))
      {
        transformedKeypoint2DPose.JointPositionsPx[index] = jointPosition2d;
        transformedKeypoint2DPose.JointConfidences[index] = jointConfidence;
      }
      else
      {
        transformedKeypoint2DPose.JointPositionsPx[index] = NumericsExtensions.InvalidVector2;
        transformedKeypoint2DPose.JointConfidences[index] = 0;
      }
    }
    return transformedKeypoint2DPose;
  }

  /// <summary>
  /// Fits a clone of each non-null 3D pose against its matching 2D pixel positions with one shared
  /// PoseFitter2. The output holds the clone whatever TryFit returns, and null views stay null.
  /// </summary>
  private void SmoothJoints(IScreenProjection projection, IDepthToCameraSpaceTable depthTable, PoseData2[] multiviewKeypointPoses2, PoseData3[] multiviewKeypoint3DPoses, out PoseData3[] multiviewKeypoint3DPosesConverted)
  {
    var transformer = new PoseFitter2(projection, depthTable);
    multiviewKeypoint3DPosesConverted = new PoseData3[multiviewKeypoint3DPoses.Length];
    for (int i = 0; i < multiviewKeypoint3DPoses.Length; i++)
    {
      if (null != multiviewKeypoint3DPoses[i])
      {
        multiviewKeypoint3DPosesConverted[i] = multiviewKeypoint3DPoses[i].Clone();
        // The 2D positions are copied with ToArray, so the fitter cannot change the caller's 2D
        // pose through this array.
        transformer.SetInput(multiviewKeypoint3DPosesConverted[i], multiviewKeypointPoses2[i].JointPositionsPx.ToArray());
        transformer.TryFit();
      }
    }
  }

  /// <summary>
  /// The out value is always assigned, and it is the invalid marker when the point does not project
  /// onto the screen.
  /// </summary>
  public bool TryProjectPoint(IDepthSensorInfo transformProcessor, Vector3 viewTransformedKeypointPosition, out Vector2 transformedKeypointPosition2d)
  {
    var result2d = transformProcessor.GetCalibrationInfo().TryProjectToScreen(VectorConversions.ToSharpDXVector3(viewTransformedKeypointPosition));

    transformedKeypointPosition2d = result2d.HasValue ? VectorConversions.ToNumericsVector2(result2d.Value) : NumericsExtensions.InvalidVector2;
    return result2d.HasValue;
  }

  /// <summary>
  /// The reprojector gets its own clones of the 3D poses, so ReprojectJoint works on those clones
  /// and never on the caller's arrays. Those same clone objects are returned as the reprojected
  /// poses once the median pass has finished.
  /// </summary>
  private void CorrectDepth(IPointTracker pointTracker, PoseData3[] multiviewKeypoint3DPoses, PoseData2[] multiviewKeypoint2DPoses, out PoseData3[] correctedKeypoint3DPoses, out PoseData3[] reprojectedKeypoint3DPoses)
  {
    var reprojector = new JointReprojector();
    reprojector.poses2D = multiviewKeypoint2DPoses;
    reprojector.projector = pointTracker;
    reprojector.poses3D = new PoseData3[multiviewKeypoint3DPoses.Length];
    for (int poseIndex = 0; poseIndex < multiviewKeypoint3DPoses.Length; poseIndex++)
    {
      reprojector.poses3D[poseIndex] = multiviewKeypoint3DPoses[poseIndex]?.Clone();
    }
    CorrectDepthByMedian(new PointResolver(reprojector.ReprojectJoint), multiviewKeypoint3DPoses, out var correctedPoses);
    correctedKeypoint3DPoses = correctedPoses;
    reprojectedKeypoint3DPoses = reprojector.poses3D;
  }

  /// <summary>
  /// The resolver here reads the joint at the same view and joint index from
  /// referenceKeypoint3DPoses, so both arrays must be indexed the same way.
  /// </summary>
  private void CorrectDepth(PoseData3[] referenceKeypoint3DPoses, PoseData3[] multiviewKeypoint3DPoses, out PoseData3[] correctedKeypoint3DPoses)
  {
    var reader = new JointPositionReader();
    reader.poses = referenceKeypoint3DPoses;
    CorrectDepthByMedian(new PointResolver(reader.GetJointPosition), multiviewKeypoint3DPoses, out var correctedPoses);
    correctedKeypoint3DPoses = correctedPoses;
  }

  /// <summary>
  /// Shifts every joint of a view along Z by one offset, chosen so that the view's depths line up
  /// with the resolver's reference depths. A view is kept only if it has more matched joints than
  /// the rounded ignoreJointRatio share, and otherwise it becomes null.
  /// </summary>
  private void CorrectDepthByMedian(PointResolver positionRetrieval, PoseData3[] multiviewKeypoint3DPoses, out PoseData3[] correctedKeypoint3DPoses)
  {
    correctedKeypoint3DPoses = new PoseData3[multiviewKeypoint3DPoses.Length];
    for (int poseIndex = 0; poseIndex < correctedKeypoint3DPoses.Length; poseIndex++)
    {
      if (null != multiviewKeypoint3DPoses[poseIndex])
      {
        correctedKeypoint3DPoses[poseIndex] = multiviewKeypoint3DPoses[poseIndex].Clone();
        int jointCount = multiviewKeypoint3DPoses[poseIndex].JointPositionsM.Length;
        int matchedCount = 0;
        float referenceDepthSum = 0f;
        float depthSum = 0f;
        var depthPairs = new List<(float, float)>();
        for (int jointIndex = 0; jointIndex < jointCount; jointIndex++)
        {
          var position = multiviewKeypoint3DPoses[poseIndex].JointPositionsM[jointIndex];
          // A joint counts only if its own position is valid and the resolver also returns a
          // reference position for the same view and joint.
          if (!NumericsExtensions.IsNaN(position))
          {
            var referencePosition = positionRetrieval(poseIndex, jointIndex);
            if (referencePosition.HasValue)
            {
              depthPairs.Add((referencePosition.Value.Z, position.Z));
              matchedCount++;
            }
          }
        }
        if (matchedCount > (int)Math.Round(ignoreJointRatio * jointCount))
        {
          var referenceDepths = depthPairs.Select(q => q.Item1).ToArray();
          var medianDepth = SignalFilters.MedianAverage(referenceDepths);
          for (int i = 0; i < referenceDepths.Length; i++)
          {
            // Pairs whose reference depth lies 1 or more units from the median are left out of
            // both sums, so a few stray references cannot move the offset much.
            if (Math.Abs(referenceDepths[i] - medianDepth) < 1f)
            {
              referenceDepthSum += referenceDepths[i];
              depthSum += depthPairs[i].Item2;
            }
          }
          // The sum difference is divided by matchedCount, which includes the pairs left out
          // above, and then 0.05 is subtracted. For example, with pairs (2.0,1.8), (2.1,1.9) and
          // (4.0,1.9), if the median is 2.1 the third pair is left out: (4.1-3.7)/3 = 0.1333,
          // minus 0.05 gives about 0.083.
          var depthOffset = (referenceDepthSum - depthSum) / matchedCount + -0.05f;
          for (int jointIndex = 0; jointIndex < jointCount; jointIndex++)
          {
            // The offset is added to every joint, including ones that were NaN or unmatched. NaN
            // joints stay NaN.
            correctedKeypoint3DPoses[poseIndex].JointPositionsM[jointIndex].Z += depthOffset;
          }
        }
        else
        {
          correctedKeypoint3DPoses[poseIndex] = null;
        }
      }
    }
  }

  /// <summary>
  /// Fills previousAveragePose in place and returns it, or returns null. It returns null when no
  /// view survives, and also when 10 or fewer joint positions differ from the default vector at
  /// the end. With exactly one view, that view is copied straight in, so previousAveragePose must
  /// not be null then.
  /// </summary>
  private PoseData3 MergeViews(PoseData3[] modifiedMultiviewKeypoint3DPoses, PoseData3 previousAveragePose)
  {

    var poseDataCount = modifiedMultiviewKeypoint3DPoses.Where(q => q != null).Count();
    if (0 == poseDataCount)
    {
      previousAveragePose = null;
    }
    else if (1 == poseDataCount)
    {
      // A single view is copied over as it is, with no triangulation and no check of the final
      // joint count.
      modifiedMultiviewKeypoint3DPoses.First(q => q != null).CopyTo(previousAveragePose);
    }
    else
    {
      // When a side's toes are grounded, that side's toe positions are written into the merged
      // pose now, and the toe skip below keeps them from being overwritten.
      ResolveAnkles(modifiedMultiviewKeypoint3DPoses, previousAveragePose, false, out var hasLeftFootGround, out var hasRightFootGround);

      var totalWeightedPositionsPath = new List<KinematicState>();
      var jointCount = previousAveragePose.JointConfidences.Length;

      for (int jointIndex = 0; jointIndex < jointCount; jointIndex++)
      {
        if ((brideRo.PoseModel.BodyNvar34.IsLeftToe(jointIndex) && hasLeftFootGround) || (brideRo.PoseModel.BodyNvar34.IsRightToe(jointIndex) && hasRightFootGround))
          continue;

        // The joint starts out invalid with zero confidence, so it stays that way if neither the
        // consensus nor the fallback gives a value.
        previousAveragePose.JointPositionsM[jointIndex] = NumericsExtensions.InvalidVector3;
        previousAveragePose.JointConfidences[jointIndex] = 0;
        totalWeightedPositionsPath.Clear();

        // Every unordered pair of views where both are non-null and both see the joint gives one
        // candidate, so four such views give six candidates.
        for (int poseIndex = 0; poseIndex < modifiedMultiviewKeypoint3DPoses.Length; poseIndex++)
        {
          for (int poseSequenceIndex = poseIndex + 1; poseSequenceIndex < modifiedMultiviewKeypoint3DPoses.Length; poseSequenceIndex++)
          {
            var firstPose = modifiedMultiviewKeypoint3DPoses[poseIndex];
            var secondPose = modifiedMultiviewKeypoint3DPoses[poseSequenceIndex];
            if (null != firstPose && null != secondPose)
            {
              var positionA = firstPose.JointPositionsM[jointIndex];
              var positionB = secondPose.JointPositionsM[jointIndex];
              if (!NumericsExtensions.IsNaN(positionA) && !NumericsExtensions.IsNaN(positionB))
              {
                var cameraPosition = VectorConversions.ToNumericsVector3(Project.GetCameras()[poseIndex].Position);
                var cameraPosition1 = VectorConversions.ToNumericsVector3(Project.GetCameras()[poseSequenceIndex].Position);

                var direction = Vector3.Normalize(positionA - cameraPosition);
                var direction1 = Vector3.Normalize(positionB - cameraPosition1);
                // Weight is the absolute cosine of the angle between the two camera rays, so it is
                // near 1 when the rays are almost parallel. Position is the triangulated point and
                // Midpoint is the plain average of the two views' positions.
                var directionCovariancePath = new KinematicState()
                {
                  Weight = Math.Abs(Vector3.Dot(direction, direction1)),
                  Damping = firstPose.JointConfidences[jointIndex],
                  SecondDamping = secondPose.JointConfidences[jointIndex],
                  Position = ComputeSkewPoint(cameraPosition, direction, cameraPosition1, direction1),
                  Midpoint = 0.5f * (modifiedMultiviewKeypoint3DPoses[poseIndex].JointPositionsM[jointIndex] + modifiedMultiviewKeypoint3DPoses[poseSequenceIndex].JointPositionsM[jointIndex])
                };
                totalWeightedPositionsPath.Add(directionCovariancePath);
              }
            }
          }
        }
        // The confidence stored with a consensus result is the mean of the pairs' average
        // confidences.
        if (AverageConsensusJoint(totalWeightedPositionsPath, out var referencePoint, out float avgConfidence))
        {
          // If the consensus point is exactly equal to some view's own position, it is not used,
          // and the joint stays invalid with zero confidence.
          if (!modifiedMultiviewKeypoint3DPoses.Any(q => q != null && q.JointPositionsM[jointIndex] == referencePoint))
          {
            previousAveragePose.JointPositionsM[jointIndex] = referencePoint;
            previousAveragePose.JointConfidences[jointIndex] = avgConfidence;
          }
        }
        else
        {
          // When there is no consensus, the first view in index order that has confidence 0.5 or
          // more is used as it is. If no view has that, the joint stays invalid.
          for (int poseIndex = 0; poseIndex < modifiedMultiviewKeypoint3DPoses.Length; poseIndex++)
          {
            var modifiedMultiviewKeypoint3DPose = modifiedMultiviewKeypoint3DPoses[poseIndex];
            if (null != modifiedMultiviewKeypoint3DPose && 0.5f <= modifiedMultiviewKeypoint3DPose.JointConfidences[jointIndex])
            {
              previousAveragePose.JointPositionsM[jointIndex] = modifiedMultiviewKeypoint3DPose.JointPositionsM[jointIndex];
              previousAveragePose.JointConfidences[jointIndex] = modifiedMultiviewKeypoint3DPose.JointConfidences[jointIndex];
              break;
            }
          }
        }
      }

      if (previousAveragePose.JointPositionsM.Where(q => q != default).Count() <= 10)
      {
        previousAveragePose = null;
      }
    }

    return previousAveragePose;
  }

  /// <summary>
  /// Runs the one-side search for the left foot and then the right foot on the same pose object,
  /// and returns that object.
  /// </summary>
  private PoseData3 ResolveAnkles(PoseData3[] modifiedMultiviewKeypoint3DPoses, PoseData3 previousAveragePose, bool transformToCamera, out bool hasLeftFootGround, out bool hasRightFootGround)
  {
    ResolveAnkles(modifiedMultiviewKeypoint3DPoses, previousAveragePose, true, transformToCamera, out hasLeftFootGround);
    ResolveAnkles(modifiedMultiviewKeypoint3DPoses, previousAveragePose, false, transformToCamera, out hasRightFootGround);
    return previousAveragePose;
  }

  /// <summary>
  /// Finds the view in which this foot points most strongly back toward its own camera. If that
  /// score is below -0.8, that view's big-toe and small-toe positions are written into averagePose
  /// and hasFootGround is set.
  /// </summary>
  private void ResolveAnkles(PoseData3[] poses, PoseData3 averagePose, bool isLeft, bool transformToCamera, out bool hasFootGround)
  {
    int bestMatchIndex = -1;
    float minDeviation = Single.MaxValue;
    int ankleIndex = isLeft ? brideRo.PoseModel.BodyNvar34.JointIndicies.LeftAnkle : brideRo.PoseModel.BodyNvar34.JointIndicies.RightAnkle;
    int bigToeIndex = isLeft ? brideRo.PoseModel.BodyNvar34.JointIndicies.LeftBigToe : brideRo.PoseModel.BodyNvar34.JointIndicies.RightBigToe;
    int smallToeIndex = isLeft ? brideRo.PoseModel.BodyNvar34.JointIndicies.LeftSmallToe : brideRo.PoseModel.BodyNvar34.JointIndicies.RightSmallToe;
    for (int poseIndex = 0; poseIndex < poses.Length; poseIndex++)
    {
      if (null != poses[poseIndex])
      {
        var toeDirection = FindToeMidpoint(poses[poseIndex].JointPositionsM[ankleIndex], poses[poseIndex].JointPositionsM[bigToeIndex], poses[poseIndex].JointPositionsM[smallToeIndex], out var toeMidpoint);
        if (toeDirection.HasValue)
        {
          // This projects the vector from the camera to the toe midpoint onto the unit vector from
          // ankle to toes. For example, with the camera at the origin, toes at (0,0,3) and the
          // foot pointing along (0,0,-1), the score is -3, so the foot points toward the camera.
          var deviation = Vector3.Dot(toeMidpoint - VectorConversions.ToNumericsVector3(Project.GetCameras()[poseIndex].Position), GeometryExtensions.Normalized(toeDirection.Value));
          if (deviation < minDeviation)
          {
            minDeviation = deviation;
            bestMatchIndex = poseIndex;
          }
        }
      }
    }
    if (bestMatchIndex >= 0 && minDeviation < -0.8f)
    {
      hasFootGround = true;
      // Both toe positions are copied from the chosen view as they are, so one of them can still
      // be invalid if FindToeMidpoint used only the other.
      var position = poses[bestMatchIndex].JointPositionsM[bigToeIndex];
      var position1 = poses[bestMatchIndex].JointPositionsM[smallToeIndex];
      if (transformToCamera)
      {
        position = TransformPoint(Project.GetCameras()[bestMatchIndex], position);
        position1 = TransformPoint(Project.GetCameras()[bestMatchIndex], position1);
      }
      averagePose.JointPositionsM[bigToeIndex] = position;
      averagePose.JointPositionsM[smallToeIndex] = position1;
      return;
    }
    hasFootGround = false;
  }

  /// <summary>
  /// Returns the vector from the ankle to the toe point, which is not normalized, and gives that
  /// toe point as an out value. The toe point is the mean of both toes, or whichever single toe is
  /// valid. Returns null when the ankle is invalid or both toes are invalid.
  /// </summary>
  private Vector3? FindToeMidpoint(Vector3 positionAnkle, Vector3 positionBigToe, Vector3 positionSmallToe, out Vector3 toeMidpoint)
  {
    toeMidpoint = NumericsExtensions.InvalidVector3;
    if (NumericsExtensions.IsNaN(positionAnkle))
      return null;

    if (!NumericsExtensions.IsNaN(positionBigToe))
    {
      if (!NumericsExtensions.IsNaN(positionSmallToe))
      {
        toeMidpoint = 0.5f * (positionSmallToe + positionBigToe);
      }
      else
      {
        toeMidpoint = positionBigToe;
      }
    }
    else if (!NumericsExtensions.IsNaN(positionSmallToe))
    {
      toeMidpoint = positionSmallToe;
    }
    else
    {
      return null;
    }

    return toeMidpoint - positionAnkle;
  }

  /// <summary>
  /// If any pair of rays is wide enough (weight below 0.7), it averages the triangulated points of
  /// only those wide pairs where both confidences are at least 0.5. Otherwise all rays are nearly
  /// parallel, and it averages the midpoints of the confident pairs. If none of those are
  /// confident, it averages every midpoint. It returns false only when nothing was averaged, for
  /// example with no candidates, or with wide pairs but none that are confident.
  /// </summary>
  private bool AverageConsensusJoint(List<KinematicState> candidates, out Vector3 position, out float confidence)
  {
    position = Vector3.Zero;
    confidence = 0f;
    int count = 0;
    if (candidates.Any(q => q.Weight < 0.7f))
    {
      foreach (var candidate in candidates)
      {
        // For example, with candidates of weight 0.3 (confidences 0.9 and 0.8) and 0.95, only the
        // first is used, giving its triangulated point and a confidence of 0.85.
        if (!(Math.Abs(candidate.Weight) < 0.7f))
          continue;
        if (candidate.Damping >= 0.5f && candidate.SecondDamping >= 0.5f)
        {
          confidence += (candidate.Damping + candidate.SecondDamping) / 2f;
          position += candidate.Position;
          count++;
        }
      }
    }
    else
    {
      foreach (var candidate in candidates)
      {
        if (candidate.Damping >= 0.5f && candidate.SecondDamping >= 0.5f)
        {
          confidence += (candidate.Damping + candidate.SecondDamping) / 2f;
          position += candidate.Midpoint;
          count++;
        }
      }
      if (count == 0)
      {
        foreach (var candidate in candidates)
        {
          confidence += (candidate.Damping + candidate.SecondDamping) / 2f;
          position += candidate.Midpoint;
          count++;
        }
      }
    }
    if (count > 0)
    {
      position /= count;
      confidence /= count;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Returns the midpoint of the shortest segment between the line through directionOriginPosition
  /// along direction and the line through directionDeltaPosition along direction1. MergeViews only
  /// averages this point for pairs whose rays are far from parallel.
  /// </summary>
  private Vector3 ComputeSkewPoint(Vector3 directionOriginPosition, Vector3 direction, Vector3 directionDeltaPosition, Vector3 direction1)
  {
    // Unit vector perpendicular to both lines, which is the direction of the shortest segment
    // between them.
    var cross1 = Vector3.Normalize(Vector3.Cross(direction1, direction));
    var p0p1 = directionDeltaPosition - directionOriginPosition;
    var directionP0 = Vector3.Dot(p0p1, direction) * direction;
    // What is left of the offset between the two origins after removing its parts along the first
    // line and along the common perpendicular. Moving along the second line by just this amount
    // brings it level with the first line.
    var directionProjectionPlane = p0p1 - directionP0 - Vector3.Dot(p0p1, cross1) * cross1;
    // Steps back along the second line to its closest point to the first line. The step length is
    // the remaining offset divided by the cosine between the second line and that offset.
    var computedDepth = directionDeltaPosition - direction1 * directionProjectionPlane.Length() / Vector3.Dot(direction1, Vector3.Normalize(directionProjectionPlane));
    var cross3net = cross1 * Vector3.Dot(p0p1, cross1);
    // Moves half the signed gap along the common perpendicular, from the closest point on the
    // second line toward the first line.
    var deviation = computedDepth - cross3net * 0.5f;
    return deviation;
  }

  /// <summary>
  /// Disposes the pose tracker and clears it. The trackingJob field is cleared after PassCompleted
  /// is taken off both its tick and completion callbacks, so it must be cleared in that order.
  /// </summary>
  private void ReleaseResources()
  {
    this.poseTracker?.Dispose();
    this.poseTracker = null;
    if (null != trackingJob)
    {
      trackingJob.RemoveTicked(PassCompleted);
      trackingJob.RemoveCompleted(PassCompleted);
      trackingJob = null;
    }
  }
}
