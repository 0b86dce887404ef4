/*
 * Builds a grid of line charts from an array of bone metric data and keeps the charts in step with
 * one another. The constructor makes one row per non-null bone and one chart per vector metric.
 * Each chart gets three colored series, one per dimension, and x and y linear axes. Option entries
 * for the column combo box come from the first non-null bone only. Later calls move every chart's
 * frame tracker, pan them together and pass events from one chart to the others, reaching each
 * live chart through its model's `PlotControl`.
 */
using App.Views;
using dorvoVio;
using dorvoVio.Biomech.Plot;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace dorvoVio.Biomech.Plot
{
    class PlotViewModel : INotifyPropertyChanged
    {
        #region public functions and properties

        public const string Title = "zalleLix Biomech Plot";
        /// <summary>
        /// Recommended lower bounds in pixels for one chart, exposed for the view to use when
        /// sizing.
        /// </summary>
        public static readonly int MinimumPlotWidthRecommended  = 250; // min width and height of single plot so it still looks OK visually
        public static readonly int MinimumPlotHeightRecommended = 150;

        public int NumberOfColumns {
            get { return _numberOfColumns; }
            private set { _numberOfColumns = value; }
        }

        public int NumberOfRows {
            get { return _numberOfRows; }
            private set { _numberOfRows = value; }
        }


        public int CurrentFrame {
            get { return currentFrame; }
            // Raises `PropertyChanged` on every set, even when the value is unchanged, so bound
            // trackers redraw each time.
            set {
                currentFrame = value;
                NotifyPropertyChanged(CurrentFramePropName);
            }
        }

        public ObservableCollection<PlotViewRow> PlotRowsList
        {
            get { return plotRowsList; }
            private set { plotRowsList = value; }
        }

        public ObservableCollection<PlotColumnOption> ColumnOptions
        {
            get { return columnOptions; }
            private set { columnOptions = value; }
        }

        /// <summary>
        /// Starts true in the constructor and is cleared once `SetFocusToTopLeftPlot` has focused a
        /// chart, so focus is moved at most once.
        /// </summary>
        public bool NeedToSetFocus
        {
            get { return needToSetFocus; }
            set { needToSetFocus = value; }
        }



        /// <summary>
        /// Throws on a null array. Null entries inside it are skipped when building rows, yet they
        /// are still counted in `NumberOfRows`.
        /// </summary>
        public PlotViewModel(BoneMetricValue[] bonesData, int currentFrame)
        {
            if (bonesData == null)
                throw new ArgumentNullException("boneDataCollection shouldn't be null");

            MultiPlotActionStarted = false;
            NeedToSetFocus = true;

            NumberOfRows = bonesData.Length;
            NumberOfColumns = 0;
            CurrentFrame = currentFrame;

            PlotRowsList = new ObservableCollection<PlotViewRow>();
            ColumnOptions = new ObservableCollection<PlotColumnOption>();

            //Getting the number of columns from the non-empty bone data objects
            foreach (BoneMetricValue data in bonesData)
            {
                if (data == null)
                    continue;
                // `NumberOfColumns` ends as the largest metric count over the non-null entries.
                // For counts 2, 5 and 3 it becomes 5.
                if (data.MetricsCount() > NumberOfColumns)
                    NumberOfColumns = data.GetMetricsCount();
            }

            // With no metrics at all, the constructor stops here and leaves both collections
            // empty.
            if (NumberOfColumns <= 0)
                return;

            bool firstPlotRow = true;
            foreach (BoneMetricValue currData in bonesData)
            {
                if (currData == null) continue;

                PlotViewRow PlotRow = new PlotViewRow(currData.Bone.Name, this);
                PlotRowsList.Add(PlotRow);

                foreach (BoneChannel olderAnkleData in currData)
                {
                    // Only metrics flagged as the current vector get a chart. Other metrics of the
                    // bone are skipped.
                    if (!olderAnkleData.GetBoneMetric().IsCurrentVector()) continue;

                    if(string.IsNullOrEmpty(olderAnkleData.BoneName)) throw new ArgumentNullException("ColumnName shouldn't be null");
                    // One series is drawn per dimension at indices 0, 1 and 2, so any other
                    // dimension count is rejected.
                    if(olderAnkleData.GetDimensionCount() != 3) throw new ArgumentException("The OxyPlotLib only support 3-D plots");

                    PlotModel pm = new PlotModel(null, null);
                    // Margins are given in the order left, top, right, bottom. This leaves 20 px
                    // for the left and bottom axis labels.
                    pm.PlotMargins = new OxyThickness(20, 4, 4, 20);
                    PlotRow.AddPlotModel(olderAnkleData.GetBoneMetric(), pm);

                    // Series order fixes the colors: dimension 0 uses the flexion color, 1 uses
                    // the abduction/adduction color and 2 uses the in/out color.
                    AddSeriesToPlotModel(pm, olderAnkleData, 0, GetOxyColorFromColor(GizmoPalette.flexiaColor));
                    AddSeriesToPlotModel(pm, olderAnkleData, 1, GetOxyColorFromColor(GizmoPalette.abductionAdductionColor));
                    AddSeriesToPlotModel(pm, olderAnkleData, 2, GetOxyColorFromColor(GizmoPalette.inoutColor));
                    
                    // Build the axes
                    LinearAxis yAxis = new LinearAxis(AxisPosition.Left, null);
                    // The vertical axis cannot be zoomed or panned, so user navigation changes the
                    // frame range only.
                    yAxis.IsZoomEnabled = false;
                    yAxis.IsPanEnabled = false;
                    LinearAxis xAxis = new LinearAxis(AxisPosition.Bottom, null);
                    xAxis.IsShiftEnabledDuringWheelZoom = false;
                    pm.Axes.Add(xAxis);
                    pm.Axes.Add(yAxis);

                    //create the list to the columns combo box
                    if (firstPlotRow)
                        ColumnOptions.Add(new PlotColumnOption(this, olderAnkleData.GetBoneMetric(), currData.IndexOf(olderAnkleData)));
                }
                // Cleared after the first non-null bone, so the column options reflect that bone's
                // metrics and their positions.
                firstPlotRow = false;
            }
        }

        private OxyPlot.OxyColor GetOxyColorFromColor(SharpDX.Color color)
        {
            // Packs the SharpDX color into a 32-bit integer and reads it as the unsigned value
            // OxyPlot uses for a color.
            return OxyPlot.OxyColor.FromUInt32((uint)color.ToBgra());
        }

        private void AddSeriesToPlotModel(PlotModel PlotModel, BoneChannel values, int dimentionIndex, OxyPlot.OxyColor color)
        {
            // The lambda turns an absolute frame into a zero-based sample index. With start frame
            // 100, frame 105 reads element 5 of the named series.
            AddSeriesToPlotModel(PlotModel, values.GetSerieName(dimentionIndex), values.GetStartFrame(), values.EndFrame, frame => values[values.GetSerieName(dimentionIndex)][frame - values.GetStartFrame()], color);
        }

        private void AddSeriesToPlotModel(PlotModel PlotModel, string name, int startFrame, int endFrame, Func<int, double> getValueByFrameFunc, OxyPlot.OxyColor seriesColor)
        {
            OxyPlot.Series.LineSeries MedicMetricSerie = new LineSeries(name);
            MedicMetricSerie.Color = seriesColor;
            // The range is inclusive at both ends, so frames 100 to 104 give 5 points whose X
            // values are the frame numbers.
            for (int i = startFrame; i <= endFrame; i++)
            {
                MedicMetricSerie.Points.Add(new DataPoint(i, getValueByFrameFunc(i)));
            }
            PlotModel.Series.Add(MedicMetricSerie);
        }

        #region multi plot actions
        /// <summary>
        /// Re-entrancy guard. While an action runs on the other charts, any event it raises that
        /// calls back here returns at once instead of spreading again.
        /// </summary>
        private bool MultiPlotActionStarted { get; set; }

        public void FireEventToAllPlots(PlotView callingPlot, RoutedEventArgs e, Action<PlotView> action, bool returnFocusToCallingPlot)
        {
            if (MultiPlotActionStarted) return;
            MultiPlotActionStarted = true;

            ApplyActionToAllPlots(plot =>
            {
                if (callingPlot == plot) return;
                // `Handled` is saved and cleared so each other chart's handler processes the
                // event. It is then restored so the caller sees its original state.
                bool handled = e.Handled;
                e.Handled = false;
                action(plot);
                e.Handled = handled;
            });

            // The calling chart is skipped in the loop and can take back focus afterwards if the
            // caller asks.
            if (returnFocusToCallingPlot)
                callingPlot.Focus();

            MultiPlotActionStarted = false;
        }


        public void SetFocusToTopLeftPlot()
        {
            if (!NeedToSetFocus) return;

            var topLeftPlot = GetFirstPlotModel();
            if (topLeftPlot != null)
            {
                var plot = topLeftPlot.PlotControl as PlotView;
                if (plot != null)
                {
                    plot.Focus();
                    NeedToSetFocus = false;
                }
            }
        }

        private void ApplyActionToAllPlots(Action<PlotView> action)
        {
            foreach (var row in PlotRowsList)
            {
                foreach (var m in row.Models)
                    ApplyActionToPlotModel(m, action);
            }
        }

        private void ApplyActionToPlotModel(PlotModel model, Action<PlotView> action)
        {
            if (model == null) return;

            var plot = model.PlotControl as PlotView;
            if (plot != null)
                action(plot);
        }
        #endregion

        public void ShowFrameTracker(int frame)
        {
            CurrentFrame = frame;
            // Every chart is told about the new frame after `CurrentFrame` is set, so each can
            // redraw its tracker at that frame.
            ApplyActionToAllPlots(plot => plot.NotifyNewFrame());
        }

        public void ScrollPlotsToCurrentFrame()
        {
            var firstPlot = GetFirstPlotModel();
            if (firstPlot == null) return;
            // `Axes[0]` is the x axis because the constructor adds it before the y axis. The first
            // series' last point marks the data's right end.
            var xAxis = firstPlot.Axes[0];
            var x1 = xAxis.Transform((double)CurrentFrame);
            var testingSeries = firstPlot.Series[0] as LineSeries;
            var x2 = xAxis.Transform(testingSeries.Points[testingSeries.Points.Count - 1].X);

            //determine the current composite unit length - if the current frame is withing the range of the plot - return (no need to pan), else - do the panning
            if ((x1 > xAxis.ScreenMin.X) && (x1 < xAxis.ScreenMax.X)) return;
            // Sets the pan so the current frame lands 10 px right of the left edge. With ScreenMin
            // 20 and x1 530 the pan is -500, putting the frame at 30.
            double panToRightFactor = -(x1 - xAxis.ScreenMin.X - 10); // 10 px to the left of the frame tracker
            // Measures how far the last data point would land short of the right edge. With
            // ScreenMax 400, x2 600 and pan -500 this gives 399 - 600 + 500 = 299.
            double testBoundary = (xAxis.ScreenMax.X - 1) - x2 - panToRightFactor; //Pan can exceed the right boundary only
            // A positive gap reduces the pan, from -500 to -201 in that example, so the data's end
            // sits at the right edge instead of leaving empty space.
            if (testBoundary > 0) { panToRightFactor += testBoundary; }
            ApplyActionToAllPlots(plot =>
            {
                // The same pixel pan goes to every chart's x axis, and each chart is redrawn
                // without refreshing its data.
                var xAx = plot.ActualModel.Axes[0];
                xAx.Pan(panToRightFactor);
                plot.ActualModel.InvalidatePlot(false);
            });
        }
        #endregion

        #region private functions

        // Returns the metric type that is the "Value" of the Menu Item which it's index is 'index'...
        public BoneMetric.BoneMetricType GetMetricTypeByIndex(int index)
        {
            // Searches by the option's stored index, not by its position in the collection.
            foreach (PlotColumnOption spo in ColumnOptions)
            {
                if (spo.GetIndex() == index)
                    return spo.GetBoneMetric().GetMetricType();
            }
            // Reached when no option carries the requested index.
            throw new IndexOutOfRangeException("WTF! No option was found in the given index!");
        }

        private PlotModel GetFirstPlotModel()
        {
            // Returns null when there are no rows or no options, and callers check for that.
            if (PlotRowsList.Count <= 0 || ColumnOptions.Count <= 0)
                return null;
            //Find the first plot model using the minimal menu-item-index:
            var min = ColumnOptions[0];
            foreach (var spo in ColumnOptions)
            {
                if (spo.GetIndex() < min.GetIndex())
                    min = spo;
            }
            // The top-left chart is the first row's model for the option with the smallest index.
            return PlotRowsList[0].GetModel(min.GetBoneMetric().GetMetricType());
        }
        #endregion

        #region data members

        //Used for INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;

        public const string CurrentFramePropName = "CurrentFrame";

        /// <summary>
        /// Sends no notification when nothing has subscribed.
        /// </summary>
        private void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private int currentFrame;
        private int _numberOfColumns;
        private int _numberOfRows;

        //All the plots. Supporting binding:
        private ObservableCollection<PlotViewRow> plotRowsList;
        /// <summary>
        /// Backs `NeedToSetFocus`.
        /// </summary>
        private bool needToSetFocus;

        //All the options to show. Supporting binding:
        private ObservableCollection<PlotColumnOption> columnOptions;
        #endregion
    }
}
