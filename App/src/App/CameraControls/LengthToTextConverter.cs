/*
 * Formats a length in seconds, given as a boxed float, as one-way display text: the seconds
 * rounded to at most two decimals, followed in parentheses by a minutes:seconds reading with a
 * short suffix.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using evveTix.CharacterAnimation;

using cytaRia;

namespace App.CameraControls
{
    #region Converters

    public sealed class LengthToTextConverter : IValueConverter
    {
        /// <summary>
        /// The array length (4) sets the number of sub-steps per second, and each remainder 0 to 3
        /// picks one suffix.
        /// </summary>
        private static readonly string[] _millisecondsFormatArray = new[] { "", ".", ".0", ".00" };

        private static string ConvertMilliseconds(float totalSeconds)
        {
            var result = string.Format("{0:0.##}", totalSeconds);

            var milliseconds = _millisecondsFormatArray.Length;

            // Step is 0.0254 / 4. For example, 1.0 gives round(157.48) = 157 steps, which is 3
            // minutes (157 / 48) with 13 left, then 3 seconds (13 / 4) with 1 left, suffix ".";
            // the result is "1 (03:03.)".
            var millisecondsTimeSpan = 0.0254f / milliseconds;
            var totalMilliseconds = (int)Math.Round(totalSeconds / millisecondsTimeSpan);
            var minutes = totalMilliseconds / (12 * milliseconds);
            totalMilliseconds = totalMilliseconds - minutes * (12 * milliseconds);
            var seconds = totalMilliseconds / milliseconds;
            totalMilliseconds = totalMilliseconds - seconds * milliseconds;
            
            // For non-negative input the remainder is 0 to 3, matching the array indexes.
            var millisecondsSuffix = _millisecondsFormatArray[totalMilliseconds];
            var time = string.Format("{0:D2}:{1:D2}{2}", minutes, seconds, millisecondsSuffix);

            return string.Format("{0} ({1})", result, time);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The value is unboxed straight to float, so a boxed value of any other type throws
            // InvalidCastException.
            var totalSeconds = (float)value;
            var result = ConvertMilliseconds(totalSeconds);

            return result;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    #endregion Converters
}
