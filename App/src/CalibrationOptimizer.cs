/*
 * Refines the poses of a multi-camera rig by exposing camera offsets as a parameter vector that an
 * external optimizer can vary. The constructor clones every camera as a fixed baseline. Each
 * parameter set becomes offsets from that baseline for every camera after the first, and those
 * offsets are written into the rig's own cameras. The moved cameras are cloned per candidate, so
 * Evaluate can score all candidates in one call. The score sums the mismatch between blobs seen by
 * each camera pair once they are moved into world space. ApplyCorrectionToFrames then rescales the
 * stored blobs from the baseline fields of view to the current ones.
 */
using System;
using evveTix.MotionCapture.Calibration;
using evveTix.Optics;
using Quaternion = SharpDX.Quaternion;
using Vector3 = SharpDX.Vector3;

internal sealed class CalibrationOptimizer : ParameterizedModel
{
    /// <summary>
    /// The rig being calibrated; its cameras are overwritten each time a parameter set is applied.
    /// </summary>
    protected MotionProject sourceRig;

    /// <summary>
    /// Baseline clones taken in the constructor; offsets are always measured from these, and the
    /// shown code never moves them.
    /// </summary>
    protected Camera[] cameras;

    /// <summary>
    /// Chooses fine mode (six small offsets per camera, corner-based error) over coarse mode (three
    /// larger offsets, center-and-normal error).
    /// </summary>
    private readonly bool _adjustRotation;

