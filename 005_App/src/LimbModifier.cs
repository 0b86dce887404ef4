/// <summary>
/// The CPU side of PoseSampler's collision threshold.
/// </summary>
internal static class LimbModifier
{
    /// <summary>
    /// A collision value at or below the threshold counts as no collision.
    /// </summary>
    public static double ApplyThreshold(float value, double threshold)
    {
        return value > threshold ? value : 0d;
    }
}
