/*
 * Builds a grid of line charts for biomechanics data, with one row per bone and one chart per
 * vector metric, each chart holding three series for the X, Y and Z tracks. The constructor fills
 * the rows and charts from the bone channel lists. Column options come from the first usable bone
 * only and are later used to find the top-left chart. The view model also keeps the current frame,
 * which it announces through property-change events. Interactive plots call back into it to mirror
 * an input event onto every other plot, redraw the frame cursor, and pan every chart so the
 * current frame is in view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using App.Views;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SharpDX;

namespace ixmeDex.Biomech.Plot
{
    internal class PlotViewModel : INotifyPropertyChanged
    {
        #region Members

        public const string Title = @"Biomech Plot";
        public const string CurrentFramePropName = "CurrentFrame";
        public static readonly int MinimumPlotWidthRecommended = 250;
        public static readonly int MinimumPlotHeightRecommended = 150;

        /// <summary>
        /// Only raised in the constructor, to the item count of a bone whose active count beats the
        /// current value.
        /// </summary>
        private int numberOfColumns;
        private int numberOfRows;
        private int currentFrame;
        private ObservableCollection<PlotViewRow> plotRows;
        private ObservableCollection<PlotVisibilityState> columnOptions;
        /// <summary>
        /// Starts true so that the first SetFocusToTopLeftPlot call that finds an attached plot
        /// focuses it; after that it stays false until set again.
        /// </summary>
        private bool needToSetFocus;
        /// <summary>
        /// Re-entrancy guard for FireEventToAllPlots, set only while an event is being mirrored to
        /// the other plots.
        /// </summary>
        private bool multiPlotActionStarted;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Obvious Methods

        public PlotViewModel(BoneChannelList[] bonesData, int currentFrame)
        {
            if (bonesData == null)
                throw new ArgumentNullException(nameof(bonesData));

            this.multiPlotActionStarted = false;
            this.needToSetFocus = true;

            // Counts every entry, null ones included, while PlotRowsList below gets a row only for
            // non-null entries.
            this.NumberOfRows = bonesData.Length;
            this.NumberOfColumns = 0;
            this.CurrentFrame = currentFrame;

            this.PlotRowsList = new ObservableCollection<PlotViewRow>();
            this.ColumnOptions = new ObservableCollection<PlotVisibilityState>();

            foreach (var boneData in bonesData)
            {
                if (boneData != null)
                {
                    if (boneData.CountActive() > NumberOfColumns)
                        NumberOfColumns = boneData.CountItems();
                }
            }

            // With no columns, the row and option collections stay empty, so GetFirstPlotModel
            // later returns null.
            if (NumberOfColumns <= 0)
                return;

            // Column options are taken from the first non-null bone only, because every row is
            // expected to have the same metric columns.
            var addOption = true;
            for (var i = 0; i < bonesData.Length; i++)
            {
                var boneData = bonesData[i];
                if (boneData == null)
                    continue;

                var row = new PlotViewRow(boneData.GetBone().Name, this);
                this.PlotRowsList.Add(row);

                foreach (var metricValues in boneData)
                {
                    if (metricValues.GetSource().IsCurrentVector())
                    {
                        if (string.IsNullOrEmpty(metricValues.BoneName))
                            throw new ArgumentNullException(nameof(metricValues.BoneName));

                        // Exactly three tracks are needed because the chart always draws three
                        // series, coloured red, green and blue for indices 0 to 2.
                        if (metricValues.GetTrackCount() != 3)
                            throw new ArgumentException(@"Only XYZ data needed");

                        var model = new PlotModel();
                        model.PlotMargins = new OxyThickness(20, 4, 4, 20);
                        row.AddPlotModel(metricValues.GetSource(), model);

                        AddSeriesToPlotModel(model, metricValues, 0, GetOxyColorFromColor(ColorPalettes.RedAccent));
                        AddSeriesToPlotModel(model, metricValues, 1, GetOxyColorFromColor(ColorPalettes.GreenAccent));
                        AddSeriesToPlotModel(model, metricValues, 2, GetOxyColorFromColor(ColorPalettes.BlueAccent));

                        var frameTrackerAxis = new LinearAxis { Position = AxisPosition.Left, IsZoomEnabled = false, IsPanEnabled = false };
                        var xaxis = new LinearAxis { Position = AxisPosition.Bottom };
                        // The bottom axis is added first, so it is Axes[0], the axis that
                        // ScrollPlotsToCurrentFrame reads and pans.
                        model.Axes.Add(xaxis);
                        model.Axes.Add(frameTrackerAxis);

                        if (addOption)
                        {
                            this.ColumnOptions.Add(new PlotVisibilityState(this, metricValues.GetSource(), boneData.IndexOf(metricValues)));
                        }
                    }
                }

                // Cleared only after a non-null bone, because null entries skip this line through
                // the continue above.
                addOption = false;
            }
        }

        #endregion

        #region Obvious Properties

        public int NumberOfColumns
        {
            get => numberOfColumns;
            private set => numberOfColumns = value;
        }

        public int NumberOfRows
        {
            get => numberOfRows;
            private set => numberOfRows = value;
        }

        public int CurrentFrame
        {
            get => currentFrame;
            set
            {
                currentFrame = value;
                // Raised on every set, even when the value is unchanged.
                NotifyPropertyChanged("CurrentFrame");
            }
        }

        public ObservableCollection<PlotViewRow> PlotRowsList
        {
            get => plotRows;
            private set => plotRows = value;
        }

        public ObservableCollection<PlotVisibilityState> ColumnOptions
        {
            get => columnOptions;
            private set => columnOptions = value;
        }

        public bool NeedToSetFocus
        {
            get => needToSetFocus;
            set => needToSetFocus = value;
        }

        #endregion

        #region Private UI Stuff

        private OxyColor GetOxyColorFromColor(Color color)
        {
            // Converts the color through its packed integer value.
            return OxyColor.FromUInt32((uint)color.ToBgra());
        }

        private void AddSeriesToPlotModel(PlotModel PlotModel, BoneChannel values, int dimentionIndex, OxyColor color)
        {
            // The lambda turns an absolute frame into a 0-based track position. For example, with
            // start frame 10 and end frame 12, frames 10, 11 and 12 read positions 0, 1 and 2.
            AddSeriesToPlotModel(PlotModel, values.GetTrackName(dimentionIndex), values.GetStartFrame(),
                values.EndFrame, frameNumber => values[values.GetTrackName(dimentionIndex)][frameNumber - values.GetStartFrame()], color);
        }

        private void AddSeriesToPlotModel(PlotModel PlotModel, string name, int startFrame, int endFrame,
            Func<int, double> getValueByFrameFunc, OxyColor seriesColor)
        {
            var line = new LineSeries { Title = name };
            line.Color = seriesColor;
            // Adds one point per frame, end frame included, with the frame number as X.
            for (var i = startFrame; i <= endFrame; i++)
            line.Points.Add(new DataPoint(i, getValueByFrameFunc(i)));
            PlotModel.Series.Add(line);
        }

        #endregion

        #region Plot Stuff

        private bool MultiPlotActionStarted
        {
            get => multiPlotActionStarted;
            set => multiPlotActionStarted = value;
        }

        public void FireEventToAllPlots(InteractivePlot callingPlot, RoutedEventArgs e, Action<InteractivePlot> action, bool returnFocusToCallingPlot)
        {
            // An action run on another plot can raise the same event, which calls back here. The
            // guard makes those nested calls return, so the event is not mirrored again.
            if (MultiPlotActionStarted)
                return;

            MultiPlotActionStarted = true;
            ApplyActionToAllPlots(plot =>
            {
                if (callingPlot == plot)
                    return;

                // Handled is cleared so that each target plot's handler runs, then restored so the
                // caller still sees its own state.
                var handled = e.Handled;
                e.Handled = false;
                action(plot);
                e.Handled = handled;
            });

            if (returnFocusToCallingPlot)
                callingPlot.Focus();

            MultiPlotActionStarted = false;
        }

        public void SetFocusToTopLeftPlot()
        {
            // If the first plot's view is not attached yet, the flag stays true so that a later
            // call can try again.
            if (NeedToSetFocus)
            {
                var plotModel = GetFirstPlotModel();
                if (plotModel != null)
                {
                    InteractivePlot plot = plotModel.PlotView as InteractivePlot;
                    if (plot != null)
                    {
                        plot.Focus();
                        NeedToSetFocus = false;
                    }
                }
            }
        }

        private void ApplyActionToAllPlots(Action<InteractivePlot> action)
        {
            foreach (var plotRowModel in PlotRowsList)
            {
                foreach (var plotModel in plotRowModel.Models)
                {
                    ApplyActionToPlotModel(plotModel, action);
                }
            }
        }

        private void ApplyActionToPlotModel(PlotModel model, Action<InteractivePlot> action)
        {
            if (model == null)
                return;

            var plot = model.PlotView as InteractivePlot;

            if (plot == null)
                return;

            action(plot);
        }

        public void ShowFrameTracker(int frame)
        {
            CurrentFrame = frame;
            ApplyActionToAllPlots(plot => plot.RedrawCursor());
        }

        public void ScrollPlotsToCurrentFrame()
        {
            var plotModel = GetFirstPlotModel();

            if (plotModel == null)
                return;

            // Axes[0] is the bottom axis from the constructor. This chart's screen mapping is used
            // to work out the offset that every plot is panned by.
            var axis = plotModel.Axes[0];
            var offsetOfFrame = axis.Transform(CurrentFrame);

            var lineplotModel = plotModel.Series[0] as LineSeries;
            var lastFrame = lineplotModel.Points[lineplotModel.Points.Count - 1].X;
            var offsetOfEnd = axis.Transform(lastFrame);

            // A frame strictly inside the visible range needs no scrolling.
            if (offsetOfFrame > axis.ScreenMin.X && offsetOfFrame < axis.ScreenMax.X)
            {
                return;
            }

            // The offset is chosen so that the current frame lands 10 pixels right of the axis
            // start.
            var panOffset = -(offsetOfFrame - axis.ScreenMin.X - 10);

            // If that pan would leave the last point left of the right edge, the pan is reduced so
            // the last point sits at ScreenMax - 1. For example, with ScreenMax 600, the frame at
            // 700 and the end at 800: panOffset is -690, d is 489, the final pan is -201, the end
            // lands at 599 and the frame at 499.
            var d = axis.ScreenMax.X - 1 - offsetOfEnd - panOffset;
            if (d > 0)
                panOffset += d;

            ApplyActionToAllPlots(plot =>
            {
                plot.ActualModel.Axes[0].Pan(panOffset);
                plot.ActualModel.InvalidatePlot(false);
            });
        }

        public BoneMetric.BoneMetricType GetMetricTypeByIndex(int index)
        {
            // Linear search over the options; the first option with a matching plot index wins.
            foreach (var columnOption in ColumnOptions)
            {
                if (columnOption.GetPlotIndex() == index)
                {
                    var type = columnOption.GetSession().GetMetricType();
                    return type;
                }
            }

            throw new IndexOutOfRangeException(@"Unexpected analysis column index");
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        private void NotifyPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion


        private PlotModel GetFirstPlotModel()
        {
            // The top-left chart belongs to the first row and to the option with the smallest plot
            // index. When two options tie, the earlier one is kept. The result is null if that row
            // has no model of that metric type.
            if (PlotRowsList.Count <= 0 || ColumnOptions.Count <= 0)
                return null;

            var minOption = ColumnOptions[0];
            foreach (var option in ColumnOptions)
            {
                if (option.GetPlotIndex() >= minOption.GetPlotIndex())
                    continue;

                minOption = option;
            }

            return PlotRowsList[0].GetModel(minOption.GetSession().GetMetricType());
        }

    }


    /// <summary>
    /// One bone's charts, with models and metric types kept in parallel lists that share the same
    /// index.
    /// </summary>
    internal class PlotViewRow
    {
        private List<PlotModel> models;
        private List<BoneMetric.BoneMetricType> metricTypes;
        private string boneName;
        private PlotViewModel parentModel;

        public PlotViewRow(string aBoneName, PlotViewModel parent)
        {
            this.ParentModel = parent;
            // Names longer than 25 characters are cut to their first 25 characters.
            this.BoneName = aBoneName.Length <= 25 ? aBoneName : aBoneName.Substring(0, 25);
            this.Models = new List<PlotModel>();
            this.metricTypes = new List<BoneMetric.BoneMetricType>();
        }

        public List<PlotModel> Models
        {
            get => models;
            private set => models = value;
        }

        public string BoneName
        {
            get => boneName;
            private set => boneName = value;
        }

        public PlotViewModel ParentModel
        {
            get => parentModel;
            private set => parentModel = value;
        }

        public void AddPlotModel(BoneMetric metric, PlotModel model)
        {
            // Both lists are appended together so that GetModel can map a type's index to its
            // model.
            metricTypes.Add(metric.GetMetricType());
            Models.Add(model);
        }

        public PlotModel GetModel(BoneMetric.BoneMetricType type)
        {
            // With duplicate types, the model added first is returned.
            var index = metricTypes.IndexOf(type);
            if (index < 0)
                return null;

            return Models[index];
        }

        public PlotModel GetModelByIndex(int index)
        {
            // An index past the end returns null instead of throwing.
            if (index >= Models.Count)
                return null;

            return Models[index];
        }
    }
}