    public CalibrationOptimizer(MotionProject calibration, bool adjustRotation)
    {
        sourceRig = calibration;
        _adjustRotation = adjustRotation;
        cameras = new Camera[calibration.GetCameras().Count];
        for (int i = 0; i < cameras.Length; i++)
        {
            cameras[i] = calibration.GetCameras()[i].Clone();
        }
        // All-zero parameters mean every camera sits at its baseline pose.
        SetParameters(new double[GetFeatureCount()]);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override int GetFeatureCount()
    {
        // Camera 0 is the fixed reference and gets no parameters; for example, four cameras in
        // fine mode give 6 × 3 = 18 parameters.
        int coordCount = _adjustRotation ? 6 : 3;
        return coordCount * (sourceRig.GetCameras().Count - 1);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override int GetOutputCount()
    {
        // Number of candidate parameter sets Evaluate scores per call: ten per parameter but at
        // least 64. For example, three cameras in coarse mode give 6 parameters, hence 60, hence
        // 64.
        return System.Math.Max(64, GetFeatureCount() * 10);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override bool IsTrained()
    {
        return false;
    }

    public void ApplyCurrentParameters()
    {
        ApplyParameters(GetParameters());
    }

    /// <summary>
    /// Rewrites stored blobs in place for every frame in the inclusive region of interest, mapping
    /// each blob from its baseline camera to the current rig camera; null frames, blob sets and
    /// per-camera arrays are skipped.
    /// </summary>
    public void ApplyCorrectionToFrames()
    {
        for (int iFrame = sourceRig.RegionOfInterest.BeginFrame;
             iFrame <= sourceRig.RegionOfInterest.EndFrame; ++iFrame)
        {
            CalibrationFrame frame = sourceRig.GetCalibrationFrames()[iFrame];
            if (frame != null)
            {
                if (frame.DetectedBlobs != null)
                {
                    for (int iCamera = 0; iCamera < sourceRig.GetCameras().Count; iCamera++)
                    {
                        BlobFinder.BlobEllipse[] dots = frame.DetectedBlobs[iCamera];
                        if (dots != null)
                        {
                            for (int iDot = 0; iDot < dots.Length; iDot++)
                            {
                                dots[iDot] = ConvertDot(cameras[iCamera], sourceRig.GetCameras()[iCamera],
                                                        dots[iDot]);
                            }
                        }
                    }
                }
            }
        }
    }

    public override double[] Evaluate(EvaluationContext context, double[][] variablesList)
    {
        double[] returns = new double[GetOutputCount()];
        // Each candidate needs its own clones because the rig's cameras are reused for every
        // parameter set; after the loop the rig holds the last set.
        Camera[][] camerasList = new Camera[GetOutputCount()][];
        for (int j = 0; j < GetOutputCount(); j++)
        {
            camerasList[j] = new Camera[sourceRig.GetCameras().Count];
            // variablesList needs at least GetOutputCount entries, each GetFeatureCount long.
            ApplyParameters(variablesList[j]);
            for (int i = 0; i < sourceRig.GetCameras().Count; i++)
            {
                camerasList[j][i] = sourceRig.GetCameras()[i].Clone();
            }
        }

        EvaluateTracks(camerasList, returns);
        return returns;
    }

    protected void ApplyParameters(double[] arguments)
    {
        // The index carries across cameras, so the arguments form consecutive per-camera blocks
        // starting with camera 1.
        int argumentIndex = 0;
        for (int iCamera = 1; iCamera < sourceRig.GetCameras().Count; iCamera++)
        {
            sourceRig.GetCameras()[iCamera].Position = cameras[iCamera].Position;
            sourceRig.GetCameras()[iCamera].Rotation = cameras[iCamera].Rotation;
            ApplyParameters(ref argumentIndex, arguments, iCamera);
        }
    }

    private void ApplyParameters(ref int argumentIndex, double[] arguments, int iCamera)
    {
        // Parameters scale these limits: fine mode moves 0.5 and turns 0.2 degrees per unit,
        // coarse mode moves 5 and turns 3.5 degrees. For example, a coarse value of 0.4 shifts by
        // 2 or turns by 1.4 degrees.
        float positionDeltaRadiusInMm = _adjustRotation ? 0.5f : 5f;
        float rotationDeltaLimitInDegrees = _adjustRotation ? 0.2f : 3.5f;

        // Coarse mode reads only X and Z and leaves Y at zero, so its three values are X, Z and
        // the Y-axis angle; fine mode reads X, Y, Z, then angles about Y, X and Z.
        Vector3 deltaPosition = new Vector3(
            (float)arguments[argumentIndex++] * positionDeltaRadiusInMm,
            _adjustRotation ? (float)arguments[argumentIndex++] * positionDeltaRadiusInMm : 0,
            (float)arguments[argumentIndex++] * positionDeltaRadiusInMm);

        // Position and rotation are rebuilt from the baseline on every call, so repeated calls do
        // not accumulate.
        sourceRig.GetCameras()[iCamera].Position = cameras[iCamera].Position + deltaPosition;

        float deltaAngle = (float)arguments[argumentIndex++] * rotationDeltaLimitInDegrees;
        Quaternion deltaRotation = Quaternion.RotationAxis(Vector3.UnitY, deltaAngle * (float)(Math.PI / 180));
        if (_adjustRotation)
        {
            deltaAngle = (float)arguments[argumentIndex++] * rotationDeltaLimitInDegrees;
            deltaRotation *= Quaternion.RotationAxis(Vector3.UnitX, deltaAngle * (float)(Math.PI / 180));

            deltaAngle = (float)arguments[argumentIndex++] * rotationDeltaLimitInDegrees;
            deltaRotation *= Quaternion.RotationAxis(Vector3.UnitZ, deltaAngle * (float)(Math.PI / 180));
        }
        // The composed rotation is normalized, then multiplied onto the left of the baseline
        // rotation.
        deltaRotation.Normalize();
        sourceRig.GetCameras()[iCamera].Rotation = deltaRotation * cameras[iCamera].Rotation;
    }

    private void EvaluateTracks(Camera[][] arguments, double[] returns)
    {
        for (int iArgument = 0; iArgument < GetOutputCount(); iArgument++)
        {
            // Evaluate passes a freshly zeroed array, so each entry ends up holding exactly one
            // candidate's error.
            returns[iArgument] += EvaluateTracksError(arguments[iArgument]);
        }
    }

    private double EvaluateTracksError(Camera[] cameras)
    {
        double sqrError = 0;
        for (int iFrame = sourceRig.RegionOfInterest.BeginFrame;
             iFrame <= sourceRig.RegionOfInterest.EndFrame; ++iFrame)
        {
            CalibrationFrame frame = sourceRig.GetCalibrationFrames()[iFrame];
            // Only frames passing IsPartiallyVisible contribute; the region bounds are inclusive.
            if (CalibrationSummary.IsPartiallyVisible(frame))
            {
                sqrError += EvaluateTracksError(frame, cameras);
            }
        }
        return sqrError;
    }

    private double EvaluateTracksError(CalibrationFrame frame, Camera[] cameras)
    {
        double sqrError = 0;
        // Each unordered camera pair is scored once; every camera's blob and flag arrays must be
        // present for these frames.
        for (int iCamera = 0; iCamera < cameras.Length - 1; iCamera++)
        {
            for (int jCamera = iCamera + 1; jCamera < cameras.Length; jCamera++)
            {
                Camera cameraI = cameras[iCamera];
                Camera cameraJ = cameras[jCamera];

                BlobFinder.BlobEllipse[] dotsI = frame.DetectedBlobs[iCamera];
                bool[] isolatedI = frame.DetectedBlobFlags[iCamera];
                BlobFinder.BlobEllipse[] dotsJ = frame.DetectedBlobs[jCamera];
                bool[] isolatedJ = frame.DetectedBlobFlags[jCamera];

                for (int iDot = 0; iDot < dotsI.Length; iDot++)
                {
                    // Blobs whose flag is set are left out on both sides of the pair.
                    if (!isolatedI[iDot])
                    {
                        for (int jDot = 0; jDot < dotsJ.Length; jDot++)
                        {
                            if (!isolatedJ[jDot])
                            {
                                if (dotsJ.Length >= dotsI.Length && iDot <= jDot ||
                                    dotsJ.Length <= dotsI.Length && iDot >= jDot)
                                {
                                    sqrError += EvaluateTracksError(cameraI, dotsI[iDot], cameraJ, dotsJ[jDot]);
                                }
                            }
                        }
                    }
                }
            }
        }
        return sqrError;
    }

    private double EvaluateTracksError(Camera cameraI, BlobFinder.BlobEllipse dotI, Camera cameraJ, BlobFinder.BlobEllipse dotJ)
    {
        if (_adjustRotation)
        {
            // Compares world-space corners directly and again with U reversed (0↔2, 1↔3), then
            // keeps the smaller sum, so a blob whose U axis comes out flipped still matches.
            Vector3[] dotIcorners = Dot2Corners(cameraI, dotI);
            Vector3[] dotJcorners = Dot2Corners(cameraJ, dotJ);
            Vector3 dif;
            dif = dotIcorners[0] - dotJcorners[0];
            return Math.Min(
                dif.Length() +
                (dif = dotIcorners[1] - dotJcorners[1]).Length() +
                (dif = dotIcorners[2] - dotJcorners[2]).Length() +
                (dif = dotIcorners[3] - dotJcorners[3]).Length()
                ,
                (dif = dotIcorners[0] - dotJcorners[2]).Length() +
                (dif = dotIcorners[1] - dotJcorners[3]).Length() +
                (dif = dotIcorners[2] - dotJcorners[0]).Length() +
                (dif = dotIcorners[3] - dotJcorners[1]).Length()
            );
        }
        else
        {
            // World distance between the blob centers plus five times the angle between their
            // normals, in radians.
            Vector3 dir = Vector3dExtensions.ToVector3(dotI.Origin);
            Vector3 tangent = Vector3dExtensions.ToVector3(dotI.Normal);
            Vector3 posI = Vector3.Transform(dir, cameraI.Rotation) + cameraI.Position;
            tangent = Vector3.Transform(tangent, cameraI.Rotation);

            dir = Vector3dExtensions.ToVector3(dotJ.Origin);
            Vector3 universal = Vector3dExtensions.ToVector3(dotJ.Normal);
            Vector3 posJ = Vector3.Transform(dir, cameraJ.Rotation) + cameraJ.Position;
            universal = Vector3.Transform(universal, cameraJ.Rotation);

            // Clamping the cosine to [-1, 1] keeps Acos defined when rounding pushes it slightly
            // past the bounds.
            double directionError =
                Math.Abs(Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(tangent, universal)/
                                   (tangent.Length()*universal.Length())))));
            // Folds the angle into 0 to π/2 so opposite normals count as aligned; for example,
            // 170° becomes 10°, about 0.175 rad, which adds about 0.87.
            if (directionError > Math.PI/2)
            {
                directionError = Math.PI - directionError;
            }

            Vector3 posError = posI - posJ;
            return posError.Length() + (directionError)*5;
        }

    }

