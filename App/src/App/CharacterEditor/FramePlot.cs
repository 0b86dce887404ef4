/*
 * An OxyPlot WPF plot that draws an orange current-frame cursor over its plot area and passes its
 * input on to a shared view model. Its DataContext is expected to be a PlotViewRow, whose
 * ParentModel supplies the current frame and receives the events. Each overridden input handler
 * runs the base handling first. It then hands the view model itself as the origin, the event, and
 * a delegate that calls the same handler on a given plot. After every visual update the cursor
 * overlay is redrawn and focus is moved to the top-left plot.
 */
using cytaRia;
using ixmeDex.Biomech.Plot;
using OxyPlot;
using OxyPlot.Axes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using OxyPlot.Wpf;

namespace App.CharacterEditor
{
    public sealed class FramePlot : Plot
    {
        /// <summary>
        /// Created on the first draw and added to the overlays panel. Later draws reuse it and
        /// clear its children first.
        /// </summary>
        private Canvas overlayCanvas;
        public FramePlot()
        {
            overlayCanvas = null;
            DataContextChanged += delegate
            {
                if (GetViewModel() != null)
                {
                    GetViewModel().SetFocusToTopLeftPlot();
                }
            };
        }

        /// <summary>
        /// Returns null when DataContext is not a PlotViewRow. Every caller in this class checks
        /// for null, so the plot still works on its own without relaying anything.
        /// </summary>
        internal PlotViewModel GetViewModel()
        {
            PlotViewRow row = base.DataContext as PlotViewRow;
            if (row == null)
            {
                return null;
            }
            return row.ParentModel;
        }

        /// <summary>
        /// Falls back to frame 0, so without a view model the cursor sits at x = 0 on the data
        /// axis.
        /// </summary>
        private int GetCurrentFrame()
        {
            if (GetViewModel() == null)
            {
                return 0;
            }
            return GetViewModel().CurrentFrame;
        }

        /// <summary>
        /// Only these keys are handled; OnKeyDown drops any other key before the base handling sees
        /// it.
        /// </summary>
        private static List<Key> navigationKeys = new List<Key>
        {
            Key.A,
            Key.PageDown,
            Key.PageUp,
            Key.Left,
            Key.Right
        };

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            FireToAllPlots(this, e, delegate (FramePlot plot)
            {
                plot.OnMouseWheel(e);
            }, false);
        }

        /// <summary>
        /// When a model exists, the point is ignored: axis 0 is always treated as horizontal and
        /// axis 1 as vertical for zoom and pan.
        /// </summary>
        public override void GetAxesFromPoint(ScreenPoint sp, out OxyPlot.Axes.Axis xaxis, out OxyPlot.Axes.Axis yaxis)
        {
            if (base.ActualModel != null)
            {
                xaxis = base.ActualModel.Axes[0];
                yaxis = base.ActualModel.Axes[1];
                return;
            }
            base.GetAxesFromPoint(sp, out xaxis, out yaxis);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Returns before base.OnKeyDown, so OxyPlot's own key handling never sees other keys.
            if (!IsNavigationKey(e))
            {
                return;
            }
            base.OnKeyDown(e);
            FireToAllPlots(this, e, delegate (FramePlot plot)
            {
                plot.OnKeyDown(e);
            }, false);
        }

        private bool IsNavigationKey(KeyEventArgs e)
        {
            return navigationKeys.Exists((Key key) => e.Key == key);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Mouse down is the only event relayed with setFocus set to true.
            FireToAllPlots(this, e, delegate (FramePlot plot)
            {
                plot.OnMouseDown(e);
            }, true);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            FireToAllPlots(this, e, delegate (FramePlot plot)
            {
                plot.OnMouseUp(e);
            }, false);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            FireToAllPlots(this, e, delegate (FramePlot plot)
            {
                plot.OnMouseMove(e);
            }, false);
        }

        public void FireToAllPlots(FramePlot baseObject, RoutedEventArgs e, Action<FramePlot> action, bool setFocus)
        {
            if (GetViewModel() != null)
                GetViewModel().FireEventToAllPlots(baseObject, e, action, setFocus);
        }

        public override void ShowTracker(TrackerHitResult result)
        {
            // Wraps the hit result together with the model's series before the base tracker shows
            // it.
            base.ShowTracker(new TrackerHitWrapper(result, base.ActualModel.Series));
        }

        protected override void UpdateVisuals()
        {
            base.UpdateVisuals();
            // Drawn after the base update, so the cursor uses the axis transforms that were just
            // recomputed.
            DrawCursorOverlay();
            if (GetViewModel() != null)
            {
                GetViewModel().SetFocusToTopLeftPlot();
            }
        }

        public void DrawCursorOverlay()
        {
            if (overlayCanvas != null)
            {
                overlayCanvas.Children.Clear();
            }
            else
            {
                overlayCanvas = new Canvas();
                overlays.Children.Add(overlayCanvas);
            }
            PlotModel actualModel = base.ActualModel;
            if (actualModel == null)
            {
                return;
            }
            // With no axes, the canvas has already been cleared, so no cursor remains visible.
            if (actualModel.Axes == null || actualModel.Axes.Count <= 0)
            {
                return;
            }
            // Maps the current frame to a screen x through axis 0. Frames outside the visible
            // range fall outside the plot area and draw nothing.
            double x = actualModel.Axes[0].Transform((double)GetCurrentFrame());
            if (x >= actualModel.PlotArea.Left && x <= actualModel.PlotArea.Right)
            {
                // Height of the arrowhead. If the plot area's top is 10 and its height is 200, the
                // line runs from 10 to 205, and a triangle 4 px wide points down to 210.
                double num = 5.0;
                double top = actualModel.PlotArea.Top;
                double num2 = top + actualModel.PlotArea.Height - num;
                Line line = new Line
                {
                    X1 = x,
                    Y1 = actualModel.PlotArea.Top,
                    X2 = x,
                    Y2 = num2,
                    Stroke = Brushes.DarkOrange,
                    StrokeThickness = 1.0
                };
                Polygon polygon = new Polygon
                {
                    Stroke = Brushes.DarkOrange,
                    StrokeThickness = 1.0,
                    Fill = Brushes.DarkOrange
                };
                polygon.Points.Add(new Point(x + 2.0, num2));
                polygon.Points.Add(new Point(x, num2 + num));
                polygon.Points.Add(new Point(x - 2.0, num2));
                overlayCanvas.Children.Add(line);
                overlayCanvas.Children.Add(polygon);
            }
        }
    }
}
