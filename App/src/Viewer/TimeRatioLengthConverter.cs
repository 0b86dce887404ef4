/*
 * Scales a bound length by the ratio of two time spans, for a one-way multi-binding.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
namespace Viewer
{
    sealed class TimeRatioLengthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan opsTs = (TimeSpan)values[0];
            TimeSpan mcTs = (TimeSpan)values[1];

            if (values[2] != DependencyProperty.UnsetValue)
            {
                double secondsOfLength = System.Convert.ToDouble(values[2]);
                // The length is multiplied by the first span over the second, so 10 with 30s and
                // 60s gives 5; a non-positive second span yields 0 instead of dividing by zero.
                double value = mcTs.TotalSeconds > 0d ? secondsOfLength * (opsTs.TotalSeconds / mcTs.TotalSeconds) : 0d;

                return System.Convert.ChangeType(value, targetType);
            }
            else return 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
