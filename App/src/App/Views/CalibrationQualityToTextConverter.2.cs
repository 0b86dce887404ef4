/*
 * Maps a calibration quality value to one of four settable strings for one-way display binding;
 * null, or a quality other than Failed, Good or Perfect, falls back to DefaultText.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using evveTix.Optics;

namespace App.Views
{
	public sealed class CalibrationQualityToTextConverter : IValueConverter
	{
		/// <summary>
		/// Each text stays null until it is set, and Convert then returns null for that case.
		/// </summary>
		private string defaultText;

		private string failedText;

		private string goodText;

		private string perfectText;

		public string DefaultText
		{
			get
			{
				return this.defaultText;
			}
			set
			{
				this.defaultText = value;
			}
		}

		public string FailedText
		{
			get
			{
				return this.failedText;
			}
			set
			{
				this.failedText = value;
			}
		}

		public string GoodText
		{
			get
			{
				return this.goodText;
			}
			set
			{
				this.goodText = value;
			}
		}

		public string PerfectText
		{
			get
			{
				return this.perfectText;
			}
			set
			{
				this.perfectText = value;
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value != null)
			{
				// Any non-null input is unboxed directly as the quality enum, so a value of an
				// unrelated type throws.
				MultiCameraSystemCalibrationStatistics.Quality quality = (MultiCameraSystemCalibrationStatistics.Quality)value;
				if (quality != MultiCameraSystemCalibrationStatistics.Quality.Failed)
				{
					if (quality == MultiCameraSystemCalibrationStatistics.Quality.Good)
					{
						object result = GoodText;

						return result;
					}
					if (quality == MultiCameraSystemCalibrationStatistics.Quality.Perfect)
					{
						object result2 = PerfectText;

						return result2;
					}
				}
				else
				{
					object result3 = FailedText;

					return result3;
				}
			}
			// Reached for null input and for any quality matching none of the three branches
			// above.
			return DefaultText;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only one-way bindings are supported, since converting back always throws.
			throw new NotSupportedException();
		}
	}
}
