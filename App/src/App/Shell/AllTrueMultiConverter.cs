/*
 * Multi-binding converter that yields true only when every bound value equals the boxed boolean
 * true; a null values array yields null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using App.Shell;
namespace App.Shell
{
public sealed class AllTrueMultiConverter : IMultiValueConverter
{
	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		if (values != null)
		{
			return values.All(IsTrue);
		}
		return null;
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}

	private static bool IsTrue(object value)
	{
		// Null, strings and other non-bool values count as false.
		return object.Equals(value, true);
	}
}
}
