/*
 * Turns several bound values into one boolean for a WPF multi-binding, true only when every value
 * is boxed true; converting back throws.
 */
using System;
using System.Linq;
using System.Windows.Data;
namespace App.Timeline
{
	public sealed partial class AllTrueMultiConverter : System.Windows.Data.IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object param, System.Globalization.CultureInfo culture)
		{
			if (values == null)
				return null;

			// Null, false or any non-bool value gives false, while an empty array gives true.
			return values.All(v => Equals(v, true));
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object param, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
