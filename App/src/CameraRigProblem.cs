using System;
using evveTix.Optics;
using SharpDX;

/// <summary>
/// The depth-camera rig as a model for the old marker calibration (ExportJob): the parameters
/// move every camera but the first from the pose it had when the problem was made, and a
/// candidate's loss is the mean distance between the world positions that two cameras give one
/// inlier marker (CalibrationResult's error). The coarse pass moves X, Z and yaw; the thorough
/// pass also Y, pitch and roll, in smaller steps.
/// </summary>
internal sealed class CameraRigProblem : ParameterizedModel
{
    private readonly MotionProject project;

    private readonly bool thorough;

    private readonly Camera[] initialCameras;

    public CameraRigProblem(MotionProject project, bool thorough)
    {
        this.project = project;
        this.thorough = thorough;
        initialCameras = new Camera[project.GetCameras().Count];
        for (int i = 0; i < initialCameras.Length; i++)
        {
            initialCameras[i] = project.GetCameras()[i].Clone();
        }
        SetParameters(new double[GetFeatureCount()]);
    }

    public override int GetFeatureCount()
    {
        return (thorough ? 6 : 3) * (initialCameras.Length - 1);
    }

    public override int GetOutputCount()
    {
        return Math.Max(64, GetFeatureCount() * 10);
    }

    public override bool IsTrained()
    {
        return false;
    }

    public override double[] Evaluate(EvaluationContext context, double[][] inputs)
    {
        double[] losses = new double[GetOutputCount()];
        for (int i = 0; i < losses.Length; i++)
        {
            Camera[] candidate = new Camera[initialCameras.Length];
            for (int iCamera = 0; iCamera < candidate.Length; iCamera++)
            {
                candidate[iCamera] = initialCameras[iCamera].Clone();
            }
            ApplyParameters(inputs[i], candidate);
            losses[i] = CalibrationResult.CreateFromCameras(project, candidate).MeanError;
        }
        return losses;
    }

    /// <summary>
    /// Puts the project's cameras back at their initial poses moved by the current parameters.
    /// </summary>
    public void ResetToInitial()
    {
        for (int iCamera = 0; iCamera < initialCameras.Length; iCamera++)
        {
            project.GetCameras()[iCamera].Position = initialCameras[iCamera].Position;
            project.GetCameras()[iCamera].Rotation = initialCameras[iCamera].Rotation;
        }
        ApplyParameters(GetParameters(), project.GetCameras().ToArray());
    }

    private void ApplyParameters(double[] arguments, Camera[] cameras)
    {
        float positionStep = thorough ? 0.02f : 0.2f;
        float angleStep = thorough ? 0.02f : 0.2f;
        int argumentIndex = 0;
        for (int iCamera = 1; iCamera < cameras.Length; iCamera++)
        {
            Vector3 deltaPosition = new Vector3(
                (float)arguments[argumentIndex++] * positionStep,
                thorough ? (float)arguments[argumentIndex++] * positionStep : 0f,
                (float)arguments[argumentIndex++] * positionStep);
            Quaternion deltaRotation = Quaternion.RotationAxis(Vector3.UnitY, (float)arguments[argumentIndex++] * angleStep);
            if (thorough)
            {
                deltaRotation *= Quaternion.RotationAxis(Vector3.UnitX, (float)arguments[argumentIndex++] * angleStep);
                deltaRotation *= Quaternion.RotationAxis(Vector3.UnitZ, (float)arguments[argumentIndex++] * angleStep);
            }
            deltaRotation.Normalize();
            cameras[iCamera].Position = initialCameras[iCamera].Position + deltaPosition;
            cameras[iCamera].Rotation = deltaRotation * initialCameras[iCamera].Rotation;
        }
    }
}
