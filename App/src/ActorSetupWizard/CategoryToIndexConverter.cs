using System;
using System.Globalization;
using System.Windows.Data;

namespace ActorSetupWizard;

public sealed class CategoryToIndexConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return null;
        var category = (Category)value;
        for (var count = 0; count < Category.All.Count; count++)
        {
            if (ReferenceEquals(Category.All[count], category))
                return count;
        }
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value == null
            ? null
            : Category.All[(int)value];
    }
}
