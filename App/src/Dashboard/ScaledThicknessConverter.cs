/*
 * Scales a fixed base thickness by a bound number, one way only, for WPF bindings.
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

    public sealed class ScaledThicknessConverter : IValueConverter
    {
        /// <summary>
        /// All sides default to zero until set, and then every output is zero.
        /// </summary>
        private Thickness baseThickness;

        public Thickness BaseThickness
        {
            get
            {
                return this.baseThickness;
            }
            set
            {
                this.baseThickness = value;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields the unscaled base, not a zero thickness.
            if (value == null)
            {
                return this.BaseThickness;
            }
            double q = System.Convert.ToDouble(value);
            return new Thickness(q * this.BaseThickness.Left, q * this.BaseThickness.Top, q * this.BaseThickness.Right, q * this.BaseThickness.Bottom);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Two-way bindings fail on write-back.
            throw new NotSupportedException();
        }
    }
}
