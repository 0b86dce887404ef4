/// <summary>
/// Matches one PoseData3 against candidate poses under a float threshold, producing solver input.
/// </summary>
internal interface IPoseMatcher
{
    CharacterPoseBuilder.SolverInput MatchPose(brideRo.PoseData3 pose, brideRo.PoseData3[] candidates, float threshold);
}
