using System;

namespace cytaRia
{
    public class EnumToBoolConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Checked exactly when the bound value equals the parameter; a null parameter throws
            // here.
            return parameter.Equals(value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return parameter;
        }
    }
}
