/*
 * Two-way WPF value converter between a bone metric object and its position in one of six static
 * collections on the same type. The metric's own BoneMetricType picks the collection. Convert goes
 * from the metric to its index. ConvertBack goes from an index back to the metric and needs the
 * converter parameter to name the type.
 */
using System;
using System.Windows.Data;

namespace App.CharacterEditor
{
    public sealed class BoneMetricConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source gives a null target. Any other value must be this metric type, or the
            // cast throws InvalidCastException.
            if (value == null)
                return null;
            var m = (dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd)value;
            // ahix gives the metric's own type, so no converter parameter is needed in this
            // direction. Example: a Velocity metric third in the Velocity collection converts to
            // 2.
            switch (m.ahix())
            {
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.Coordinate:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_zG4FUDD5ZWMA5CVZ_ejd.IndexOf(m);
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.Velocity:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_zF7EW8E26D2V2CA9TYJPHF_ejd.IndexOf((dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd)value);
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.Acceleration:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_zHHWSMTBE4ZVX5M2FGHW8R3QTDZ2A_ejd.IndexOf((dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd)value);
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.EulerAngle:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_zRMKHQTDGWABKMFQ_ejd.IndexOf((dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd)value);
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.AngularVelocity:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_z2AEEEQEF2VEF2T5R78VTVTJ7P6NSXGCQRW_ejd.IndexOf((dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd)value);
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.AngularAcceleration:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_z7CJHQ5NMFZKW8AFJMQ8U8HRS4BRY22MQV9JPSVA5_ejd.IndexOf((dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd)value);
                // A type with no matching case converts to 0, the first index, not null.
                default:
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Both the index and the parameter must be given; without the parameter the metric
            // type cannot be known.
            if (value == null || parameter == null)
                return null;
            // ahjw turns the string parameter into a BoneMetricType. For a round trip it must name
            // the same type Convert found. Example: value 2 with a Velocity parameter returns the
            // third Velocity entry.
            switch (dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.ahjw((string)parameter))
            {
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.Coordinate:
                    // value must be a boxed int, or the unboxing cast throws. The index is used as
                    // given, with no range check here.
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_zG4FUDD5ZWMA5CVZ_ejd[(int)value];
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.Velocity:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_zF7EW8E26D2V2CA9TYJPHF_ejd[(int)value];
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.Acceleration:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_zHHWSMTBE4ZVX5M2FGHW8R3QTDZ2A_ejd[(int)value];
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.EulerAngle:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_zRMKHQTDGWABKMFQ_ejd[(int)value];
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.AngularVelocity:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_z2AEEEQEF2VEF2T5R78VTVTJ7P6NSXGCQRW_ejd[(int)value];
                case dje_zPYMQCJS8TFG8XDE73BVH6FREF2SZMMAV246Z794Z_ejd.BoneMetricType.AngularAcceleration:
                    return dje_zP6ZMP985U6UBY655CX8EYXMSDMTGQ5YAW7JE7FTGB48NAXZ_ejd.dje_z7CJHQ5NMFZKW8AFJMQ8U8HRS4BRY22MQV9JPSVA5_ejd[(int)value];
                // An unrecognised type gives null rather than an exception.
                default:
                    return null;
            }
        }
    }
}
