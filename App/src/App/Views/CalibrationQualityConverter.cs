using System;
using System.Globalization;
using System.Windows.Data;
using evveTix.Optics;

namespace App.Views
{
	public sealed class CalibrationQualityConverter : IValueConverter
	{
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
			if (value == null)
			{
				return this.DefaultText;
			}
			switch ((MultiCameraSystemCalibrationStatistics.Quality)value)
			{
			case MultiCameraSystemCalibrationStatistics.Quality.Failed:
				return this.FailedText;
			case MultiCameraSystemCalibrationStatistics.Quality.Good:
				return this.GoodText;
			case MultiCameraSystemCalibrationStatistics.Quality.Perfect:
				return this.PerfectText;
			}
			return this.DefaultText;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
