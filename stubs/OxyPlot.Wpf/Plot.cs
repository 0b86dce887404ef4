// Stand-in for the OxyPlot.Wpf plot view control: holds its model and an overlay canvas, draws nothing.
using System.Windows.Controls;
using OxyPlot.Axes;

namespace OxyPlot.Wpf
{
    public class Plot : Control, IPlotView
    {
        private PlotModel model;

        /// <summary>
        /// Canvas on top of the plot where subclasses put their own marks.
        /// </summary>
        protected Canvas overlays = new Canvas();

        public PlotModel Model
        {
            get => model;
            set
            {
                if (model != null)
                    ((IPlotModel)model).AttachPlotView(null);
                model = value;
                if (model != null)
                    ((IPlotModel)model).AttachPlotView(this);
                InvalidatePlot(true);
            }
        }

        public PlotModel ActualModel => model;

        Model IView.ActualModel => model;

        IController IView.ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        public virtual void GetAxesFromPoint(ScreenPoint pt, out Axis xaxis, out Axis yaxis)
        {
            if (model != null)
            {
                model.GetAxesFromPoint(pt, out xaxis, out yaxis);
                return;
            }
            xaxis = null;
            yaxis = null;
        }

        public virtual void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void HideTracker()
        {
        }

        public void InvalidatePlot(bool updateData = true)
        {
            if (model != null)
                ((IPlotModel)model).Update(updateData);
            UpdateVisuals();
        }

        protected virtual void UpdateVisuals()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void SetClipboardText(string text)
        {
        }
    }
}
