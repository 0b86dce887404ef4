/*
 * Scales each side of NoScaleThickness by a numeric bound value; a null value yields the unscaled
 * thickness, and conversion is one-way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace dorvoVio.ValueConverters
{
	public class ScalingThicknessConverter : IValueConverter
	{
		public Thickness NoScaleThickness { get; set; }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null) return NoScaleThickness;
			// Example: a value of 1.5 with NoScaleThickness (2,4,2,4) gives (3,6,3,6).
			double v = System.Convert.ToDouble(value);
			return new Thickness(
					v * NoScaleThickness.Left,
					v * NoScaleThickness.Top,
					v * NoScaleThickness.Right,
					v * NoScaleThickness.Bottom);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
