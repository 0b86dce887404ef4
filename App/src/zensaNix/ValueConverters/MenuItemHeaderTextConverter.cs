/*
 * Escapes underscores so a menu header shows them as text and does not treat them as access-key
 * markers.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace zensaNix.ValueConverters
{
	public class MenuItemHeaderTextConverter : IValueConverter
	{

		public object Convert(object value,Type targetType,object parameter,CultureInfo culture)
		{
			var headerText = value as string;
			if (headerText == null) return null;
			// Each underscore is doubled, which makes it a literal underscore, so "a_b" becomes
			// "a__b". A value that is not a string gives null.
			return headerText.Replace("_", "__");
		}

		public object ConvertBack(object value,Type targetType,object parameter,CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
