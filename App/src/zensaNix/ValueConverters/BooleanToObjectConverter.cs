/*
 * Maps a boolean to one of two configurable objects, and maps those objects back to a boolean.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace zensaNix.ValueConverters
{
	[ValueConversion(typeof(bool), typeof(object))]
	public class BooleanToObjectConverter : IValueConverter
	{
		public object TrueValue { get; set;}
		public object FalseValue { get; set; }

		public object Convert(object value,Type targetType,object parameter,CultureInfo culture)
		{
			if (value == null) return null;
			// A null value gives null, false gives FalseValue, and true gives TrueValue.
			if ((bool)value == false) return FalseValue;
			return TrueValue;
		}

		public object ConvertBack(object value,Type targetType,object parameter,CultureInfo culture)
		{
			// TrueValue is checked first, so when both values are equal the result is true. A
			// value matching neither gives a null bool.
			return object.Equals(value, TrueValue) ? true :
				object.Equals(value, FalseValue) ? false :
				(bool?)null;
		}
	}
}
