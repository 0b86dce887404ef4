/*
 * Extends the base option setup: it adds the qil call on the right foot only when options.wxa is
 * set, then registers the right leg segment before computing bone targets.
 */
using zensaNix;

internal class RightLegJointLimitsBehaviour : SkeletonSolverBase
{
    protected override void ApplyOptions(CharacterViewport pParam)
    {
        base.ApplyOptions(pParam);
        if (options.wxa)
            Solver.qil(setup.slp().RFoot, 0.1f, 0f, 0f, pParam.JointLimitsType);
        Segments.Add(setup.slp().RightLeg);
        ComputeBoneTargets(pParam.JointLimitsType);
    }
}
