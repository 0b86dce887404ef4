/*
 * Records how a metric was produced, with Description text per choice, and smooths sample series
 * over nearby points.
 */
using System.Linq;
using System.ComponentModel;
using SharpDX;

namespace SkeletonData
{
    public enum MetricOrigin
    {
        [Description("Manual with less details")]
        ManualRough,

        [Description("Manual with more details")]
        ManualDetailed,

        [Description("Generated from skin")]
        SkinBased
    };
}

public sealed class BinomialSmoother : SmoothingBase
{
    protected override Vector3 Smooth(int i, Vector3[] val)
    {
        // Weights 1, 4, 6, 4, 1 over 16 sum to one; i must lie from 2 to length minus 3.
        Vector3 result = 0.0625f * val[i - 2] + 0.25f * val[i - 1] + 0.375f * val[i] + 0.25f * val[i + 1] + 0.0625f * val[i + 2];
        return result;
    }

    protected override Quaternion Smooth(int i, Quaternion q, Vector3[] manipPoints)
    {
        // Weights -1, -5, 5, 1 over 16 on points i-2 to i+1 feed vpn, whose result multiplies q.
        Quaternion result = q * SmoothingBase.vpn(0.0625f * (-manipPoints[i - 2] - 5f * manipPoints[i - 1] + 5f * manipPoints[i] + manipPoints[i + 1]));
        return result;
    }
}
