/// <summary>
/// Sets fixed jitter, asymmetry, bend-correction and stiffness defaults, then lets the base class
/// apply its own; the instance starts marked unmodified.
/// </summary>
public sealed class DefaultTuning : ConfigBase
{
    public DefaultTuning() : base()
    {
        isModified = false;
    }

    protected override void ApplyDefaults(CharacterViewport viewport)
    {
        horizontalJitterCoef = 0.001f;
        verticalJitterCoef = 0.25f;

        asymmetryFactor = 0.25f;
        bendCorrectionFactor = 0.25f;
        stiffnessFactor = 0.25f;

        base.ApplyDefaults(viewport);
    }
}
