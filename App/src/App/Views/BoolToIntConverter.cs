/*
 * Converts a bool to 1 or 0 and any integer back to a bool, so a flag can drive an index-based
 * binding.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace App.Views
{
    public sealed class BoolToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isKinectDevice = (bool)value;
            return isKinectDevice ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = (int)value;
            // Any nonzero index maps back to true, so 2 gives true as well as 1.
            return index != 0;
        }

    }

}
