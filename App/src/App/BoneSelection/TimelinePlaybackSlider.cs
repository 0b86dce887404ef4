/*
 * Sizes the playback clip of a timeline control and gives that control a brush property. The
 * converter scales a length by the fraction of playback time elapsed. TimelinePlaybackSlider
 * exposes TimelineClipBrush, which defaults to Silver.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace App.BoneSelection
{
    internal sealed class ClipWidthConverter : IMultiValueConverter
    {
        /// <summary>
        /// The values are playback time, maximum time, and a length convertible to double. For
        /// example, 5 s of 20 s with a length of 400 gives 100.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TimeSpan scenePlaybackTime = (TimeSpan)values[0];
            TimeSpan sceneMaxTime = (TimeSpan)values[1];
            double playbackLineTop = System.Convert.ToDouble(values[2]);

            // When the maximum time is zero or negative the result is 0, which avoids dividing by
            // zero.
            double timeline = sceneMaxTime.TotalSeconds > .0f ? playbackLineTop * (scenePlaybackTime.TotalSeconds / sceneMaxTime.TotalSeconds) : .0f;
            // The result is converted to the binding's target type.
            return System.Convert.ChangeType(timeline, targetType);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // This converter is one-way only.
            throw new NotSupportedException();
        }
    }

    public sealed partial class TimelinePlaybackSlider : UserControl
    {
        public static readonly DependencyProperty TimelineClipBrushProperty =
           DependencyProperty.Register("TimelineClipBrush", typeof(System.Windows.Media.Brush), typeof(TimelinePlaybackSlider),
                                       new PropertyMetadata(System.Windows.Media.Brushes.Silver));

        public System.Windows.Media.Brush TimelineClipBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(TimelineClipBrushProperty); }
            set { SetValue(TimelineClipBrushProperty, value); }
        }

        public TimelinePlaybackSlider()
        {
            InitializeComponent();
        }
    }
}
