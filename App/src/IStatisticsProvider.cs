/*
 * StatisticalValue for position, velocity and acceleration, plus integer counts, bit depth and a
 * histogram.
 */
using cytaRia;

public interface IStatisticsProvider
{
    StatisticalValue GetPositionStats();
    StatisticalValue GetVelocityStats();
    StatisticalValue GetAccelerationStats();
    int GetFrameWidth();
    int GetMissingCount();
    int GetOutlierCount();
    int GetBitDepth();
    int[] GetHistogram();
}
