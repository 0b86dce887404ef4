internal class LeftLegConstraint : SkeletonSolverBase
{
    protected override void ApplyOptions(CharacterViewport currentProfile)
    {
        // Base options are applied before the left-leg pieces so the solver setup they rely on is
        // already in place.
        base.ApplyOptions(currentProfile);

        if (options.wxa)
            Solver.qil(setup.slp().LFoot, 0.1f, 0f, 0f, currentProfile.JointLimitsType);

        Segments.Add(setup.slp().LeftLeg);

        // Bone targets are computed last, after the left leg is added to Segments, so it is
        // included.
        ComputeBoneTargets(currentProfile.JointLimitsType);
    }
}
