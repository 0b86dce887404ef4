using System;
using System.Globalization;
using System.Windows.Data;
using zalleLixSkeletonModels;

namespace App.Views
{
	public sealed class BoneMetricConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}
			MeasurementUnit item = (MeasurementUnit)value;
			switch (item.GetMetricKind())
			{
			case BoneMetric.BoneMetricType.Velocity:
				return MeasurementUnit.VelocityUnits.IndexOf((MeasurementUnit)value);
			case BoneMetric.BoneMetricType.Acceleration:
				return MeasurementUnit.AccelerationUnits.IndexOf((MeasurementUnit)value);
			case BoneMetric.BoneMetricType.EulerAngle:
				return MeasurementUnit.AngleUnits.IndexOf((MeasurementUnit)value);
			case BoneMetric.BoneMetricType.AngularVelocity:
				return MeasurementUnit.AngularVelocityUnits.IndexOf((MeasurementUnit)value);
			case BoneMetric.BoneMetricType.AngularAcceleration:
				return MeasurementUnit.AngularAccelerationUnits.IndexOf((MeasurementUnit)value);
			case BoneMetric.BoneMetricType.Coordinate:
				return MeasurementUnit.LengthUnits.IndexOf(item);
			}
			return 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || parameter == null)
			{
				return null;
			}
			BoneMetric.BoneMetricType metricType = BoneMetric.ParseMetricType((string)parameter);
			switch (metricType)
			{
			case BoneMetric.BoneMetricType.Coordinate:
				return MeasurementUnit.LengthUnits[(int)value];
			case BoneMetric.BoneMetricType.Velocity:
				return MeasurementUnit.VelocityUnits[(int)value];
			case BoneMetric.BoneMetricType.Acceleration:
				return MeasurementUnit.AccelerationUnits[(int)value];
			case BoneMetric.BoneMetricType.EulerAngle:
				return MeasurementUnit.AngleUnits[(int)value];
			case BoneMetric.BoneMetricType.AngularVelocity:
				return MeasurementUnit.AngularVelocityUnits[(int)value];
			case BoneMetric.BoneMetricType.AngularAcceleration:
				return MeasurementUnit.AngularAccelerationUnits[(int)value];
			}
			return null;
		}
	}
}
