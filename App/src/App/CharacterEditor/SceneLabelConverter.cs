/*
 * Builds a display label for a TimelineItem from its name followed by its string form in
 * parentheses.
 */
using System;
using System.Windows.Data;

namespace App.CharacterEditor
{
    public sealed class SceneLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other value, including null, gives null; the name and the parenthesised string
            // form are joined with no space between them.
            var item = value as TimelineItem;
            if (item == null)
            {
                return null;
            }
            return item.GetName() + "(" + item + ")";
        }
        // This converter only works in one direction, so ConvertBack is not supported
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
