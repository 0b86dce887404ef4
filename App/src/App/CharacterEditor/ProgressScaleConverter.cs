/*
 * Scales a width by how far a position has progressed through a duration, for example to size a
 * progress indicator.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace App.CharacterEditor
{
    internal sealed class ProgressScaleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Any unset binding yields 0 converted to the target type.
            if (values.Contains(DependencyProperty.UnsetValue))
                return System.Convert.ChangeType(0, targetType);
            var position = (TimeSpan)values[0];
            var duration = (TimeSpan)values[1];
            var width = System.Convert.ToDouble(values[2]);

            // Values arrive as position, duration, then width; 30 s of 120 s at width 400 gives
            // 100, and a zero duration gives 0 instead of dividing.
            return System.Convert.ChangeType(
                duration.TotalSeconds > 0 ? width * (position.TotalSeconds / duration.TotalSeconds) : 0.0,
                targetType);
        }

        // This converter only works in one direction, so ConvertBack is not supported
        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
