/*
 * Converts a bool to 1 or 0 for WPF bindings, and converts back by treating any nonzero int as
 * true.
 */
using System;
using System.Windows.Data;

namespace ActorWardrobe
{
    public sealed class BoolToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value != 0;
        }
    }
}
