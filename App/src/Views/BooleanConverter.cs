/*
 * Maps a bool binding value to one of two configurable objects and back, so XAML can show
 * TrueValue or FalseValue in place of the flag.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Views
{
    [ValueConversion(typeof(bool), typeof(object))]
    public sealed class BooleanConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source yields null; a non-null value that is not a bool fails at the unboxing
            // cast.
            return value == null ? null : ((bool)value ? this.TrueValue : this.FalseValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Uses object.Equals, so a value matching neither yields a null bool?; if both
            // properties are equal, true wins.
            return Equals(value, this.TrueValue) ? true : Equals(value, this.FalseValue) ? false : (bool?)null;
        }
    }
}
