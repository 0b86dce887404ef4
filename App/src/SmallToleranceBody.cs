/// <summary>
/// Keeps base viewport options, then shrinks both position steps to 0.0001.
/// </summary>
sealed class SmallToleranceBody : LeftLegConstraint
{
    protected override void ApplyOptions(CharacterViewport a)
    {
        base.ApplyOptions(a);
        PositionStep = 0.0001f;
        LegPositionStep = 0.0001f;
    }
}
