using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
namespace App.Views
{
	internal sealed class ProportionalValueConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (System.Linq.Enumerable.Contains(values, DependencyProperty.UnsetValue))
			{
				return System.Convert.ChangeType(0, targetType);
			}
			int part = (int)values[0];
			int total = (int)values[1];
			double length = System.Convert.ToDouble(values[2]);
			return System.Convert.ChangeType(total > 0 ? (length * part / total) : 0.0, targetType);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
