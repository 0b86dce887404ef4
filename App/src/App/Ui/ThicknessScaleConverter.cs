using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Xml.Schema;

namespace App.Ui
{
    /// <summary>
    /// Scales the base thickness by the bound value.
    /// </summary>
    public sealed class ThicknessScaleConverter : IValueConverter
    {
        private Thickness baseThickness;

        /// <summary>
        /// Multipliers.
        /// </summary>
        public Thickness BaseThickness
        {
            get { return baseThickness; }
            set { baseThickness = value; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields the base thickness unscaled, the same as a scale of 1.
            if (value == null)
                return BaseThickness;

            // Any IConvertible value is accepted; with BaseThickness 2,4,2,4, a value of 1.5 gives
            // 3,6,3,6.
            double scale = System.Convert.ToDouble(value);
            return new Thickness(
                scale * BaseThickness.Left, 
                scale * BaseThickness.Top, 
                scale * BaseThickness.Right, 
                scale * BaseThickness.Bottom);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter works one way only.
            throw new NotSupportedException();
        }
    }
}
