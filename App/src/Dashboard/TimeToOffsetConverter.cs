/*
 * Maps a time position to a proportional offset along a length for a multi-binding, converting one
 * way only.
 */
namespace Dashboard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    internal sealed class TimeToOffsetConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects, in order, current time, total duration and full length; fewer values or
            // non-TimeSpan first items throw.
            TimeSpan q = (TimeSpan) values[0];
            TimeSpan t = (TimeSpan) values[1];
            double u = System.Convert.ToDouble(values[2]);
            // Zero or negative duration gives 0 instead of dividing; 30 s of 120 s over length 400
            // gives 100.
            double w = (t.TotalSeconds > 0.0) ? (u * (q.TotalSeconds / t.TotalSeconds)) : 0.0;
            return System.Convert.ChangeType(w, targetType);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
