/*
 * Converts a bool to an int for WPF bindings, false giving 1 and true giving 0, and converts back
 * by treating 0 as true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Views
{
	public sealed class BoolInverseConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value ? 1 : 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (int)value == 0;
		}
	}
}
