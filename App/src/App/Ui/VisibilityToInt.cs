/*
 * WPF binding converters: one maps a bool to 1 or 0 and back, the other reports whether every
 * bound value is true.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;

namespace App.Ui
{
    public sealed class VisibilityToInt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int v = 0;
            // The cast throws for null or any non-bool value.
            if ((bool)value)
                v = 1;
            return v;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool v = false;
            // Any nonzero value maps to true, so 2 gives true.
            if ((int)value != 0)
                v = true;
            return v;
        }
    }

    public sealed class AllTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
            {
                return null;
            }

            // Only a boxed true matches, so null or a non-bool value gives false. An empty array
            // gives true.
            return values.All(value => object.Equals(value, true));
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way, so binding back to the sources throws.
            throw new NotSupportedException();
        }
    }
}