    private Vector3[] Dot2Corners(Camera cam, BlobFinder.BlobEllipse dot)
    {
        Vector3 center = Vector3dExtensions.ToVector3(dot.Origin);
        Vector3 axisOfLengthX = Vector3dExtensions.ToVector3(dot.AxisU);
        Vector3 axisOfLengthY = Vector3dExtensions.ToVector3(dot.AxisV);
        // Fixing the axis signs before the transform keeps the corner order independent of the
        // sign each axis arrives with.
        if (axisOfLengthX.X < 0) axisOfLengthX = -axisOfLengthX;
        if (axisOfLengthY.Y < 0) axisOfLengthY = -axisOfLengthY;

        center = Vector3.Transform(center, cam.Rotation) + cam.Position;
        axisOfLengthX = Vector3.Transform(axisOfLengthX, cam.Rotation);
        axisOfLengthX.Normalize();
        axisOfLengthY = Vector3.Transform(axisOfLengthY, cam.Rotation);
        axisOfLengthY.Normalize();

        Vector3[] corners = new Vector3[4];
        int corner = 0;
        // Corner order is (−U,−V), (−U,+V), (+U,−V), (+U,+V); the swapped matching in
        // EvaluateTracksError depends on it.
        for (int xCorners = -1; xCorners <= 1; xCorners += 2)
        {
            for (int yCorners = -1; yCorners <= 1; yCorners += 2)
            {
                corners[corner++] = center + xCorners*(float) dot.HalfSizeU*axisOfLengthX +
                                    yCorners*(float) dot.HalfSizeV*axisOfLengthY;
            }
        }
        return corners;
    }

