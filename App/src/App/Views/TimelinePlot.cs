/*
 * An OxyPlot WPF plot that keeps a group of plots in step. Mouse input and a small set of keys are
 * handled locally and then passed to the plot view model's FireEventToAllPlots, together with a
 * delegate that replays the same event on each plot. The view model comes from a PlotViewRow
 * DataContext; without one, forwarding is skipped and the current frame reads as 0. After every
 * visual update, an orange vertical marker with a triangle is drawn at the current frame on an
 * overlay canvas, and the view model is asked to focus the top-left plot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using OxyPlot.Wpf;

namespace App.Views {
    public sealed class TimelinePlot : OxyPlot.Wpf.Plot
    {
        public TimelinePlot()
        {
            markerCanvas = null;
            this.DataContextChanged += HandleDataContextChanged;
        }

        /// <summary>
        /// Only these keys reach the base handler and are forwarded; OnKeyDown ignores every other
        /// key entirely.
        /// </summary>
        static List<Key> forwardedKeys = new List<Key>()
        {
            Key.A,
            Key.PageDown,
            Key.PageUp,
            Key.Left,
            Key.Right,
        };

        internal dorvoVio.Biomech.Plot.PlotViewModel GetPlotViewModel()
        {
            var plotViewRow = this.DataContext as dorvoVio.Biomech.Plot.PlotViewRow;
            if (plotViewRow == null)
            {
                return null;
            }
            return plotViewRow.ParentModel;
        }

        int GetCurrentFrame()
        {
            if (GetPlotViewModel() == null)
            {
                return 0;
            }
            return GetPlotViewModel().CurrentFrame;
        }

        /// <summary>
        /// Runs whenever the DataContext changes, so a newly bound row requests focus on the
        /// top-left plot again.
        /// </summary>
        void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (GetPlotViewModel() != null)
            {
                GetPlotViewModel().SetFocusToTopLeftPlot();
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            ForwardEvent(this, e, (plot) => { plot.OnMouseWheel(e); }, false);
        }

        /// <summary>
        /// When a model exists, the first two axes are always used as x and y, whatever the point.
        /// </summary>
        public override void GetAxesFromPoint(OxyPlot.ScreenPoint sp, out OxyPlot.Axes.Axis xaxis, out OxyPlot.Axes.Axis yaxis)
        {
            if (this.ActualModel != null)
            {
                xaxis = this.ActualModel.Axes[0];
                yaxis = this.ActualModel.Axes[1];
            }
            else
            {
                base.GetAxesFromPoint(sp, out xaxis, out yaxis);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!IsForwardedKey(e))
            {
                return;
            }

            base.OnKeyDown(e);
            ForwardEvent(this, e, (plot) => { plot.OnKeyDown(e); }, false);
        }

        bool IsForwardedKey(KeyEventArgs e)
        {
            return forwardedKeys.Exists(x => e.Key == x);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Mouse down is the only forwarded event that passes setCellFocus as true.
            ForwardEvent(this, e, (plot) => { plot.OnMouseDown(e); }, true);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ForwardEvent(this, e, (plot) => { plot.OnMouseUp(e); }, false);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ForwardEvent(this, e, (plot) => { plot.OnMouseMove(e); }, false);
        }

        public void ForwardEvent(TimelinePlot plot, RoutedEventArgs eventArg, Action<TimelinePlot> op, bool setCellFocus)
        {
            if (GetPlotViewModel() != null)
                GetPlotViewModel().FireEventToAllPlots(plot, eventArg, op, setCellFocus);
        }

        public override void ShowTracker(OxyPlot.TrackerHitResult tr)
        {
            // Wraps the hit result together with the model's series before display.
            base.ShowTracker(new SeriesTrackerResult(tr, this.ActualModel.Series));
        }

        /// <summary>
        /// Created on the first draw and added to the overlays once; later draws clear and reuse
        /// it, so old markers don't pile up.
        /// </summary>
        Canvas markerCanvas;

        protected override void UpdateVisuals()
        {
            base.UpdateVisuals();
            DrawCurrentFrameMarker();

            if (GetPlotViewModel() != null)
            {
                GetPlotViewModel().SetFocusToTopLeftPlot();
            }
        }

        public void DrawCurrentFrameMarker()
        {
            if (markerCanvas != null)
            {
                markerCanvas.Children.Clear();
            }
            else
            {
                markerCanvas = new System.Windows.Controls.Canvas();
                this.overlays.Children.Add(markerCanvas);
            }

            var model = this.ActualModel;
            if (model == null || model.Axes == null || model.Axes.Count <= 0)
            {
                return;
            }

            // The current frame number is mapped through the first axis to a screen x coordinate.
            double x0 = model.Axes[0].Transform(GetCurrentFrame());

            // The negated comparison also rejects NaN, because NaN >= Left is false.
            if (!(x0 >= model.PlotArea.Left))
            {
                return;
            }

            if (x0 > model.PlotArea.Right)
            {
                return;
            }

            var tri = new Polygon();
            tri.Stroke = Brushes.DarkOrange;
            tri.StrokeThickness = 1;
            tri.Fill = Brushes.DarkOrange;
            // Builds a triangle 4 px wide and 5 px tall with its tip at the plot bottom; the line
            // below stops 5 px above the bottom, where the triangle begins.
            tri.Points.Add(new System.Windows.Point(x0 + 2, model.PlotArea.Top + model.PlotArea.Height - 5));
            tri.Points.Add(new System.Windows.Point(x0, model.PlotArea.Top + model.PlotArea.Height));
            tri.Points.Add(new System.Windows.Point(x0 - 2, model.PlotArea.Top + model.PlotArea.Height - 5));

            var line = new Line();
            line.X1 = x0;
            line.Y1 = model.PlotArea.Top;
            line.X2 = x0;
            line.Y2 = model.PlotArea.Top + model.PlotArea.Height - 5;
            line.Stroke = Brushes.DarkOrange;
            line.StrokeThickness = 1;

            markerCanvas.Children.Add(line);
            markerCanvas.Children.Add(tri);
        }
    }
}
