/*
 * Turns a CharacterKind into a label by joining its klp() result, a looked-up string, its
 * ToString() and a second looked-up string. Any other value, including null, gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.TextFormatting;
using dorvoVio.Biomech.Plot;
using dorvoVio.Biomech;

namespace App.Ui {
public sealed class FrameLabelConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        var r = value as CharacterKind;
        if (r == null) return null; 
        return r.klp() + LookupStrings.fys(-1053645207) + r.ToString() + LookupStrings.fys(-1053623157); 
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotSupportedException();
    }

}
}
