/// <summary>
/// Which body parts the tracker follows. A plain value struct, like the TrackingOptions that holds
/// it: copies don't share state.
/// </summary>
public struct TrackingFlags
{
    public bool Torso;
    public bool Head;
    public bool LeftArm;
    public bool RightArm;
    public bool LeftLeg;
    public bool RightLeg;

    public TrackingFlags(bool all)
    {
        Torso = all;
        Head = all;
        LeftArm = all;
        RightArm = all;
        LeftLeg = all;
        RightLeg = all;
    }

    /// <summary>
    /// Tracking needs at least one body part.
    /// </summary>
    public bool IsValid()
    {
        return Torso || Head || LeftArm || RightArm || LeftLeg || RightLeg;
    }

    public bool IsAnyArmRotated() => LeftArm || RightArm;

    public bool IsAnyLegRotated() => LeftLeg || RightLeg;

    public bool AreBothArmsRotated() => LeftArm && RightArm;

    public bool AreBothLegsRotated() => LeftLeg && RightLeg;
}
