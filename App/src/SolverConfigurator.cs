public sealed class SolverConfigurator : PoseSolverBase
{
    /// <summary>
    /// Chooses Gauss-Newton for the cost function, then builds a fresh solver whose shoulder and
    /// forearm constraints all use the viewport's joint limit type.
    /// </summary>
    protected override void ApplyOptions(CharacterViewport gizmoWindow)
    {
        gizmoWindow.CostFunctionOptions.__na8f3c8505cc3bb089e4b11bd(CostFunctionKind.GaussNewton);
        gizmoWindow.CostFunctionOptions.__n36f0ff8e76c79de524971992(true);
        gizmoWindow.CostFunctionOptions.__n1e29a79014f2e06f3a6aceb7(true);
        gizmoWindow.CostFunctionOptions.__ne980b626835fd15884f2e759(false);
        evveTix.CharacterAnimation.Character3D character = CharacterFactory.slp();
        Solver = new CharacterPoseApplier(character, CharacterFactory.slq(), 0.0, 0.0, 0.0);
        // Shoulders are limited on the first axis value and forearms on the second, with 5 for the
        // limited value and 0 for the rest.
        Solver.AddJointConstraint(character.LShoulder, 5f, 0f, 0f, gizmoWindow.JointLimitsType);
        Solver.AddJointConstraint(character.RShoulder, 5f, 0f, 0f, gizmoWindow.JointLimitsType);
        Solver.AddJointConstraint(character.LForearm, 0f, 5f, 0f, gizmoWindow.JointLimitsType);
        Solver.AddJointConstraint(character.RForearm, 0f, 5f, 0f, gizmoWindow.JointLimitsType);
    }
}
