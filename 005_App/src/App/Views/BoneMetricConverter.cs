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
			dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd item = (dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd)value;
			switch (item.akyt())
			{
			case BoneMetric.BoneMetricType.Velocity:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_zXHTHCTYYKX24C8EDXZNUR_ejd.IndexOf((dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd)value);
			case BoneMetric.BoneMetricType.Acceleration:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_zCZ3BE324Q7BW6643CJRCL8AYH7WA_ejd.IndexOf((dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd)value);
			case BoneMetric.BoneMetricType.EulerAngle:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_z2AZT9T9VJMQ42UQ_ejd.IndexOf((dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd)value);
			case BoneMetric.BoneMetricType.AngularVelocity:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_zTGXRPPQHHXREA5L58R5HQQZDWJ5MET5LRW_ejd.IndexOf((dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd)value);
			case BoneMetric.BoneMetricType.AngularAcceleration:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_z9WS9XWZLV6JL687RGQA34HHDW8BF8B2JXKKNH7GA_ejd.IndexOf((dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd)value);
			case BoneMetric.BoneMetricType.Coordinate:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_zJVGAB89UGJK5ZCZ_ejd.IndexOf(item);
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
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_zJVGAB89UGJK5ZCZ_ejd[(int)value];
			case BoneMetric.BoneMetricType.Velocity:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_zXHTHCTYYKX24C8EDXZNUR_ejd[(int)value];
			case BoneMetric.BoneMetricType.Acceleration:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_zCZ3BE324Q7BW6643CJRCL8AYH7WA_ejd[(int)value];
			case BoneMetric.BoneMetricType.EulerAngle:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_z2AZT9T9VJMQ42UQ_ejd[(int)value];
			case BoneMetric.BoneMetricType.AngularVelocity:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_zTGXRPPQHHXREA5L58R5HQQZDWJ5MET5LRW_ejd[(int)value];
			case BoneMetric.BoneMetricType.AngularAcceleration:
				return dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.dje_z9WS9XWZLV6JL687RGQA34HHDW8BF8B2JXKKNH7GA_ejd[(int)value];
			}
			return null;
		}
	}
}
