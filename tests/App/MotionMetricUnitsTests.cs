using System;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Metric channels are brought from base units into their metric's unit, and unit ratios hold
    /// only within one metric.
    /// </summary>
    public class MotionMetricUnitsTests
    {
        [Fact]
        public void EulerAngleChannelIsScaledFromRadiansToDegrees()
        {
            var channel = new BoneChannel("Hip", new BoneMetric(BoneMetric.BoneMetricType.EulerAngle), 10, 11);
            channel[0][0] = (float)Math.PI;
            channel[2][1] = 1f;

            UnitConversion.NormalizeGrid(channel);

            Assert.Equal(180f, channel.GetValue(0, 10), 3);
            Assert.Equal(57.29578f, channel.GetValue(2, 11), 3);
        }

        [Fact]
        public void RatioBetweenUnitsOfOneMetric()
        {
            Assert.Equal(1f / 57.29578f, UnitConversion.ConversionRatio(0f, MeasurementUnit.DegreeUnit, MeasurementUnit.RadianUnit), 6);
            Assert.Throws<ArgumentException>(() => UnitConversion.ConversionRatio(0f, MeasurementUnit.MeterUnit, MeasurementUnit.DegreeUnit));
        }
    }
}
