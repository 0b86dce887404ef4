/*
 * Sets up a torso pose solve for the selected character. It unlocks the cost function options and
 * resets the character to its T-pose, keeping the current translation and turning each shoulder by
 * 90° with opposite signs. It then builds a CharacterPoseApplier with root, shoulder and thigh
 * constraints; GetFeatureCount returns the number of those constraints. Every filled sample also
 * receives a clone of the selected appearance. Each applied pose is moved back to the T-pose
 * translation and root rotation, and every camera gets the same transform so the view stays
 * consistent.
 */
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using SharpDX;

public sealed class TorsoRigSolver : PoseSolverBase
{
    protected override void ApplyOptions(CharacterViewport budWorkflow)
    {
        budWorkflow.CostFunctionOptions.SetLocked(false);

        var budCharacter = this.setup.GetSelectedCharacter();
        // The start pose is prepared before the applier is created, so the applier receives the
        // character already in that pose.
        this.PrepareStartPose(budCharacter);

        this.Solver = new CharacterPoseApplier(budCharacter, this.setup.GetSelectedPose(), 0.01, 0.01, 0.01);

        this.Solver.AddJointConstraint(budCharacter.Root, 0, 1, 0, budWorkflow.JointLimitsType);
        this.Solver.AddJointConstraint(budCharacter.LShoulder, 0, 0, 5, budWorkflow.JointLimitsType);
        this.Solver.AddJointConstraint(budCharacter.RShoulder, 0, 0, 5, budWorkflow.JointLimitsType);
        this.Solver.AddJointConstraint(budCharacter.LThigh, 0, 5, 0, budWorkflow.JointLimitsType);
        this.Solver.AddJointConstraint(budCharacter.RThigh, 0, 5, 0, budWorkflow.JointLimitsType);
    }

    public override void FillSample(double[] budCode, PoseStore budResult)
    {
        base.FillSample(budCode, budResult);
        budResult.Appearance = this.setup.GetSelectedAppearance().Clone();
    }

    /// <inheritdoc />
    public override int GetFeatureCount()
    {
        return this.Solver.GetConstraintCount();
    }

    private void PrepareStartPose(Character3D budCharacter)
    {
        // The T-pose is cloned so the character's stored TPose stays unchanged; only the current
        // translation is carried over.
        Pose3D budPose = budCharacter.TPose.Clone();
        budPose.Translation = budCharacter.CurrentPose.Translation;
        budCharacter.CurrentPose = budPose;

        EulerAngles123 budAngles = new EulerAngles123(budCharacter.LShoulder.PoseRotation);
        // Subtracting −90 adds 90° to the left shoulder's X angle, while the right shoulder loses
        // 90°.
        budAngles.RXDegrees -= -90f;
        budCharacter.LShoulder.PoseRotation = budAngles.ToQuaternion();

        budAngles = new EulerAngles123(budCharacter.RShoulder.PoseRotation);
        budAngles.RXDegrees -= 90f;
        budCharacter.RShoulder.PoseRotation = budAngles.ToQuaternion();
    }

    public override void OnPoseApplied(Pose3D budPose)
    {
        // The root's rotation is found in the Rotations array at the index given by the root's
        // depth.
        Quaternion budInverse = Quaternion.Invert(budPose.Rotations[this.setup.GetSelectedCharacter().Root.GetDepth()]);
        Vector3 budOffset = budPose.Translation - this.setup.GetSelectedCharacter().TPose.Translation;

        // Each camera is shifted by −offset and then rotated by the inverse, the same transform
        // applied to the pose below. This keeps camera and character in the same relative
        // placement.
        for (int budIndex = 0; budIndex < this.setup.GetCameras().Count; budIndex++)
        {
            this.setup.GetCameras()[budIndex].Rotation = budInverse * this.setup.GetCameras()[budIndex].Rotation;
            this.setup.GetCameras()[budIndex].Position -= budOffset;
            this.setup.GetCameras()[budIndex].Position = Vector3.Transform(this.setup.GetCameras()[budIndex].Position, budInverse);
        }

        // Example: a translation of (1, 0, 2) with a T-pose at the origin gives an offset of (1,
        // 0, 2), so the translation becomes the origin. The root rotation becomes inverse ×
        // itself, which is identity for a unit quaternion.
        budPose.Translation -= budOffset;
        budPose.Rotations[this.setup.GetSelectedCharacter().Root.GetDepth()] = budInverse * budPose.Rotations[this.setup.GetSelectedCharacter().Root.GetDepth()];

        this.scene.View = this.scene.DefaultCamera.View;
        this.scene.DrawAndPresent();
    }
}
