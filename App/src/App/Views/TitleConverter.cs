using System;
using System.Globalization;
using System.Windows.Data;
namespace App.Views
{
	public sealed partial class TitleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			object item = value;
			if (item == null)
			{
				return null;
			}
			return ((TitledItem)item).Title;
		}
	}
}
