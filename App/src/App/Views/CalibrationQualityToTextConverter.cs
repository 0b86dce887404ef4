using evveTix.Optics;
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Views
{
    /// <summary>Converts a calibration quality to the text configured for it.</summary>
    public sealed class CalibrationQualityToTextConverter : IValueConverter
    {
        /// <summary>
        /// These texts are set where the converter is declared; one left unset returns null for its
        /// case.
        /// </summary>
        public string UnknownStatusText { get; set; }
        public string FailedText { get; set; }
        public string GoodText { get; set; }
        public string PerfectText { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // No quality given: report it as unknown.
            if (value == null)
            {
                return UnknownStatusText;
            }

            // The cast throws for a non-null value of any other type.
            MultiCameraSystemCalibrationStatistics.Quality quality = (MultiCameraSystemCalibrationStatistics.Quality)value;

            switch (quality)
            {

                case evveTix.Optics.MultiCameraSystemCalibrationStatistics.Quality.Failed:
                    return FailedText;
                case evveTix.Optics.MultiCameraSystemCalibrationStatistics.Quality.Good:
                    return GoodText;
                case evveTix.Optics.MultiCameraSystemCalibrationStatistics.Quality.Perfect:
                    return PerfectText;
                // Any quality without its own text, including values added to the enum later,
                // shows the unknown text.
                default:
                    return UnknownStatusText;
            }
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
