/// <summary>
/// After the base options are applied, adds the character's right arm as a solver segment and
/// computes bone targets from the viewport's joint-limits type.
/// </summary>
internal class ArmJointSetup : SkeletonSolverBase
{
    protected override void ApplyOptions(CharacterViewport viewport)
    {
        base.ApplyOptions(viewport);

        Segments.Add(Solver.GetCharacter().RightArm);
        this.ComputeBoneTargets(viewport.JointLimitsType);
    }
}
