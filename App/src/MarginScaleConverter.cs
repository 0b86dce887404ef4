/*
 * WPF value converter that multiplies every side of the thickness stored through SetMargin by the
 * bound number. A null value returns that thickness unscaled, and ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

public sealed class MarginScaleConverter
    : IValueConverter
{
    private Thickness mThickness;

    public Thickness GetMargin()
    {
        return mThickness;
    }

    public void SetMargin(Thickness value)
    {
        mThickness = value;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (null == value)
        {
            return GetMargin();
        }
        // System.Convert throws on values it cannot turn into a number. For example, a value of 2
        // with a stored margin of (1,0,3,0) yields (2,0,6,0).
        double imageSize = System.Convert.ToDouble(value);
        Thickness t = GetMargin();
        return new Thickness(imageSize * t.Left, imageSize * t.Top, imageSize * t.Right, imageSize * t.Bottom);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
