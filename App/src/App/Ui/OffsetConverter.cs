/*
 * Shifts a numeric binding value by a decimal offset: Convert adds it and ConvertBack subtracts
 * it, so a value survives a round trip. The offset is the Offset property unless a numeric
 * converter parameter replaces it, and each result is converted to the binding's target type.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Ui
{
    public sealed class OffsetConverter : IValueConverter
    {
        /// <summary>
        /// Starts at zero, so with no setting or parameter, values pass through with only type
        /// conversion.
        /// </summary>
        private decimal offset;

        public decimal Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Infinite floats and doubles skip the arithmetic, since decimal cannot hold infinity
            // and ToDecimal would throw OverflowException.
            if ((value is float && float.IsInfinity((float)value)) || (value is double && double.IsInfinity((double)value)))
            {
                return System.Convert.ChangeType(value, targetType);
            }
            // String values are parsed with the binding culture.
            decimal number = System.Convert.ToDecimal(value, culture);
            decimal appliedOffset = Offset;
            if (parameter != null)
            {
                try
                {
                    // A converter parameter overrides Offset in both directions, parsed with
                    // the current culture. If it does not parse, Offset is used.
                    appliedOffset = System.Convert.ToDecimal(parameter);
                }
                catch
                {
                }
            }
            // ChangeType turns the decimal sum into the target type; for an int target a sum of
            // 2.5 becomes 2, since decimal-to-int conversion rounds half to even.
            return System.Convert.ChangeType(number + appliedOffset, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            if ((value is float && float.IsInfinity((float)value)) || (value is double && double.IsInfinity((double)value)))
            {
                return System.Convert.ChangeType(value, targetType);
            }
            decimal number = System.Convert.ToDecimal(value, culture);
            decimal appliedOffset = Offset;
            if (parameter != null)
            {
                try
                {
                    appliedOffset = System.Convert.ToDecimal(parameter);
                }
                catch
                {
                }
            }
            // Subtracts the applied offset, e.g. Offset 1: 5 shows as 6, and 6 converts back to 5.
            return System.Convert.ChangeType(number - appliedOffset, targetType);
        }
    }
}
