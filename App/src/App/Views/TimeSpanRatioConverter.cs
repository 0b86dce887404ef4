using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace App.Views {
    internal sealed class TimeSpanRatioConverter : IMultiValueConverter {
        public object Convert(object?[] values, Type targetType, object? parameter, System.Globalization.CultureInfo culture) {
            // While any binding is unresolved the result is zero of the target type rather than an
            // invalid cast below.
            if (values.Contains(DependencyProperty.UnsetValue)) {
                return System.Convert.ChangeType(0, targetType);
            }
            var timeSpan = (TimeSpan)values[0];
            var timeSpan2 = (TimeSpan)values[1];
            var num = System.Convert.ToDouble(values[2]);
            // Scales the third value by elapsed over total time; 30 s of 120 s with 400 gives 100.
            // A zero or negative total yields 0.
            return System.Convert.ChangeType(timeSpan2.TotalSeconds > 0.0 ? (num * (timeSpan.TotalSeconds / timeSpan2.TotalSeconds)) : 0.0, targetType);
        }

        public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
