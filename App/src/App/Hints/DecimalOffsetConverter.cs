/*
 * A WPF value converter that shifts a numeric bound value up by a decimal offset on the way to the
 * target, and subtracts the same offset on the way back so a round trip is undone. The offset is
 * the Offset property, unless the binding parameter converts to a decimal, in which case the
 * parameter wins. Null passes through as null.
 */
using System;
using System.Windows.Data;

namespace App.Hints
{
    public sealed class DecimalOffsetConverter : IValueConverter
    {
        private decimal offset;

        public decimal Offset { get { return offset; } set { offset = value; } }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Please do not apply offset if the world coordinates are infinity.

            if (value == null)
                return null;

            // Convert.ToDecimal throws OverflowException on infinity, so these values go to the
            // target type unshifted.
            if (value is float && float.IsInfinity((float)value) || value is double && double.IsInfinity((double)value))
                return System.Convert.ChangeType(value, targetType);

            decimal temp = System.Convert.ToDecimal(value, culture);

            decimal overrideOffset = Offset;
            if (parameter != null)
            {
                // A parameter that cannot become a decimal is silently ignored and Offset applies;
                // it is parsed with the current culture, not the binding culture.
                try
                {
                    decimal param = System.Convert.ToDecimal(parameter);
                    overrideOffset = param;
                }
                catch
                {
                }
            }

            // With Offset 2 and no parameter, 10.5 becomes 12.5, which ChangeType then casts to
            // the target type.
            return System.Convert.ChangeType(temp + overrideOffset, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Please do not apply offset if the world coordinates are infinity.

            if (value == null)
                return null;

            if (value is float && float.IsInfinity((float)value) || value is double && double.IsInfinity((double)value))
                return System.Convert.ChangeType(value, targetType);

            // Subtracting the same offset undoes Convert, so 12.5 returns to 10.5.
            decimal temp = System.Convert.ToDecimal(value, culture);
            decimal overrideOffset = Offset;
            if (parameter != null)
            {
                try
                {
                    overrideOffset = System.Convert.ToDecimal(parameter);
                }
                catch
                {
                }
            }
            // The binding parameter, when it converts, replaces the default Offset as in Convert.
            return System.Convert.ChangeType(temp - overrideOffset, targetType);;
        }
    }
}
