/*
 * Combines several bound values into one Boolean that is true only when every value is the boxed
 * Boolean true, and converts in one direction only.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace App.CharacterEditor
{
    public sealed class AllTrueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, unset or non-Boolean values count as false, and an empty array gives true
            // because All holds when there is nothing to test.
            return values == null ? null : values.All(
                value => Equals(value, true));
        }

        // This converter only works in one direction, so ConvertBack is not supported
        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
