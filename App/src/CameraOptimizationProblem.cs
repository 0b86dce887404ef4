/*
 * Sets up a pose solver whose sample vector holds the solver's own constraint slots followed by
 * three position offsets for each camera after the first, and turns such a vector into moved
 * copies of the viewport's cameras. ApplyOptions must run first, because it is the only place the
 * camera list is filled, and both GetFeatureCount and FillSample read that list.
 */
using System.Collections.Generic;

public sealed class CameraOptimizationProblem : PoseSolverBase
{
    private List<evveTix.Optics.Camera> cameras;
    /// <summary>
    /// A feature value of 2.5 in an X slot moves the camera 0.25 along X.
    /// </summary>
    private SharpDX.Vector3 positionStep = new SharpDX.Vector3(0.1f, 0.1f, 0.1f);

    public override int GetMaxIterations()
    {
        return 200;
    }

    public override int GetOutputCount()
    {
        return GetFeatureCount() * 10;
    }

    public override int GetFeatureCount()
    {
        // With 3 cameras and 2 solver constraints this gives 2 + 3 * 2 = 8 features, and
        // GetOutputCount then returns 80.
        return Solver.GetConstraintCount() + 3 * (cameras.Count - 1);
    }

    protected override void ApplyOptions(CharacterViewport x)
    {
        x.CostFunctionOptions.AllowAccuracyChanges(true);
        cameras = new List<evveTix.Optics.Camera>();
        int i;
        for (i = 0; i < x.Cameras.Count; i++)
        {
            cameras.Add(x.Cameras[i].Clone());
        }
        evveTix.CharacterAnimation.Character3D c = CharacterFactory.DefaultModel();
        Solver = new CharacterPoseApplier(c, CharacterFactory.ClassificationTree(), 0d, 0d, 0d);
        Solver.AddJointConstraint(c.LThigh, 0f, 5f, 0f, x.JointLimitsType);
        Solver.AddJointConstraint(c.RThigh, 0f, 5f, 0f, x.JointLimitsType);
    }

    public override void FillSample(double[] f, PoseStore r)
    {
        base.FillSample(f, r);
        r.Cameras = new List<evveTix.Optics.Camera>();
        // Camera offsets start right after the solver's constraint slots, which base.FillSample
        // handles.
        int i = Solver.GetConstraintCount();
        for (int c = 0; c < cameras.Count; c++)
        {
            r.Cameras.Add(cameras[c].Clone());
        }

        // Starts at 1, so camera 0 stays exactly as cloned, and the slots are read as X, Y, Z for
        // each camera in list order.
        for (int c = 1; c < cameras.Count; c++)
        {
            SharpDX.Vector3 pos = cameras[c].Position;
            float oldAlt = cameras[c].Altitude, oldAzi = cameras[c].Azimuth;
            pos.X += (float)f[i] * positionStep.X;
            i++;
            pos.Y += (float)f[i] * positionStep.Y;
            i++;
            pos.Z += (float)f[i] * positionStep.Z;
            i++;
            // Altitude and azimuth come from the stored camera, so only the position changes.
            r.Cameras[c].Set(pos, oldAlt, oldAzi);
        }
    }

    protected override double EvaluateCost(double[] individual)
    {
        return 0d;
    }
}
