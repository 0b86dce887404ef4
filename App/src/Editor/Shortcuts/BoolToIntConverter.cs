/*
 * Maps bool to int for WPF bindings, true to 1 and false to 0; converting back treats any nonzero
 * int, such as 5, as true.
 */
namespace Editor.Shortcuts {
    
    public sealed class BoolToIntConverter : System.Windows.Data.IValueConverter {
        
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The unboxing cast throws if value is null or not a boxed bool.
            return ((bool)(value)) ? 1 : 0;
        }
        
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return ((int)(value)) != 0;
        }
    }
}
