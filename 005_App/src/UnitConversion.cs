using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Series;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

public static class UnitConversion
{
    /// <summary>
    /// Factors are per base SI unit of each metric type: a value in the base unit times the factor
    /// gives the target unit. For example, 1.8 m as Coordinate to Foot is 1.8 * 3.28084 = 5.905 ft.
    /// Every inner table must hold its base unit with factor 1.
    /// </summary>
    private static Dictionary<BoneMetric.BoneMetricType, Dictionary<dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType, float>> unitFactors = new Dictionary<BoneMetric.BoneMetricType, Dictionary<dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType, float>>
    {
        {
            BoneMetric.BoneMetricType.Coordinate,
            new Dictionary<dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType, float>
            {
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.Meter,
                    1f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.Centimeter,
                    100f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.Foot,
                    3.28084f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.Inch,
                    39.37008f
                }
            }
        },
        {
            BoneMetric.BoneMetricType.Velocity,
            new Dictionary<dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType, float>
            {
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.MeterPerSecond,
                    1f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.CentimeterPerSecond,
                    100f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.KilometerPerHour,
                    3.6f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.FootPerSecond,
                    3.28084f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.MilePerHour,
                    2.2369363f
                }
            }
        },
        {
            BoneMetric.BoneMetricType.Acceleration,
            new Dictionary<dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType, float>
            {
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.MeterPerSecond2,
                    1f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.FootPerSecond2,
                    3.28084f
                }
            }
        },
        {
            BoneMetric.BoneMetricType.EulerAngle,
            new Dictionary<dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType, float>
            {
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.Radian,
                    1f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.Degree,
                    57.29578f
                }
            }
        },
        {
            BoneMetric.BoneMetricType.AngularVelocity,
            new Dictionary<dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType, float>
            {
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.RadianPerSecond,
                    1f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.DegreePerSecond,
                    57.29578f
                }
            }
        },
        {
            BoneMetric.BoneMetricType.AngularAcceleration,
            new Dictionary<dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType, float>
            {
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.RadianPerSecond2,
                    1f
                },
                {
                    dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd.UnitType.DegreePerSecond2,
                    57.29578f
                }
            }
        }
    };

    /// <summary>
    /// Assumes the value is in the base unit of the metric type of unit.akyt(). An unlisted type or
    /// unit throws KeyNotFoundException.
    /// </summary>
    public static float ScaleByUnit(float value, dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd unit)
    {
		return value * unitFactors[unit.akyt()][unit.akyn()];
	}

	/// <summary>
	/// Returns target factor over source factor, so multiplying a source value by it gives the
	/// target value. Degree to Radian is 1 / 57.29578 = 0.01745. The value argument is not used.
	/// </summary>
	public static float ConversionRatio(float value, dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd source, dje_zUKH6M5S5R4DEWX47S4T4N7T66TZJRUT3ML8BQAHHDXSBNPZ_ejd target)
    {
		// The akyn() results of both units must match, or an ArgumentException is thrown before
		// any lookup.
		if (source.akyn() != target.akyn())
		{
			throw new ArgumentException(ResourceStrings4.GetString(-194559383));
		}
		return unitFactors[target.akyt()][target.akyn()] / unitFactors[source.akyt()][source.akyn()];
	}

	/// <summary>
	/// Scales every cell in place from base units to the channel's record unit. Running it twice
	/// scales twice, so it must only run on base-unit data. A null channel or record does nothing.
	/// </summary>
	public static void NormalizeGrid(BoneChannel channel)
    {
		if (channel == null || channel.pvl()
			.GetRecord() == null)
		{
			return;
		}
		for (int i = 0; i < channel.pvi(); i++)
		{
			for (int j = 0; j < channel.pvh(); j++)
			{
				channel[i][j] = ScaleByUnit(channel[i][j], channel.pvl()
					.GetRecord());
			}
		}
	}
}
