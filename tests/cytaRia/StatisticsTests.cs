using cytaRia;
using Xunit;

namespace Tests.cytaRia
{
    public class StatisticalValueTests
    {
        [Fact]
        public void Accumulator_GivesMeanPopulationDeviationAndRange()
        {
            var accumulator = new StatisticalValueAccumulator();
            Assert.Equal(default(StatisticalValue), accumulator.CurrentValue);
            accumulator.AddMeasurement(-2);
            accumulator.AddMeasurement(-4);
            Assert.Equal(new StatisticalValue(-3, 1, -4, -2), accumulator.CurrentValue);

            accumulator.Reset();
            accumulator.AddMeasurement(5);
            Assert.Equal(new StatisticalValue(5, 0, 5, 5), accumulator.CurrentValue);
        }

        [Fact]
        public void ThresholdOperators_NeedAverageMinAndMaxOnTheSameSide()
        {
            var value = new StatisticalValue(5, 2, 2, 8);
            Assert.False(value >= 5);
            Assert.False(value < 5);
            Assert.True(value > 1.5);
            Assert.True(value <= 8);
            Assert.False(value < 8);
        }
    }

    public class SmoothVelocityCalculatorTests
    {
        [Fact]
        public void RegisterValue_StartsWithTheRawRate_ThenBlendsAcrossTheWindow()
        {
            var calculator = new SmoothVelocityCalculator(0.25, 2);
            calculator.RegisterValue(10, 0);
            Assert.False(calculator.IsWarmedUp);
            calculator.RegisterValue(20, 2);
            Assert.True(calculator.IsWarmedUp);
            Assert.Equal(5, calculator.SmoothVelocity);
            // (40 - 10) / 4 = 7.5 against the oldest point, blended: 0.75 * 5 + 0.25 * 7.5.
            calculator.RegisterValue(40, 4);
            Assert.Equal(5.625, calculator.SmoothVelocity);
        }

        [Fact]
        public void RegisterValue_IgnoresARepeatedTimestamp()
        {
            var calculator = new SmoothVelocityCalculator(0.5, 3);
            calculator.RegisterValue(1, 1);
            calculator.RegisterValue(9, 1);
            Assert.False(calculator.IsWarmedUp);
            Assert.Equal(0, calculator.SmoothVelocity);
        }
    }
}
