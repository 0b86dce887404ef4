/*
 * Renders a sample array as a frozen image of vertical green-yellow lines, one per sample, and
 * shows it in Waveform.
 */
namespace App.Ui {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;


    public sealed partial class WaveformView : UserControl, IComponentConnector {
        public void Draw(float[] values) {
            GeometryGroup group = new GeometryGroup();

            // Sample i becomes a line at x = i from 0 up to its value capped at 30, so 42 draws to
            // 30 and 12 draws to 12; values must be non-null, and an empty array gives an empty
            // image.
            for (int i = 0; i < values.Length; i++)
                group.Children.Add(new LineGeometry(new Point(i, 0), new Point(i, Math.Min(values[i], 30))));

            GeometryDrawing drawing = new GeometryDrawing();
            drawing.Geometry = group;
            drawing.Pen = new Pen(Brushes.GreenYellow, 1);
            DrawingImage image = new DrawingImage(drawing);
            image.Freeze();
            this.Waveform.Source = image;
        }
    }
}
