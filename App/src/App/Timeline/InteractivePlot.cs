/*
 * An OxyPlot WPF plot that shares user input with its sibling plots and draws an orange cursor
 * marker at the current frame. Key, mouse-button and wheel events run the base handling first.
 * They are then forwarded through the PlotViewModel reached via the PlotViewRow data context,
 * whose FireEventToAllPlots receives the action to replay on each plot. Each visual update redraws
 * the marker from CurrentFrame and asks the view model to focus the top-left plot, which also
 * happens on every DataContext change.
 */
namespace App.Timeline
{
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Wpf;

    using dorvoVio.Biomech.Plot;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public sealed class InteractivePlot : Plot
    {
        /// <summary>
        /// Created on the first DrawCursorMarker call and reused afterwards, so only one marker
        /// layer is ever added to the overlays.
        /// </summary>
        Canvas orangeCanvas;

        public InteractivePlot()
        {
            orangeCanvas = null;

            this.DataContextChanged += (o, a) =>
            {
                if (GetViewModel() != null)
                {
                    GetViewModel().SetFocusToTopLeftPlot();
                }
            };
        }

        /// <summary>
        /// Only these keys get past OnKeyDown. Next and Prior are WPF's names for PageDown and
        /// PageUp.
        /// </summary>
        static List<Key> _Keys = new List<Key>() { Key.A, Key.Next, Key.Prior, Key.Left, Key.Right };

        #region Protected Routed Event Constructors   
        
        /// <summary>
        /// Null when the DataContext is not a PlotViewRow. Forwarding and focusing then do nothing,
        /// and the current frame reads as 0.
        /// </summary>
        internal PlotViewModel GetViewModel() => (DataContext as PlotViewRow)?.ParentModel;
        private int GetCurrentFrame() => GetViewModel() == null ? 0 : GetViewModel().CurrentFrame;

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            ForwardEventToPlots(this, e, _p => _p.OnMouseWheel(e));
        }

        /// <summary>
        /// Gets the axes associated with the specified screen point.
        /// </summary>
        /// <param name="pt">The point.</param>
        /// <param name="x">The X axis.</param>
        /// <param name="y">The Y axis.</param>
        public override void GetAxesFromPoint(ScreenPoint pt, out Axis x, out Axis y)
        {
            // With a model present the point is ignored and the first two axes are always
            // returned, so the model needs at least two axes. The base lookup runs only when there
            // is no model.
            if (ActualModel != null)
            {
                x = ActualModel.Axes[0];
                y = ActualModel.Axes[1];
                return;
            }
            base.GetAxesFromPoint(pt, out x, out y);
        }

        #endregion

        #region Protected Key Events

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys not in _Keys return before base.OnKeyDown, so neither this plot nor its
            // siblings see them.
            if (!_HandleKey(e))
                return;

            base.OnKeyDown(e);
            ForwardEventToPlots(this, e, _p => _p.OnKeyDown(e));
        }

        private bool _HandleKey(KeyEventArgs e)
        {
            return _Keys.Exists(_k => e.Key == _k);
        }

        #endregion

        #region Protected Mouse Events

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Mouse down is the only forwarded event that passes forceFocus as true.
            ForwardEventToPlots(this, e, _p => _p.OnMouseDown(e), forceFocus: true);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ForwardEventToPlots(this, e, _p => _p.OnMouseUp(e));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            GetViewModel()?.FireEventToAllPlots(this, e, _p => _p.OnMouseMove(e));
        }

        #endregion

        public void ForwardEventToPlots(InteractivePlot sender, RoutedEventArgs e, Action<InteractivePlot> _method, bool forceFocus = false)
        {
            var pvm = GetViewModel();
            pvm?.FireEventToAllPlots(sender, e, _method, forceFocus);
        }

        public override void ShowTracker(TrackerHitResult hit)
        {
            var pw = hit;
            // The hit is wrapped together with all of the model's series before the base shows it.
            base.ShowTracker(new SeriesTrackerResult(pw, ActualModel.Series));
        }

        protected override void UpdateVisuals()
        {
            base.UpdateVisuals();
            DrawCursorMarker();
            if (GetViewModel() != null)
            {
                GetViewModel().SetFocusToTopLeftPlot();
            }
        }

        public void DrawCursorMarker()
        {
            if (orangeCanvas != null)
            {
                // Clearing happens before the early return below, so a model without axes leaves
                // no stale marker behind.
                orangeCanvas.Children.Clear();
            }
            else
            {
                orangeCanvas = new Canvas();
                overlays.Children.Add(orangeCanvas);
            }
            var plotModel = ActualModel;
            if (plotModel == null || plotModel.Axes == null || plotModel.Axes.Count <= 0)
            {
                return;
            }
            // The frame number is mapped to a screen x through the first axis. Frames outside the
            // visible range land outside the plot area and draw nothing.
            var position = plotModel.Axes[0].Transform(GetCurrentFrame());
            var num1 = position;
            var plotArea = plotModel.PlotArea;
            if (num1 >= plotArea.Left)
            {
                if (position <= plotModel.PlotArea.Right)
                {
                    var b = 5;
                    // For example, Top 10 and Height 100 give bottom 105. The line then runs from
                    // y 10 to 105, and the triangle's tip reaches 110, the plot area's bottom
                    // edge.
                    var bottom = plotModel.PlotArea.Top + plotModel.PlotArea.Height - b;
                    var line = new Line
                    {
                        X1 = position,
                        Y1 = plotModel.PlotArea.Top,
                        X2 = position,
                        Y2 = bottom,
                        Stroke = Brushes.DarkOrange,
                        StrokeThickness = 1.0
                    };
                    var polygon = new Polygon
                    {
                        Stroke = Brushes.DarkOrange,
                        StrokeThickness = 1.0,
                        Fill = Brushes.DarkOrange
                    };
                    // A triangle 4 pixels wide whose apex points down to bottom + b.
                    polygon.Points.Add(new Point(position + 2.0, bottom));
                    polygon.Points.Add(new Point(position, bottom + b));
                    polygon.Points.Add(new Point(position - 2.0, bottom));
                    orangeCanvas.Children.Add(line);
                    orangeCanvas.Children.Add(polygon);
                }
            }
        }
    }
}
