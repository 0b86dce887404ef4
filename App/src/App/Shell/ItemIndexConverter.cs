/*
 * Maps an item to its position in es.All, and a position back to its item; null passes through
 * unchanged in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using App.Shell;
namespace App.Shell
{
public sealed class ItemIndexConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value != null)
		{
			return es.All.IndexOf((es)value);
		}
		return null;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value != null)
		{
			return es.All[(int)value];
		}
		return null;
	}
}
}
