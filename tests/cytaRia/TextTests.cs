using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using cytaRia;
using Xunit;

namespace Tests.cytaRia
{
    public class EMailValidatorTests
    {
        [Theory]
        [InlineData("john.doe@mail.example.com", true)]
        [InlineData("\"john doe\"@example.com", true)]
        [InlineData("john..doe@example.com", false)]
        [InlineData(".john@example.com", false)]
        [InlineData("john.@example.com", false)]
        [InlineData("@example.com", false)]
        [InlineData("john@example", false)]
        [InlineData("john@example.c0m", false)]
        public void IsValid_ChecksLocalPartAndDomain(string email, bool expected)
        {
            Assert.Equal(expected, EMailValidator.IsValid(email));
        }

        [Fact]
        public void IsRoleBased_MatchesTheRolePrefixIgnoringCase_AndRejectsEmptyInput()
        {
            Assert.True(EMailValidator.IsRoleBased("Sales@example.com"));
            Assert.False(EMailValidator.IsRoleBased("salesman@example.com"));
            Assert.Throws<ArgumentNullException>(() => EMailValidator.IsValid(""));
            Assert.Throws<ArgumentNullException>(() => EMailValidator.IsRoleBased(null));
        }
    }

    public class CommandLineHelperTests
    {
        [Fact]
        public void SplitOfJoin_GivesTheArgumentsBack()
        {
            var args = new[] { "a b", "say \"hi\"", "c", "x\"y" };
            string line = CommandLineHelper.Join(args);
            Assert.Equal("\"a b\" \"say \"\"hi\"\"\" c \"x\"\"y\"", line);
            Assert.Equal(args, CommandLineHelper.Split(line));
        }

        [Fact]
        public void Split_KeepsTheRemainderAsWritten_AndDropsEmptyArguments()
        {
            Assert.Equal(new[] { @"C:\Program Files\x.exe", "-p  \"q r\" " }, CommandLineHelper.Split("\"C:\\Program Files\\x.exe\"   -p  \"q r\" ", 2));
            Assert.Equal(new[] { "a", "b" }, CommandLineHelper.Split(" a  \"\" b "));
            Assert.Equal(new[] { " a b" }, CommandLineHelper.Split(" a b", 1));
            Assert.Null(CommandLineHelper.Split(null));
        }

        [Theory]
        [InlineData("ab\"c")]
        [InlineData("\"ab\"c")]
        [InlineData("a \"bc")]
        public void Split_RejectsMisplacedQuotes(string line)
        {
            Assert.Throws<FormatException>(() => CommandLineHelper.Split(line));
        }
    }

    public class FormatterTests
    {
        [Fact]
        public void Formatter_RoundsNumbersTimesAndSizesForDisplay()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("1234", Formatter.ToFixedPointWithSignificantDigits(1234.4, 3));
                Assert.Equal("0.0123", Formatter.ToFixedPointWithSignificantDigits(0.012345, 3));
                Assert.Equal("-12.3", Formatter.ToFixedPointWithSignificantDigits(-12.345, 3));
                Assert.Equal("0.0", Formatter.ToFixedPointWithSignificantDigits(0, 3));

                Assert.Equal("1 second", Formatter.RoundTimeSpan(TimeSpan.FromSeconds(0.7)));
                Assert.Equal("3 minutes 20 seconds", Formatter.RoundTimeSpan(TimeSpan.FromSeconds(200.7)));
                Assert.Equal("3 hours 36 minutes", Formatter.RoundTimeSpan(TimeSpan.FromHours(3.6)));
                Assert.Equal("8 hours", Formatter.RoundTimeSpan(TimeSpan.FromHours(7.6)));
                Assert.Equal("1 day 12 hours", Formatter.RoundTimeSpan(TimeSpan.FromHours(36)));
                Assert.Equal("6 days", Formatter.RoundTimeSpan(TimeSpan.FromDays(6.4)));

                Assert.Equal("1 byte", Formatter.RoundByteLength(1));
                Assert.Equal("1.5 KB", Formatter.RoundByteLength(1536, true));
                Assert.Equal("488 kilobytes", Formatter.RoundByteLength(500000));
                Assert.Equal("2.5 MB", Formatter.RoundByteLength(5L * 512 * 1024, true));
                Assert.Equal("3.0 GB", Formatter.RoundByteLength(3L * 1024 * 1024 * 1024, true));
                Assert.Equal("12 GB", Formatter.RoundByteLength(12L * 1024 * 1024 * 1024, true));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Formatter_PluralizesAndSplitsWords()
        {
            Assert.Equal("boxes", Formatter.ToPluralIfNeeded(2, "box"));
            Assert.Equal("cities", Formatter.ToPluralIfNeeded(0, "city"));
            Assert.Equal("days", Formatter.ToPluralIfNeeded(5, "day"));
            Assert.Equal("mice", Formatter.ToPluralIfNeeded(3, "mouse", "mice"));
            Assert.Equal("mouse", Formatter.ToPluralIfNeeded(1, "mouse", "mice"));
            Assert.Equal(new[] { "foo", "Bar" }, Formatter.SplitPascalCase("fooBar"));
            Assert.Equal(new[] { "I", "O", "Error" }, Formatter.SplitPascalCase("IOError"));
            Assert.Empty(Formatter.SplitPascalCase(""));
        }
    }

    public class EnumExtensionsTests
    {
        enum Quality
        {
            [Description("Best quality")] High,
            Low
        }

        [Fact]
        public void Description_RoundTripsThroughTheEnum()
        {
            Assert.Equal("Best quality", Quality.High.GetDescription());
            Assert.Equal("Low", Quality.Low.GetDescription());
            Assert.Equal(Quality.High, "Best quality".GetValueFromDescription<Quality>());
            Assert.Equal(Quality.Low, "Low".GetValueFromDescription<Quality>());
            Assert.Throws<ArgumentException>(() => "High".GetValueFromDescription<Quality>());
            Assert.Throws<InvalidOperationException>(() => "1".GetValueFromDescription<int>());
        }
    }
}
