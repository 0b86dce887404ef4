/*
 * Maps a boolean binding source to one of two configurable objects, and maps those objects back to
 * a boolean; a null input, or a value matching neither object, gives null.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace AnimationEditor
{
    [ValueConversion(typeof (bool) , typeof (object))]
    public sealed class BoolToValueConverter : IValueConverter
    {
        object valueTrue;
        public object TrueValue { get { return valueTrue; } set { valueTrue = value; } }
        object valueFalse;
        public object FalseValue { get { return valueFalse; } set { valueFalse = value; } }
        public object Convert( object value, Type type, object parameter, CultureInfo culture ) {
            if ( value == null ) 
                return null;
            return (bool)value ? TrueValue : FalseValue;
        }
        public object ConvertBack( object value, Type type, object parameter, CultureInfo culture ) {
            // Because TrueValue is checked first with object.Equals, a value equal to both objects
            // converts back to true.
            if ( object.Equals( value , TrueValue ) )
                return true;
            else if ( object.Equals( value , FalseValue ) )
                return false;
            return null;
        }
    }
}
