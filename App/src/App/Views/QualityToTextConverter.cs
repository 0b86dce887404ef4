/*
 * Turns a calibration Quality value into one of four display strings that can be set from XAML,
 * for one-way bindings. A null value, or any Quality other than Failed, Good or Perfect, gives
 * DefaultText. Converting back always throws.
 */
namespace App.Views
{
    using evveTix.Optics;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public sealed class QualityToTextConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// A text that was never set is null, and Convert then returns null for its case.
        /// </summary>
        private string defaultText;
        private string failedText;
        private string goodText;
        private string perfectText;

        public string DefaultText
        {
            get =>
                this.defaultText;
            set
            {
                this.defaultText = value;
            }
        }

        public string FailedText
        {
            get =>
                this.failedText;
            set
            {
                this.failedText = value;
            }
        }

        public string GoodText
        {
            get =>
                this.goodText;
            set
            {
                this.goodText = value;
            }
        }

        public string PerfectText
        {
            get =>
                this.perfectText;
            set
            {
                this.perfectText = value;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return this.DefaultText;
            }
            // This is an unboxing cast. A non-null value that is not this Quality type throws
            // InvalidCastException rather than falling back to DefaultText.
            MultiCameraSystemCalibrationStatistics.Quality quality = (MultiCameraSystemCalibrationStatistics.Quality) value;
            MultiCameraSystemCalibrationStatistics.Quality quality2 = quality;
            switch (quality2)
            {
                case MultiCameraSystemCalibrationStatistics.Quality.Failed:
                    return this.FailedText;

                case MultiCameraSystemCalibrationStatistics.Quality.Good:
                    return this.GoodText;

                case MultiCameraSystemCalibrationStatistics.Quality.Perfect:
                    return this.PerfectText;
            }
            // Any enum value outside the three listed cases ends here.
            return this.DefaultText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Because of this, two-way bindings through this converter fail when the target pushes
            // a value back.
            throw new NotSupportedException();
        }
    }
}
