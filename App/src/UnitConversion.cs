/*
 * Converts scalar bone metrics between units through one table of factors, each relative to the
 * base unit of its metric kind, which has factor 1. ScaleByUnit multiplies a base-unit value by a
 * unit's factor, and ConversionRatio divides two factors of the same metric. NormalizeGrid applies
 * ScaleByUnit in place to every value of a channel, using the unit from the channel's source
 * record.
 */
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
    /// Each factor is how many target units make one base unit: 1 m is 3.28084 ft and 1 rad is
    /// 57.29578°. A metric kind or unit missing here throws on lookup.
    /// </summary>
    private static Dictionary<BoneMetric.BoneMetricType, Dictionary<MeasurementUnit.UnitType, float>> unitFactors = new Dictionary<BoneMetric.BoneMetricType, Dictionary<MeasurementUnit.UnitType, float>>
    {
        {
            BoneMetric.BoneMetricType.Coordinate,
            new Dictionary<MeasurementUnit.UnitType, float>
            {
                {
                    MeasurementUnit.UnitType.Meter,
                    1f
                },
                {
                    MeasurementUnit.UnitType.Centimeter,
                    100f
                },
                {
                    MeasurementUnit.UnitType.Foot,
                    3.28084f
                },
                {
                    MeasurementUnit.UnitType.Inch,
                    39.37008f
                }
            }
        },
        {
            BoneMetric.BoneMetricType.Velocity,
            new Dictionary<MeasurementUnit.UnitType, float>
            {
                {
                    MeasurementUnit.UnitType.MeterPerSecond,
                    1f
                },
                {
                    MeasurementUnit.UnitType.CentimeterPerSecond,
                    100f
                },
                {
                    MeasurementUnit.UnitType.KilometerPerHour,
                    3.6f
                },
                {
                    MeasurementUnit.UnitType.FootPerSecond,
                    3.28084f
                },
                {
                    MeasurementUnit.UnitType.MilePerHour,
                    2.2369363f
                }
            }
        },
        {
            BoneMetric.BoneMetricType.Acceleration,
            new Dictionary<MeasurementUnit.UnitType, float>
            {
                {
                    MeasurementUnit.UnitType.MeterPerSecond2,
                    1f
                },
                {
                    MeasurementUnit.UnitType.FootPerSecond2,
                    3.28084f
                }
            }
        },
        {
            BoneMetric.BoneMetricType.EulerAngle,
            new Dictionary<MeasurementUnit.UnitType, float>
            {
                {
                    MeasurementUnit.UnitType.Radian,
                    1f
                },
                {
                    MeasurementUnit.UnitType.Degree,
                    57.29578f
                }
            }
        },
        {
            BoneMetric.BoneMetricType.AngularVelocity,
            new Dictionary<MeasurementUnit.UnitType, float>
            {
                {
                    MeasurementUnit.UnitType.RadianPerSecond,
                    1f
                },
                {
                    MeasurementUnit.UnitType.DegreePerSecond,
                    57.29578f
                }
            }
        },
        {
            BoneMetric.BoneMetricType.AngularAcceleration,
            new Dictionary<MeasurementUnit.UnitType, float>
            {
                {
                    MeasurementUnit.UnitType.RadianPerSecond2,
                    1f
                },
                {
                    MeasurementUnit.UnitType.DegreePerSecond2,
                    57.29578f
                }
            }
        }
    };

    /// <summary>
    /// Assumes the value is in the base unit of the unit's metric type. An unlisted type or unit
    /// throws KeyNotFoundException.
    /// </summary>
    public static float ScaleByUnit(float value, MeasurementUnit unit)
    {
		// Example: 1.5 in the base unit, converted to Centimeter, gives 150.
		return value * unitFactors[unit.GetMetricKind()][unit.GetUnitKind()];
	}

	public static float ConversionRatio(float value, MeasurementUnit source, MeasurementUnit target)
    {
		// Both units must measure the same metric, or an ArgumentException is thrown before any
		// lookup.
		if (source.GetMetricKind() != target.GetMetricKind())
		{
			throw new ArgumentException(ResourceStrings4.GetString(-194559383));
		}
		// Target factor over source factor: Foot to Inch gives 39.37008 / 3.28084 ≈ 12, and
		// Centimeter to Meter gives 1 / 100.
		return unitFactors[target.GetMetricKind()][target.GetUnitKind()] / unitFactors[source.GetMetricKind()][source.GetUnitKind()];
	}

	public static void NormalizeGrid(BoneChannel channel)
    {
		// A missing channel or record leaves the data untouched.
		if (channel == null || channel.GetSource()
			.GetRecord() == null)
		{
			return;
		}
		// Converts in place, so the values must still be in the base unit; a second call scales
		// them again, so 1 becomes 100 and then 10000 for centimeters.
		for (int i = 0; i < channel.GetTrackCount(); i++)
		{
			for (int j = 0; j < channel.GetFrameCount(); j++)
			{
				channel[i][j] = ScaleByUnit(channel[i][j], channel.GetSource()
					.GetRecord());
			}
		}
	}
}
