/*
 * Provides a plot that keeps a group of plots moving together and draws a frame cursor over
 * itself. Mouse input, and a short list of keys, is applied to this plot first and then handed to
 * the PlotViewModel behind the DataContext row, which fires it at every plot. After each visual
 * update an orange vertical line with a small triangle is redrawn at the view model's current
 * frame, on a canvas kept in the overlays. A multi-value converter scales a number by the ratio of
 * two time spans.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using dorvoVio.Biomech.Plot;

namespace App.Ui {
public sealed class CursorPlot : Plot {
    /// <summary>
    /// Created on the first cursor draw and reused afterwards, and cleared on every redraw so at
    /// most one cursor is ever shown.
    /// </summary>
    Canvas tx_ovl;

    public CursorPlot() {
        tx_ovl = null;
        this.DataContextChanged += delegate{
                if (GetViewModel() != null) GetViewModel().SetFocusToTopLeftPlot();
        };
    }

    /// <summary>
    /// Any key not listed here returns from OnKeyDown before base handling, so neither this plot
    /// nor the others see it.
    /// </summary>
    static List<Key> _passed_keys = new List<Key>() {
        Key.A, Key.Next, Key.Prior, Key.Left, Key.Right
    };
    /// <summary>
    /// Yields null when the DataContext is not a PlotViewRow, including when it is null, so every
    /// caller checks before using it.
    /// </summary>
    internal PlotViewModel GetViewModel() {
        var r = this.DataContext as PlotViewRow;
        if (r == null) return null;
        return r.ParentModel;
    }
    int CurrentFrame {
        get {
            // With no view model the cursor sits at frame 0.
            if (this.GetViewModel() == null) return 0;
            return this.GetViewModel().CurrentFrame;
        }
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e) {
        base.OnMouseWheel(e);
        RouteToAllPlots(this, e, (v)=>v.OnMouseWheel(e), false);
    }

    /// <summary>
    /// With a model present, every screen point maps to the first two axes, so zoom and pan always
    /// act on that pair. This assumes the model holds at least two axes.
    /// </summary>
    public override void GetAxesFromPoint(ScreenPoint sp, out OxyPlot.Axes.Axis XYAxis, out OxyPlot.Axes.Axis YAxis) {
        if (this.ActualModel != null) {
            XYAxis = ActualModel.Axes[0];
            YAxis = ActualModel.Axes[1];
            return;
        }
        base.GetAxesFromPoint(sp, out XYAxis, out YAxis);
    }

    protected override void OnKeyDown(KeyEventArgs e) {
        if (!IsKeyPass(e)) return;
        base.OnKeyDown(e);
        RouteToAllPlots(this, e, (v)=>v.OnKeyDown(e), false);
    }
    bool IsKeyPass(KeyEventArgs key) {
       return _passed_keys.Exists(k => (k == key.Key)); 
    }
    protected override void OnMouseDown(MouseButtonEventArgs e) {
        base.OnMouseDown(e);
        // Mouse down is the only routed event that passes true as the reverse argument; the others
        // pass false.
        RouteToAllPlots(this, e, (v)=>v.OnMouseDown(e), true);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e) {
        base.OnMouseUp(e);
        RouteToAllPlots(this, e, (v)=>v.OnMouseUp(e), false);
    }
    protected override void OnMouseMove(MouseEventArgs e) {
        base.OnMouseMove(e);
        // Calls FireEventToAllPlots directly, which matches what RouteToAllPlots would do.
        if (GetViewModel() != null) GetViewModel().FireEventToAllPlots(this, e, (v)=>v.OnMouseMove(e), false);
    }

    public void RouteToAllPlots(CursorPlot sender, RoutedEventArgs e, Action<CursorPlot> act, bool reverse) {
        if (GetViewModel() != null) GetViewModel().FireEventToAllPlots(sender, e, act, reverse);
    }

    public override void ShowTracker(TrackerHitResult result) {
        TrackerHitResult to_v = result;
        // The hit result is wrapped with the model's series in an ajt before the base class shows
        // it.
        base.ShowTracker(new ajt(to_v, base.ActualModel.Series));
    }

    protected override void UpdateVisuals() {
        // The cursor is redrawn after every base update, and focus then returns to the top-left
        // plot.
        base.UpdateVisuals();
        DrawCursorLine();
        if (GetViewModel() != null) {
            GetViewModel().SetFocusToTopLeftPlot();
        }
    }
    public void DrawCursorLine() {
        if (tx_ovl != null) {
            tx_ovl.Children.Clear();
        } else {
            tx_ovl = new Canvas();
            this.overlays.Children.Add(tx_ovl);
        }
        var plot = ActualModel;
        if (plot == null) return;
        if (plot.Axes == null || (plot.Axes.Count <= 0)) return;
        // Maps the frame number to a screen x through the first axis. On a linear axis spanning
        // frames 0–100 over a plot area from 50 to 450 pixels, frame 25 lands at x = 150.
        double x = plot.Axes[0].Transform(this.CurrentFrame);
        // Outside the plot area's left and right edges nothing is added, so the canvas, already
        // cleared, stays empty.
        if (x >= plot.PlotArea.Left) {
            if (x <= plot.PlotArea.Right) {
                double dy = 5;
                // The line stops dy pixels above the bottom, and the triangle fills that gap. For
                // a top of 10 and a height of 200, ey is 205 and the tip at ey + 5 touches the
                // bottom at 210.
                double ey = plot.PlotArea.Top + plot.PlotArea.Height - dy;
                var ln = new Line {
                    X1 = x,
                    Y1 = plot.PlotArea.Top,
                    X2 = x,
                    Y2 = ey,
                    Stroke = Brushes.DarkOrange,
                    StrokeThickness = 1,
                };
                var py = new Polygon {
                    Stroke = Brushes.DarkOrange,
                    StrokeThickness = 1,
                    Fill = Brushes.DarkOrange,
                };
                py.Points.Add(new Point(x + 2, ey));
                py.Points.Add(new Point(x, ey + dy));
                py.Points.Add(new Point(x - 2, ey));
                tx_ovl.Children.Add(ln);
                tx_ovl.Children.Add(py);
            }
        }
    }
}
/// <summary>
/// values[0] and values[1] must be TimeSpans and values[2] a number. The result is value × first
/// seconds ÷ second seconds, so 300 with 2 s and 4 s gives 150. A zero or negative second span
/// gives 0, and an unset third value returns the int 0 without converting it to targetType.
/// </summary>
internal sealed class ProgressPositionConverter : IMultiValueConverter {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture){
        var fps_clip = (TimeSpan)values[0];
        var fps_movie = (TimeSpan)values[1];
        if (values[2] != DependencyProperty.UnsetValue) {
            var val_num = System.Convert.ToDouble(values[2]);
            var end_frame = fps_movie.TotalSeconds > 0 ? val_num * (fps_clip.TotalSeconds / fps_movie.TotalSeconds) : 0;
            return System.Convert.ChangeType(end_frame, targetType);
        }
        return 0;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
        throw new NotSupportedException();
    }
}
}
