using velveMex;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using zalleLixSkeletonModels;
using zensaNix;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows.Controls;

/// <summary>
/// Refines camera placement by adding five offsets per camera after the skeleton parameters in the
/// sample vector.
/// </summary>
public sealed class CameraPoseOptimizer : PoseSolverBase
{
    /// <summary>
    /// Snapshot taken in ApplyOptions; FillSample always offsets from these originals, never from
    /// previously adjusted cameras.
    /// </summary>
    protected List<Camera> Cameras;//copy of cameras before optimization

    SharpDX.Vector3 positionStep = new SharpDX.Vector3(0.1f, 0.1f, 0.1f);
    float angleStep = 0.5f;

    public override int GetMaxIterations()
    {
        return 200;
    }

    public override int GetOutputCount()
    {
        // Ten outputs per feature, e.g. 20 constraints and 4 cameras give 40 features and 400
        // outputs.
        return GetFeatureCount() * 10;
    }

    public override int GetFeatureCount()
    {
        // Five per camera: altitude, azimuth, and X, Y, Z position, matching the read order in
        // FillSample.
        return Solver.GetConstraintCount() + 5 * Cameras.Count;
    }

    protected override void ApplyOptions(CharacterViewport sb)
    {
        sb.CostFunctionOptions.__n36f0ff8e76c79de524971992(true);

        Cameras = new List<Camera>();
        for (int i = 0; i < sb.Cameras.Count; i++)
            Cameras.Add(sb.Cameras[i].Clone());

        var c = setup.slp();
        // The fitted skeleton starts from a T-pose with both arms lowered, not from the tracked
        // pose.
        SetArmsDownPose(c);

        Solver = new CharacterPoseApplier(c, setup.slq(), 0, 0, 0);
        Solver.AddJointConstraint(c.LThigh, 0, 0, 5, sb.JointLimitsType);
        Solver.AddJointConstraint(c.RThigh, 0, 0, 5, sb.JointLimitsType);
    }

    public override void FillSample(double[] a, PoseStore Result)
    {
        base.FillSample(a, Result);

        Result.Cameras = new List<Camera>();
        // Camera offsets start right after the solver's own parameters; the length of a must be at
        // least this plus 5 per camera.
        int k = Solver.GetConstraintCount();
        for (int i = 0; i < Cameras.Count; i++)
        {
            Result.Cameras.Add(Cameras[i].Clone());

            var pos = Cameras[i].Position;
            // Each unit of a[k] moves the angle by angleStep, e.g. a value of 2 adds 1 to the
            // altitude.
            var alt = Cameras[i].Altitude + (float)a[k] * angleStep; k++;
            var az = Cameras[i].Azimuth + (float)a[k] * angleStep; k++;
            // Position moves 0.1 per unit on each axis, e.g. a[k] = -3 shifts X by -0.3.
            pos.X = pos.X + (float)a[k] * positionStep.X; k++;
            pos.Y = pos.Y + (float)a[k] * positionStep.Y; k++;
            pos.Z = pos.Z + (float)a[k] * positionStep.Z; k++;
            // The clone made above is overwritten with the offset pose, so the other camera
            // settings come from the snapshot.
            Result.Cameras[i].Set(pos, alt, az);
        }
    }

    protected override double EvaluateCost(double[] a)
    {
        return 0;
    }

    void SetArmsDownPose(Character3D c)
    {
        // rotate model into TPose
        var p = c.TPose.Clone();
        p.Translation = c.CurrentPose.Translation;
        c.CurrentPose = p;

        var e = new evveTix.EulerAngles.EulerAngles123(c.LShoulder.PoseRotation);
        // Lowers each shoulder by 90 degrees about its first Euler axis so the arms hang down.
        e.RXDegrees -= 90;
        c.LShoulder.PoseRotation = e.ToQuaternion();
        e = new evveTix.EulerAngles.EulerAngles123(c.RShoulder.PoseRotation);
        e.RXDegrees -= 90;
        c.RShoulder.PoseRotation = e.ToQuaternion();
    }
}
