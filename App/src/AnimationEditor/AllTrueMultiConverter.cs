/*
 * WPF multi-binding converter that yields true only when every bound value is the boxed boolean
 * true; converting back is not supported.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows;
using Microsoft.Win32;

namespace AnimationEditor
{
    public sealed class AllTrueMultiConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return null;
            
            // object.Equals compares values, so any null, false or non-bool entry makes the result
            // false, while an empty array yields true.
            bool result = values.All((val) => object.Equals(val, true));
                   
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
