/*
 * A two-way converter that shifts numbers by a fixed Additive. It goes through decimal and then
 * converts to the target type.
 */
using System.Windows.Data;
using System;
using System.Globalization;

namespace zensaNix.ValueConverters
{
	public class AddingNumberConverter:IValueConverter
	{
		public decimal Additive { get; set; }
        public AddingNumberConverter() {
            Additive = 0;
        }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) return null;
            // Decimal cannot hold an infinity, so infinite float and double values skip the
            // arithmetic and are converted as they are.
            if (value is float && float.IsInfinity((float)value)) return System.Convert.ChangeType(value, targetType);
            if (value is double && double.IsInfinity((double)value)) return System.Convert.ChangeType(value, targetType);
			var val = System.Convert.ToDecimal(value, culture);
            // For example, with Additive 1 the double 2.5 becomes the decimal 3.5, and ChangeType
            // then converts it to targetType, such as double or string.
            return System.Convert.ChangeType(val + Additive, targetType);
        }

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) return null;
            if (value is float && float.IsInfinity((float)value)) return System.Convert.ChangeType(value, targetType);
            if (value is double && double.IsInfinity((double)value)) return System.Convert.ChangeType(value, targetType);
            var val = System.Convert.ToDecimal(value, culture);
            // This subtracts the same Additive, so a value run through Convert and then
            // ConvertBack comes back as it started.
            return System.Convert.ChangeType(val - Additive, targetType);
        }
	}
}
