/*
 * Converts a length in meters into one display string that combines the metric value with feet,
 * inches and a fraction of an inch. The conversion is one-way only. Null maps to null, and any
 * other value must be a boxed float, or the cast throws.
 */
namespace ActorSetupWizard
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public sealed class LengthToFeetInchesConverter : IValueConverter
    {
        /// <summary>
        /// The index is the number of leftover fractional steps. The array length sets the step
        /// size, and the empty first entry means whole inches show no fraction.
        /// </summary>
        private static readonly string[] fractions = new string[] { "", ResourceStrings4.GetString(-1721327880), ResourceStrings4.GetString(-1721328000), ResourceStrings4.GetString(-1721327992) };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            string str = FormatLength((float)value);
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static string FormatLength(float meters)
        {
            string str = string.Format(ResourceStrings4.GetString(-1721327984), meters);
            int num = fractions.Length;
            // With four entries the step is 0.00635 m. For 1.0 m, 157.48 rounds to 157 steps,
            // which is 3 ft (144 steps), 3 in (12 steps) and a remainder of 1, so fractions[1] is
            // used.
            float num2 = 0.0254f / num;
            int num3 = (int)Math.Round((double)(meters / num2));
            int num4 = num3 / (12 * num);
            num3 -= num4 * (12 * num);
            int num5 = num3 / num;
            num3 -= num5 * num;
            string str2 = fractions[num3];
            string str3 = string.Format(ResourceStrings4.GetString(-1721327961), num4, num5, str2);
            return string.Format(ResourceStrings4.GetString(-1721327938), str, str3);
        }
    }
}
