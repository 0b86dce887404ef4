/*
 * Code-behind for the timeline view. It declares a TimelineClipBrush dependency property that
 * defaults to silver.
 */
namespace App.Views {
    using System.Windows;
    using System.Windows.Media;

    public sealed partial class TimelineView {
        public TimelineView() {
            InitializeComponent();
        }
        /// <summary>
        /// Brushes.Silver is frozen, so every instance can share it as the default.
        /// </summary>
        public static readonly DependencyProperty TimelineClipBrushProperty = DependencyProperty.Register(StringTable.pxg(1111071196), typeof (Brush), typeof (TimelineView), new PropertyMetadata(Brushes.Silver));

        public Brush TimelineClipBrush {
            get { return (Brush) GetValue(TimelineClipBrushProperty); }
            set { SetValue(TimelineClipBrushProperty, value); }
        }
    }
}
