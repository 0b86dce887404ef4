/*
 * Tunes the camera parameters of a motion project against the summed squared reprojection error of
 * its calibration frames. Initialize wires together the project, the chosen camera indices, a
 * ReprojectionAnalyzer and a CameraSolver, then clones the starting cameras, zeroes the parameters
 * and counts usable observations. Subclasses map parameters to cameras through ApplyParameters,
 * and Optimize applies them and retriangulates. AccumulateErrors scores each candidate camera set
 * by writing it into the project, so the project keeps the last set scored.
 */
using System;
using cytaRia;
using evveTix.MotionCapture.Calibration;
using evveTix.Optics;

internal abstract class CalibrationOptimizerBase : ParameterizedModel, IDisposable
{
    protected CalibrationOptimizerBase()
    {
    }

    /// <summary>
    /// Ten outputs per feature; for example, 6 features give 60. The solver is sized with this
    /// count, and AccumulateErrors loops over it.
    /// </summary>
    public override int GetOutputCount()
    {
        return this.GetFeatureCount() * 10;
    }

    public override bool IsTrained()
    {
        return false;
    }

    protected abstract void ApplyParameters(double[] learningRate);

    public void Dispose()
    {
        DisposableHelper.SafeDispose(this.solver);
        this.solver = null;
    }

    /// <summary>
    /// Any solver from an earlier Initialize is disposed first. Only content[0] is used. The
    /// parameter vector has one zero for each feature.
    /// </summary>
    protected void Initialize(MotionProject data, SharpDX.Toolkit.Content.ContentManager[] content, int[] cams)
    {
        this.cameraIndices = cams;
        this.calibration = data;
        this.errorCalc = new ReprojectionAnalyzer(data, cams);
        DisposableHelper.SafeDispose(this.solver);
        this.solver = new CameraSolver(content[0], data, this.GetOutputCount(), this.cameraIndices);
        this.LoadCameras();
        this.SetParameters(new double[this.GetFeatureCount()]);
        this.CountValidObservations();
    }

    /// <summary>
    /// Cloned, so later writes of candidate cameras into the project leave these copies unchanged.
    /// </summary>
    protected void LoadCameras()
    {
        this.cameras = new Camera[this.cameraIndices.Length];
        for (int i = 0; i < this.cameraIndices.Length; i++)
        {
            this.cameras[i] = this.calibration.GetCameras()[this.cameraIndices[i]].Clone();
        }
    }

    public virtual void ResetState()
    {
        if (this.solver != null)
        {
            this.solver.StartBatches();
        }
        this.CountValidObservations();
    }

    /// <summary>
    /// A frame qualifies when it has 2D positions and marker 0 has a valid 3D position and is an
    /// inlier. Each selected camera that sees the marker adds one. Example: 3 qualifying frames,
    /// each seen by 2 of 3 cameras, give 6.
    /// </summary>
    protected virtual void CountValidObservations()
    {
        this.validObservationCount = 0;
        for (int i = this.calibration.RegionOfInterest.BeginFrame; i <= this.calibration.RegionOfInterest.EndFrame; i++)
        {
            CalibrationFrame calibrationFrame = this.calibration.GetCalibrationFrames()[i];
            if (calibrationFrame.MarkerPositions2D != null && calibrationFrame.MarkerPosition3DValid[0] && calibrationFrame.IsInlier[0])
            {
                for (int j = 0; j < this.cameraIndices.Length; j++)
                {
                    if (!this.calibration.GetCalibrationFrames()[i].IsOccluded(this.cameraIndices[j], 0))
                    {
                        this.validObservationCount++;
                    }
                }
            }
        }
    }

    public virtual void Optimize()
    {
        this.ApplyParameters(this.GetParameters());
        this.errorCalc.TriangulateFrames();
    }

    protected void RunSolver(Camera[][] jacobianCameras, double[] jacobian)
    {
        this.solver.AssignCameras(jacobianCameras);
        this.solver.CollectResults(jacobian);
    }

    /// <summary>
    /// jacobianCameras[i][j] is candidate i for selected camera j. Each total is added to
    /// jacobian[i], not assigned.
    /// </summary>
    protected void AccumulateErrors(Camera[][] jacobianCameras, double[] jacobian)
    {
        for (int i = 0; i < this.GetOutputCount(); i++)
        {
            for (int j = 0; j < this.cameraIndices.Length; j++)
            {
                this.calibration.GetCameras()[this.cameraIndices[j]] = jacobianCameras[i][j];
            }
            jacobian[i] += this.ComputeTotalError();
        }
    }

    /// <summary>
    /// Retriangulates first, because the cameras have just changed. Uses the same frame filter as
    /// CountValidObservations.
    /// </summary>
    private double ComputeTotalError()
    {
        this.errorCalc.TriangulateFrames();
        double num = 0d;
        for (int i = this.calibration.RegionOfInterest.BeginFrame; i <= this.calibration.RegionOfInterest.EndFrame; i++)
        {
            CalibrationFrame calibrationFrame = this.calibration.GetCalibrationFrames()[i];
            if (calibrationFrame.MarkerPositions2D != null && calibrationFrame.MarkerPosition3DValid[0] && calibrationFrame.IsInlier[0])
            {
                num += this.ComputeFrameError(i);
            }
        }
        return num;
    }

    /// <summary>
    /// Sums squared marker-0 errors over the cameras that see the marker in this frame.
    /// </summary>
    private double ComputeFrameError(int frame)
    {
        double num = 0d;
        for (int i = 0; i < this.cameraIndices.Length; i++)
        {
            if (!this.calibration.GetCalibrationFrames()[frame].IsOccluded(this.cameraIndices[i], 0))
            {
                double num2 = ReprojectionAnalyzer.ReprojectionErrorOf(frame, this.calibration, this.cameraIndices[i], 0);
                num += num2 * num2;
            }
        }
        return num;
    }

    protected int[] cameraIndices;

    protected MotionProject calibration;

    protected ReprojectionAnalyzer errorCalc;

    protected CameraSolver solver;

    protected Camera[] cameras;

    protected float confidenceHigh = 0.9f;

    protected float confidenceLow = 0.9f;

    protected int validObservationCount;
}
