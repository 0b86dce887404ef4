/*
 * Range check for bound text input: a parse failure and an out-of-range number each return an
 * invalid result carrying a message.
 */
namespace zensaNix.Controls
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;

    /// <summary>
    /// Validates that a string holds a double value within the range [Min, Max].
    /// An empty string is treated as 0.
    /// </summary>
    public class DoubleRangeValidationRule : ValidationRule
    {
        public DoubleRangeValidationRule() { }

        public double Min { get; set; }
        public double Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var d = 0.0;

            try
            {
                if (((string)value).Length > 0)
                {
                    // Parsing ignores the cultureInfo argument and uses invariant rules, so "2.5"
                    // reads as 2.5 in any locale.
                    d = double.Parse((string)value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            // Both bounds are inclusive: with Min 0 and Max 10, "10" passes and "10.5" fails;
            // unset bounds are both 0.
            if ((d < Min) || (d > Max))
            {
                return new ValidationResult(false, "Values must be in range: " + Min + " - " + Max + ".");
            }

            return new ValidationResult(true, null);
        }
    }
}
