namespace App.Ui {
    using evveTix.MotionCapture;
    using System;
    using System.CodeDom.Compiler;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Security.Policy;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;
    using System.Windows.Xps.Serialization;
    
    
    /// <summary>
    /// One-way only, because ConvertBack throws. Bindings must not write back.
    /// </summary>
    internal sealed class TimeSpanFormatConverter : System.Windows.Data.IValueConverter {
        
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if ((value == null)) {
                return null;
            }
            // The value must be a TimeSpan or null; any other type fails this cast.
            System.TimeSpan span = ((System.TimeSpan)(value));
            // Hours come from TotalHours, so spans longer than a day keep counting. One day, 2
            // hours and 5 minutes shows 26 hours and 5 minutes.
            return string.Format(ResourceStrings4.GetString(-1053681175), ((int)(System.Math.Floor(span.TotalHours))), span.Minutes, span.Seconds, span.Milliseconds);
        }
        
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.NotSupportedException();
        }
    }
}
