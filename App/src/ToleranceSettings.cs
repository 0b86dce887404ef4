/*
 * Sets both position steps after base.ApplyOptions, so these values override any set there.
 */
#pragma warning disable CS1591

internal sealed class ToleranceSettings : RightLegJointLimitsBehaviour
{
    protected override void ApplyOptions(CharacterViewport viewport)
    {
        base.ApplyOptions(viewport);
        this.PositionStep = 0.0001f;
        this.LegPositionStep = 0.0001f;
    }
}
