/*
 * Turns a playback position into a proportional offset along a length for a multi-binding, whose
 * values are a position TimeSpan, a duration TimeSpan and a numeric length. The result is
 * converted to the binding's target type, and conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace App.Views
{
    internal sealed class TimeOffsetConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // While any binding is still unset, the converter returns 0.
            if (values.Contains(DependencyProperty.UnsetValue))
            {
                return System.Convert.ChangeType(0, targetType);
            }

            TimeSpan position = (TimeSpan)values[0];
            TimeSpan duration = (TimeSpan)values[1];
            double length = System.Convert.ToDouble(values[2]);
            // For example, position 30 s, duration 120 s and length 400 give 100. A zero duration
            // gives 0 instead of dividing.
            double offset = (duration.TotalSeconds > 0) ? (length * (position.TotalSeconds / duration.TotalSeconds)) : 0;
            return System.Convert.ChangeType(offset, targetType);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
