/*
 * Draws a plot that forwards its input to sibling plots and overlays an orange marker at the
 * current frame. It finds the shared PlotViewModel through the PlotViewRow set as its DataContext.
 * Mouse events, and key events for a few keys, run locally first and are then handed to that view
 * model's FireEventToAllPlots along with an action that replays them on each plot. After every
 * visual update, the marker is redrawn from the view model's CurrentFrame and focus is sent back
 * to the top-left plot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ixmeDex.Biomech.Plot;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using Point = System.Windows.Point;

namespace ActorSetupWizard
{
    public sealed class LinkedPlot : Plot
    {
        /// <summary>
        /// Created on the first draw, added to the overlays and reused afterwards; its children are
        /// cleared at every redraw, so at most one marker is shown.
        /// </summary>
        private Canvas frameMarkerCanvas;

        public LinkedPlot()
        {
            frameMarkerCanvas = null;
            this.DataContextChanged += OnDataContextChanged;
        }
        
        /// <summary>
        /// Key.Next and Key.Prior are WPF's names for PageDown and PageUp; OnKeyDown ignores every
        /// key not in this list.
        /// </summary>
        private static List<Key> handledKeys = new List<Key>()
        {
            Key.A, Key.Next,Key.Prior,Key.Left,Key.Right
        };

        /// <summary>
        /// Returns null when DataContext is not a PlotViewRow, and every caller then skips the
        /// shared behaviour.
        /// </summary>
        internal PlotViewModel GetPlotViewModel()
        {
            var dctx = DataContext as PlotViewRow;
            if (dctx == null)
                return null;
            return dctx.ParentModel;
        }

        /// <summary>
        /// Without a view model the marker is placed at axis value 0.
        /// </summary>
        private int GetCurrentFrame()
        {
            if (GetPlotViewModel()== null)
                return 0;
            return GetPlotViewModel().CurrentFrame;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(GetPlotViewModel()!=null)
                GetPlotViewModel().SetFocusToTopLeftPlot();

        }
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            FireEventToAllPlots(this, e, (p) => p.OnMouseWheel(e), false);
        }

        /// <summary>
        /// Whenever a model exists, the first two axes are returned whatever the point is, so zoom
        /// and pan always act on the main x and y axes.
        /// </summary>
        public override void GetAxesFromPoint(ScreenPoint point,out Axis xAxis,out Axis yAxis)
        {
            if (ActualModel != null)
            {
                xAxis = ActualModel.Axes[0];
                yAxis = ActualModel.Axes[1];
            }
            else
                base.GetAxesFromPoint(point,out xAxis,out yAxis);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {           
            // Keys that are not listed return here, so neither the base handling nor the
            // forwarding runs for them.
            if(!IsHandledKey(e))
                return;

            base.OnKeyDown(e);
            FireEventToAllPlots(this, e, (p) => p.OnKeyDown(e), false);
        }

        private bool IsHandledKey(KeyEventArgs e)
        {
            return handledKeys.Exists((k) => e.Key == k);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Mouse down is the only forwarded event that passes true for the focus argument.
            FireEventToAllPlots(this, e, (p) => p.OnMouseDown(e), true);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            FireEventToAllPlots(this, e, (p) => p.OnMouseUp(e), false);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Like the other handlers, this forwards through FireEventToAllPlots.
            FireEventToAllPlots(this,e, (p) => p.OnMouseMove(e), false);
        }
        public void FireEventToAllPlots(LinkedPlot source, RoutedEventArgs args, System.Action<LinkedPlot> action, bool focus)
        {
            // With no view model the event is handled only by this plot.
            var vm = GetPlotViewModel();
            if (vm != null)
                vm.FireEventToAllPlots(source, args, action, focus);
        }
        public override void ShowTracker(TrackerHitResult e)
        {
            // Passes the model's series along with the hit so the tracker can show every series.
            base.ShowTracker(new SeriesTrackerHitResult(e, ActualModel.Series));
        }
        protected override void UpdateVisuals()
        {
            base.UpdateVisuals();

            // Redrawing after the base update keeps the marker in step with axis changes such as
            // zoom or pan.
            DrawCurrentFrameMarker();
            if (GetPlotViewModel() != null)
                GetPlotViewModel().SetFocusToTopLeftPlot();
        }
        public void DrawCurrentFrameMarker()
        {
            
            if (frameMarkerCanvas != null)
                frameMarkerCanvas.Children.Clear();
            else
            {
                frameMarkerCanvas = new Canvas();
                overlays.Children.Add(frameMarkerCanvas);
            }
            var model = ActualModel;
            if (model == null || model.Axes == null || model.Axes.Count<=0)
                return;
            // Axis 0 turns the frame number into a screen x coordinate, despite the name y.
            var y = model.Axes[0].Transform(GetCurrentFrame());            
            // A frame outside the horizontal plot bounds leaves the already cleared canvas empty.
            if (y >= model.PlotArea.Left && y <= model.PlotArea.Right)
            {
                var h = 5;
                
                // With Top 10 and Height 100, end is 105, so the line runs from 10 to 105 and the
                // triangle's tip lands at 110, the bottom of the plot area.
                var end = model.PlotArea.Top + model.PlotArea.Height - h;

                Line l = new Line();
                l.X1 = y;
                l.Y1 = model.PlotArea.Top;
                l.X2 = y;
                l.Y2 = end;
                l.Stroke = Brushes.DarkOrange;
                l.StrokeThickness = 1;

                Polygon t= new Polygon();
                t.Stroke =  Brushes.DarkOrange;
                t.StrokeThickness = 1;
                t.Fill = Brushes.DarkOrange;
                // These points form a triangle 4 pixels wide that points down, with its tip h
                // pixels below end.
                t.Points.Add( new Point(y + 2, end));
                t.Points.Add(new Point(y, end + h));
                t.Points.Add(new Point(y - 2, end));

                frameMarkerCanvas.Children.Add(l);
                frameMarkerCanvas.Children.Add(t);
                
            }
            
        }
    }
}
