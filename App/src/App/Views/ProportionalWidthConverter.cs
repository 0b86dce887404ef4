/*
 * Scales the third bound value by the ratio of the first two, as y * x / m, and converts the
 * result to the target type. For example, x = 3, m = 4 and y = 200 gives 150. An unset input or m
 * <= 0 yields 0. The conversion is one-way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace App.Views {
    internal sealed class ProportionalWidthConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            if(values.Contains(DependencyProperty.UnsetValue)) {
                return System.Convert.ChangeType(0, targetType);
            }

            // The first two values must be boxed ints, or the casts throw.
            var x = (int) values[0];
            var m = (int) values[1];
            var y = System.Convert.ToDouble(values[2]);

            var result = m > 0 ? (y * x / m) : 0;
            return System.Convert.ChangeType(result, targetType);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
