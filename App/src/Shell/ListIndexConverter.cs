/*
 * Converts between a ListItemKind value and its position in ListItemKind.All for WPF bindings.
 * Null passes through unchanged in both directions, and ConvertBack expects an int index.
 */
namespace Shell {
    using dorvoVio;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public sealed class ListIndexConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) {
                return null;
            }
            return ListItemKind.All.IndexOf((ListItemKind)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                                  CultureInfo culture) {
            if (value == null) return value;
            return
            ListItemKind.All[(int)value];
        }
    }
}
