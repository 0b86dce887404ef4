/*
 * Extends the OxyPlot WPF plot so that each mouse event and each accepted key is first handled by
 * the base plot and then passed to the containing PlotViewModel. That view model is found through
 * the DataContext, a PlotViewRow, via its ParentModel. It receives the event together with a
 * lambda that runs the same handler on a given plot. After each visual update the plot draws an
 * orange marker at the view model's current frame in an overlay canvas, then asks the view model
 * to focus its top-left plot.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Wpf;
using ixmeDex.Biomech.Plot;

namespace App.Views
{
    public sealed class InteractivePlot : Plot
    {
        /// <summary>
        /// Created on the first RedrawCursor and added to the overlays once; later redraws only
        /// clear its children.
        /// </summary>
        private Canvas                          mCurrentFrameIndicator;

        public InteractivePlot()
        {
            mCurrentFrameIndicator = null;
            this.DataContextChanged += OnDataContextChanged;
        }
        
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            ForwardEventToViewModel(this, e, (InteractivePlot plot) => { plot.OnMouseWheel(e); }, false);
        }   
    
        /// <summary>
        /// When a model exists, the point is ignored and the model's first two axes are returned as
        /// x and y.
        /// </summary>
        public override void GetAxesFromPoint(ScreenPoint pt, out OxyPlot.Axes.Axis xaxis, out OxyPlot.Axes.Axis yaxis)
        {
            if (ActualModel != null)
            {
                xaxis = ActualModel.Axes[0];
                yaxis = ActualModel.Axes[1];
            }
            else
            {
                base.GetAxesFromPoint(pt, out xaxis, out yaxis);
            }
        }

        /// <summary>
        /// Keys not in this list return before the base handler runs, so the plot neither handles
        /// nor forwards them.
        /// </summary>
        static List<Key> lKeys = new List<Key>() { Key.A, Key.PageDown, Key.PageUp, Key.Left, Key.Right };
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!IsPlotKey(e))
                return;
            base.OnKeyDown(e);
            ForwardEventToViewModel(this, e, (InteractivePlot plot) => { plot.OnKeyDown(e); }, false);
        }

        bool IsPlotKey(KeyEventArgs e)
        {
            return lKeys.Exists(key => e.Key == key);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Mouse down is the only forwarded event that passes shareFocus as true.
            ForwardEventToViewModel(this, e, (InteractivePlot plot) => { plot.OnMouseDown(e); }, true);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ForwardEventToViewModel(this, e, (InteractivePlot plot) => { plot.OnMouseUp(e); }, false);
        }
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Relayed through ForwardEventToViewModel like the other input handlers.
            ForwardEventToViewModel(this, e, (InteractivePlot plot) => { plot.OnMouseMove(e); }, false);
        }        
        /// <summary>
        /// If the DataContext is not a PlotViewRow, the event stops here after the base handler has
        /// already run.
        /// </summary>
        public void ForwardEventToViewModel(InteractivePlot sender, RoutedEventArgs e, Action<InteractivePlot> action, bool shareFocus)
        {
            PlotViewModel viewModel = GetViewModel();
            if (viewModel == null)
                return;
            viewModel.FireEventToAllPlots(sender, e, action, shareFocus);
        }

        // Helper method to find our containing view model
        internal PlotViewModel GetViewModel()
        {
            PlotViewRow row = this.DataContext as PlotViewRow;
            if (row == null)
                return null;
            return row.ParentModel;
        }
        /// <summary>
        /// Falls back to frame 0 when no view model is found, so the marker is then drawn at x-axis
        /// value 0.
        /// </summary>
        int CurrentFrameIndex
        {
            get
            {
                if (GetViewModel() == null)
                    return 0;
                else
				    return GetViewModel().CurrentFrame;
            }
        }
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs arg)
        {
            if (GetViewModel() != null)
            {
                GetViewModel().SetFocusToTopLeftPlot();
            }
        }
        public override void ShowTracker(OxyPlot.TrackerHitResult trackerHitResult)
        {
            // Wraps the hit result together with a collection over the model's series before the
            // base shows the tracker.
            base.ShowTracker(new SeriesTrackerHitResult(trackerHitResult, new System.Collections.ObjectModel.Collection<OxyPlot.Series.Series>(ActualModel.Series)));
        }
        protected override void UpdateVisuals()
        {
            base.UpdateVisuals();
            RedrawCursor();
            if (GetViewModel() != null)
            {
                GetViewModel().SetFocusToTopLeftPlot();
            }
        }
        /// <summary>
        /// Draws an indicator for the current timeline frame (CurrentFrame) in the plot
        /// </summary>
        public void RedrawCursor()
        {
            if (mCurrentFrameIndicator != null)
                mCurrentFrameIndicator.Children.Clear();
            else
            {
                mCurrentFrameIndicator = new Canvas();
                overlays.Children.Add(mCurrentFrameIndicator);
            }

            var model = ActualModel;
            if (model == null || model.Axes == null || model.Axes.Count <= 0)
                return;

            // The frame index is used as an x-axis data value; if it maps outside the plot area,
            // the canvas stays empty after the clear.
            var x = model.Axes[0].Transform(CurrentFrameIndex);
            if (x < model.PlotArea.Left || x > model.PlotArea.Right)
                return;

            double marginFromTop = 5;
            var l = new System.Windows.Shapes.Line();
            l.X1 = x;
            l.Y1 = model.PlotArea.Top;
            // Example: with top 10 and height 100, the line runs from y 10 to 105, and the 4 px
            // wide triangle below it points down to 110, the bottom of the plot area.
            double indicatorBottom = model.PlotArea.Top + model.PlotArea.Height - marginFromTop;
            l.X2 = x;
            l.Y2 = indicatorBottom;
            l.Stroke = Brushes.DarkOrange;
            l.StrokeThickness = 1;
            var triangle = new System.Windows.Shapes.Polygon();
            triangle.Stroke = Brushes.DarkOrange;
            triangle.StrokeThickness = 1;
            triangle.Fill = Brushes.DarkOrange;
            triangle.Points.Add(new System.Windows.Point(x + 2, indicatorBottom));
            triangle.Points.Add(new System.Windows.Point(x, indicatorBottom + marginFromTop));
            triangle.Points.Add(new System.Windows.Point(x - 2, indicatorBottom));

            mCurrentFrameIndicator.Children.Add(l);
            mCurrentFrameIndicator.Children.Add(triangle);
        }
    }
}
