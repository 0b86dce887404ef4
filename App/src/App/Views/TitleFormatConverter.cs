using System;
using System.Globalization;
using System.Windows.Data;
namespace App.Views
{
	public sealed partial class TitleFormatConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			EulerOrder order = value as EulerOrder;
			if (order == null)
			{
				return null;
			}
			return order.ToIndexString() + ResourceStrings4.GetString(-194572428) + order.ToString() + ResourceStrings4.GetString(-194572404);
		}
	}
}
