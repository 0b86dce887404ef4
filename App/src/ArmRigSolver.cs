/// <summary>
/// Sets up a pose solve for the character returned by setup.slp(). It first passes
/// CostFunctionKind.Weighted, true, false and false to four CostFunctionOptions calls. It then
/// builds a CharacterPoseApplier over that character and setup.slq(), using 0.01 for all three
/// numeric settings. Last, it adds seven joint constraints, each using the viewport's
/// JointLimitsType.
/// </summary>
public sealed class ArmRigSolver : PoseSolverBase
{
    /// <inheritdoc/>
    protected override void ApplyOptions(CharacterViewport budWorkflow)
    {
        budWorkflow.CostFunctionOptions.__na8f3c8505cc3bb089e4b11bd(CostFunctionKind.Weighted);
        budWorkflow.CostFunctionOptions.__n36f0ff8e76c79de524971992(true);
        budWorkflow.CostFunctionOptions.__n1e29a79014f2e06f3a6aceb7(false);
        budWorkflow.CostFunctionOptions.__ne980b626835fd15884f2e759(false);

        var budCharacter = this.setup.slp();

        // The applier has to exist before the AddJointConstraint calls below, since each of them
        // is made on this.Solver.
        this.Solver = new CharacterPoseApplier(budCharacter, this.setup.slq(), 0.01, 0.01, 0.01);

        // The root only gets 0.1 on its second value. The shoulders get 15 on all three values,
        // the forearms 15 on the second only, and the thighs 5 on the second only.
        this.Solver.AddJointConstraint(budCharacter.Root, 0, 0.1f, 0, budWorkflow.JointLimitsType);
        this.Solver.AddJointConstraint(budCharacter.LShoulder, 15, 15, 15, budWorkflow.JointLimitsType);
        this.Solver.AddJointConstraint(budCharacter.RShoulder, 15, 15, 15, budWorkflow.JointLimitsType);
        this.Solver.AddJointConstraint(budCharacter.LForearm, 0, 15, 0, budWorkflow.JointLimitsType);
        this.Solver.AddJointConstraint(budCharacter.RForearm, 0, 15, 0, budWorkflow.JointLimitsType);
        this.Solver.AddJointConstraint(budCharacter.LThigh, 0, 5, 0, budWorkflow.JointLimitsType);
        this.Solver.AddJointConstraint(budCharacter.RThigh, 0, 5, 0, budWorkflow.JointLimitsType);
    }
}