    private BlobFinder.BlobEllipse ConvertDot(Camera oldCam, Camera newCam, BlobFinder.BlobEllipse dot)
    {
        zalleLixMath.Vector3d[] srcPositions = new zalleLixMath.Vector3d[4];
        // Corners here are ordered (−U,−V), (+U,−V), (−U,+V), (+U,+V), which differs from
        // Dot2Corners.
        srcPositions[0] = dot.Origin - dot.HalfSizeU * dot.AxisU - dot.HalfSizeV * dot.AxisV;
        srcPositions[1] = dot.Origin + dot.HalfSizeU * dot.AxisU - dot.HalfSizeV * dot.AxisV;
        srcPositions[2] = dot.Origin - dot.HalfSizeU * dot.AxisU + dot.HalfSizeV * dot.AxisV;
        srcPositions[3] = dot.Origin + dot.HalfSizeU * dot.AxisU + dot.HalfSizeV * dot.AxisV;
        zalleLixMath.Vector3d biasedCenter;
        // scale the corners by the ratio of the fields of view of the new and the old camera
        {
            // The tangent of half each field of view (degrees × π/360) gives the image-plane
            // extent, so the ratio rescales coordinates; for example, 62° over 60° gives tan 31° /
            // tan 30° ≈ 1.041.
            double fovRatioXSqrt = Math.Tan(newCam.HorizontalFieldOfViewInDegrees * Math.PI / 360) / Math.Tan(oldCam.HorizontalFieldOfViewInDegrees * Math.PI / 360);
            srcPositions[0].X *= fovRatioXSqrt;
            srcPositions[1].X *= fovRatioXSqrt;
            srcPositions[2].X *= fovRatioXSqrt;
            srcPositions[3].X *= fovRatioXSqrt;
            double fovRatioYSqrt = Math.Tan(newCam.VerticalFieldOfViewInDegrees * Math.PI / 360) / Math.Tan(oldCam.VerticalFieldOfViewInDegrees * Math.PI / 360);
            srcPositions[0].Y *= fovRatioYSqrt;
            srcPositions[1].Y *= fovRatioYSqrt;
            srcPositions[2].Y *= fovRatioYSqrt;
            srcPositions[3].Y *= fovRatioYSqrt;
            biasedCenter = (srcPositions[0] + srcPositions[1] + srcPositions[2] + srcPositions[3]) / 4.0;
        }
        //calculate new parameters of biased dot
        zalleLixMath.Vector3d biasedX = ((srcPositions[1] + srcPositions[3]) / 2.0 - biasedCenter);
        // The midpoint of the +U corners (1, 3) and of the +V corners (2, 3), each minus the
        // center, give the new half axes. Their lengths become the half sizes and their directions
        // become the axes; the W half size is copied unchanged.
        zalleLixMath.Vector3d biasedY = ((srcPositions[2] + srcPositions[3]) / 2.0 - biasedCenter);
        BlobFinder.BlobEllipse biasDot = new BlobFinder.BlobEllipse();
        biasDot.Origin = biasedCenter;
        biasDot.HalfSizeW = dot.HalfSizeW;
        biasDot.AxisU = biasedX.Normalize();
        biasDot.HalfSizeU = biasedX.Length;
        biasDot.AxisV = biasedY.Normalize();
        biasDot.HalfSizeV = biasedY.Length;
        biasDot.Normal = (biasedX * biasedY).Normalize();
        return biasDot;
    }
}
