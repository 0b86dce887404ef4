/*
 * Converts between a MetricDescriptor and its position in the static descriptor list for its
 * metric type. Convert reads the type from the descriptor, but ConvertBack has only an index and
 * takes the type name from the converter parameter. A round trip returns the same descriptor only
 * when that parameter names the descriptor's own type.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Ui
{
    public sealed class MetricIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Any non-null value must be a MetricDescriptor, or this cast throws
            // InvalidCastException.
            MetricDescriptor descriptor = (MetricDescriptor)value;
            switch (descriptor.GetMetricType())
            {
                case BoneMetric.BoneMetricType.Coordinate:
                    return MetricDescriptor.Coordinates.IndexOf(descriptor);
                case BoneMetric.BoneMetricType.Velocity:
                    return MetricDescriptor.Velocities.IndexOf(descriptor);
                case BoneMetric.BoneMetricType.Acceleration:
                    return MetricDescriptor.Accelerations.IndexOf(descriptor);
                case BoneMetric.BoneMetricType.EulerAngle:
                    return MetricDescriptor.EulerAngles.IndexOf(descriptor);
                case BoneMetric.BoneMetricType.AngularVelocity:
                    return MetricDescriptor.AngularVelocities.IndexOf(descriptor);
                case BoneMetric.BoneMetricType.AngularAcceleration:
                    return MetricDescriptor.AngularAccelerations.IndexOf(descriptor);
            }
            // A metric type outside the six listed cases yields index 0 rather than an error.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }
            // The parameter must be a string naming the type; e.g. a descriptor at index 2 of
            // Velocities converts to 2, and 2 with a Velocity parameter converts back to
            // Velocities[2].
            BoneMetric.BoneMetricType metricType = BoneMetric.ParseMetricType((string)parameter);
            switch (metricType)
            {
                case BoneMetric.BoneMetricType.Coordinate:
                    return MetricDescriptor.Coordinates[(int)value];
                case BoneMetric.BoneMetricType.Velocity:
                    return MetricDescriptor.Velocities[(int)value];
                case BoneMetric.BoneMetricType.Acceleration:
                    return MetricDescriptor.Accelerations[(int)value];
                case BoneMetric.BoneMetricType.EulerAngle:
                    return MetricDescriptor.EulerAngles[(int)value];
                case BoneMetric.BoneMetricType.AngularVelocity:
                    return MetricDescriptor.AngularVelocities[(int)value];
                case BoneMetric.BoneMetricType.AngularAcceleration:
                    return MetricDescriptor.AngularAccelerations[(int)value];
            }
            // A type that matches none of the six cases gives null.
            return null;
        }
    }
}
