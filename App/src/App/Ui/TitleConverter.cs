using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Xml.Schema;

namespace App.Ui
{
    /// <summary>
    /// Converts an item to its title.
    /// </summary>
    public sealed class TitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null item passes through as a null title.
            if (value == null)
                return null;
            // Any non-null value must be of this type, or the cast throws.
            return ((dje_q6TEFPHT7TNDRB9NSZJ4K5KK9TRKRA9QG4GTDKB6PMWAC3PHD96RZFLC6FSKXZMWE4HYQ5ZT5MEFKC_ejd)value).Title;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter works one way only.
            throw new NotSupportedException();
        }
    }

}
