/*
 * Shows biomechanical metric plots in a data grid, with one column per metric and one row per plot
 * row, and keeps the editor's PlotWinSettings in step with the window. Make or UpdateResults
 * builds a new PlotViewModel from MetricRecord arrays. UpdateDataContext then hides columns that
 * have no model in the last row, applies the saved column order and series visibility, binds the
 * rows and sizes the plots. Before a rebuild and when the window closes, UpdateSettingsFromUi
 * copies column order and series visibility back into the settings, and closing also calls
 * StoreToRegistry.
 */
#pragma warning disable 1591

namespace App.Ui
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using dorvoVio.Biomech.Plot;
    using OxyPlot;
    
    
    /// <summary>
    /// BiomechPlotWIndow
    /// </summary>
    public sealed partial class BiomechPlotWIndow : System.Windows.Window
    {
        
        /// <summary>
        /// Stays null until UpdateDataContext succeeds. UpdateResults uses the null to skip saving
        /// UI state when no grid has been built yet. Most other methods dereference it without a
        /// check, so they need a successful UpdateDataContext first.
        /// </summary>
        internal dorvoVio.Biomech.Plot.PlotViewModel _vm;
        private evveTix.Biomech.Editor.BiomechEditor editor;

        public BiomechPlotWIndow(evveTix.Biomech.Editor.BiomechEditor editor)
        {
            this.InitializeComponent();
            this._vm = null;
            this.editor = editor;
            this.StateChanged += new EventHandler(this.OnChangeState);
        }

        /// <summary>
        /// Counts only columns whose Visibility is exactly Visible, so Hidden and Collapsed columns
        /// are both left out. The result is the divisor for plot width.
        /// </summary>
        private int ColumnsVisibleCount()
        {
            int count = 0;
            foreach (Microsoft.Windows.Controls.DataGridColumn c in this.mPlotsDataGrid.Columns)
            {
                if (c.Visibility != System.Windows.Visibility.Visible)
                    continue;

                count++;
            }

            return count;
        }

        void OnButtonScrollClick(object sender, RoutedEventArgs e)
        {
            this._vm.ScrollPlotsToCurrentFrame();
        }

        void OnButtonUpdateClick(object sender, RoutedEventArgs e)
        {
            this.UpdatePlots();
        }

        public void UpdatePlots()
        {
            // The returned flag is discarded. On failure the previous DataContext and plots stay
            // in place, and UpdateLayout still forces a layout pass.
            bool r = UpdateResults(this.editor.GetBonesMetricValues(false));
            this.UpdateLayout();
        }

        #region Utilities ---------------

        /// <summary>
        /// Handling a mouse click event to open an HTTP link same as browser.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            RequestNavigateEventArgs args = e;
            // Starting a process with the URI string lets the shell open its default handler, so
            // an http link opens in the browser.
            Process.Start(args.Uri.ToString());
        }

        #endregion

        /// <summary>
        /// Returns null when the records yield no plot columns, so callers must check the result
        /// before showing the window.
        /// </summary>
        public static BiomechPlotWIndow Make(MetricRecord[] arrayResults, evveTix.Biomech.Editor.BiomechEditor editor)
        {
            BiomechPlotWIndow plot = new BiomechPlotWIndow(editor);
            if (plot.UpdateDataContext(arrayResults))
                return plot;

            return null;
        }

        public bool UpdateResults(MetricRecord[] arrayResults)
        {
            // When a grid already exists, its current column order and series toggles are saved
            // first. FixColumnsSettings then reapplies what the user set instead of older
            // settings.
            if (this._vm != null)
            {
                this.UpdateSettingsFromUi();
            }

            return UpdateDataContext(arrayResults);
        }

        public bool UpdateDataContext(MetricRecord[] arrayResults)
        {
            // The index is zero-based and the title adds one, so index 0 shows as "Character 1".
            int currentCharacterIx = this.editor.GetCharacterIndex();

            PlotViewModel vm = new PlotViewModel(arrayResults, this.editor.MocapContext.CurrentFrame);
            if (vm.NumberOfColumns <= 0)
            {
                // Returning before any assignment leaves both DataContext and _vm unchanged.
                return false;
            }

            this.DataContext = vm;
            Title = string.Format("Metrics for Character {0}", currentCharacterIx + 1);
            this._vm = vm;

            // Visibility must be set before sizing, because SetupWindowAndPlotsSize divides by the
            // visible column count and throws when that count is zero or there are no rows.
            SetVisibilityForAllPlots();
            FixColumnsSettings();
            this.mPlotsDataGrid.ItemsSource = vm.PlotRowsList;

            SetupWindowAndPlotsSize(this.Width, this.Height);

            return true;
        }

        private void OnChangeState(object sender, EventArgs e)
        {
            this.editor.PlotWinSettings.Maximized = this.WindowState == WindowState.Maximized;
            // While minimized or maximized, Left, Top, Width and Height do not describe the normal
            // window, so RestoreBounds is stored instead and restores to the normal geometry.
            if (this.WindowState != WindowState.Normal)
            {
                this.editor.PlotWinSettings.WindowPositionLeft = this.RestoreBounds.Left;
                this.editor.PlotWinSettings.WindowPositionTop = this.RestoreBounds.Top;
                this.editor.PlotWinSettings.WindowWidth = this.RestoreBounds.Width;
                this.editor.PlotWinSettings.WindowHeight = this.RestoreBounds.Height;
            }
        }

        // This function is required as several plot rows (ankles, knees, elbows and wrists) can be hidden.
        // 1. Identify which row has its own plots (trunk);
        // 2. Iterate through all plots;
        // 3. Set columns visibility while iterating.
        void SetVisibilityForAllPlots()
        {
            // 1. Identify which row has its own plots (trunk);
            dorvoVio.Biomech.Plot.PlotViewRow plotViewRow = this._vm.PlotRowsList[this._vm.PlotRowsList.Count - 1];
            // The index follows a column's position in Columns, not its DisplayIndex, so column i
            // is paired with model i even after the user reorders columns.
            int plotIndex = 0;

            // 2. Iterate through all plots;
            
            foreach (Microsoft.Windows.Controls.DataGridColumn plot in this.mPlotsDataGrid.Columns)
            {
                // 3. Set columns visibility while iterating;
                if (plotViewRow.GetModelByIndex(plotIndex++) == null)
                    plot.Visibility = System.Windows.Visibility.Collapsed;
                else
                    plot.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// For each column, walks the rows in order and applies that column's saved settings to
        /// each row's plot. The inner loop stops at the first row without a model for the column,
        /// so later rows are left untouched. DisplayIndex and the metric Index are rewritten once
        /// per row with the same values.
        /// </summary>
        void FixColumnsSettings()
        {
            for (int viewsIx = 0; viewsIx < this.mPlotsDataGrid.Columns.Count; viewsIx++)
            {
                for (int plotIx = 0; plotIx < this._vm.PlotRowsList.Count; plotIx++)
                {
                    dorvoVio.Biomech.Plot.PlotViewRow plotViewRow = this._vm.PlotRowsList[plotIx];
                    OxyPlot.PlotModel plot = plotViewRow.GetModelByIndex(viewsIx);

                    if (plot == null)
                    {
                        break;
                    }

                    // setting column display index
                    var metrixOptions = this._vm.ColumnOptions[viewsIx];
                    // Settings are looked up by the column's MetricIndex rather than its position,
                    // so a saved order follows the metric.
                    var colSettings = this.editor.PlotWinSettings.ColumnsPlotMetricsSettings[metrixOptions.MetricIndex];
                    metrixOptions.Index = colSettings.mix;
                    this.mPlotsDataGrid.Columns[viewsIx].DisplayIndex = colSettings.ix;
                    var plotVisibilitySettings = colSettings.vs;
                    // The loop length comes from the saved array, so each plot and its ViewSeries
                    // must hold at least that many series.
                    for (int i = 0; i < plotVisibilitySettings.Length; ++i)
                    {
                        plot.Series[i].IsVisible = plotVisibilitySettings[i];
                        // sync UI visible
                        metrixOptions.ViewSeries[i].IsVisible = plotVisibilitySettings[i];
                    }
                }
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo newSizeInfo)
        {
            // Every render size change refits the plots and also records Width and Height through
            // the two-argument overload.
            System.Windows.Size size = newSizeInfo.NewSize;
            SetupWindowAndPlotsSize(size.Width, size.Height);
        }

        /// <summary>
        /// Reads only the first row's models. For each column with a model there, it stores the
        /// column's current DisplayIndex and each series' IsVisible into that metric's settings.
        /// Columns without a model in row 0 are skipped.
        /// </summary>
        void UpdateSettingsFromUi()
        {
            // update plots visible properties
            dorvoVio.Biomech.Plot.PlotViewRow plotViewRow = this._vm.PlotRowsList[0];
            int plotIndex = 0;
            foreach (Microsoft.Windows.Controls.DataGridColumn plot in this.mPlotsDataGrid.Columns)
            {
                PlotModel m = plotViewRow.GetModelByIndex(plotIndex++);
                if (m != null)
                {
                    // plotIndex has already been incremented, so subtracting one gives the current
                    // column.
                    var c = this._vm.ColumnOptions[plotIndex - 1];
                    var plotMetrixSettings = this.editor.PlotWinSettings.ColumnsPlotMetricsSettings[c.MetricIndex];
                    plotMetrixSettings.ix = plot.DisplayIndex;

                    var plotVisibilitySettings = plotMetrixSettings.vs;
                    for (int i = 0; i < plotVisibilitySettings.Length; ++i)
                    {
                        plotVisibilitySettings[i] = m.Series[i].IsVisible;
                    }
                }
            }
        }

        private void OnPlotWindowClosed(object sender, EventArgs e)
        {
            UpdateSettingsFromUi();
            // UI state is saved first so that StoreToRegistry persists the latest column order and
            // series visibility.
            this.editor.StoreToRegistry();
        }

        void OnLocationChanged(object sender, EventArgs e)
        {
            // Position is recorded only in the normal state. For other states OnChangeState stores
            // RestoreBounds instead.
            if (this.WindowState != System.Windows.WindowState.Normal)
                return;

            this.editor.PlotWinSettings.WindowPositionTop = this.Top;
            this.editor.PlotWinSettings.WindowPositionLeft = this.Left;
        }

        void SetupWindowAndPlotsSize(double width, double height)
        {
            if (this.ColumnsVisibleCount() <= 0)
                throw new System.ApplicationException("Cannot setup plots area with no columns");
                
            if (this._vm.PlotRowsList.Count <= 0)
                throw new System.ApplicationException("Cannot setup plots area with no rows");

            bool needScrollY = false;
            bool needScrollX = false;
            // Both scroll flags start false, and the four-argument overload settles them.
            // Afterwards the window size is saved.
            SetupWindowAndPlotsSize(width, height, ref needScrollY, ref needScrollX);
            // save
            this.editor.PlotWinSettings.WindowWidth = this.Width;
            this.editor.PlotWinSettings.WindowHeight = this.Height;
            this.mPlotsDataGrid.UpdateLayout();
        }

        /// <summary>
        /// Divides the render width, less the row header and a vertical scrollbar if one is needed,
        /// among the visible columns. With 1000 render pixels, a header of 40 and 4 columns, each
        /// plot is (1000-40)/4 = 240 wide. A width below the minimum is clamped and turns on
        /// horizontal scrolling. Height is found the same way from the rows, less the column header
        /// and a horizontal scrollbar.
        /// </summary>
        void SetupWindowAndPlotsSize(double width, double height, ref bool needScrollY, ref bool needScrollX)
        {
            bool prevScrollY = needScrollY;
            bool prevScrollX = needScrollX;

            // left-right
            double headerAndscrollSum = this.mPlotsDataGrid.RowHeaderWidth;
            if (needScrollY)
            {
                headerAndscrollSum += System.Windows.SystemParameters.VerticalScrollBarWidth;
            }
            int plotWidth = (int)((SizeForRenderWidth(width) - headerAndscrollSum) / this.ColumnsVisibleCount());
            if (plotWidth < dorvoVio.Biomech.Plot.PlotViewModel.MinimumPlotWidthRecommended)
            {
                plotWidth = dorvoVio.Biomech.Plot.PlotViewModel.MinimumPlotWidthRecommended;
                needScrollX = true;
            }
            else
                needScrollX = false;
            
            // top-down
            double footerAndScrollSum = this.mPlotsDataGrid.ColumnHeaderHeight;
            if (needScrollX)
            {
                footerAndScrollSum += System.Windows.SystemParameters.HorizontalScrollBarHeight;
            }
            int plotHeight = (int)((SizeForRenderHeight(height) - footerAndScrollSum) / this._vm.PlotRowsList.Count);
            if (plotHeight < dorvoVio.Biomech.Plot.PlotViewModel.MinimumPlotHeightRecommended)
            {
                plotHeight = dorvoVio.Biomech.Plot.PlotViewModel.MinimumPlotHeightRecommended;
                needScrollY = true;
            }
            else
                needScrollY = false;


            // Each scrollbar takes space from the other axis, so a flag that changed triggers a
            // new pass with the new flags. A vertical bar found in the first pass can narrow the
            // columns enough to need a horizontal bar as well.
            if (needScrollY != prevScrollY || needScrollX != prevScrollX)
            {
                SetupWindowAndPlotsSize(width, height, ref needScrollY, ref needScrollX);
                return;
            }

            // update UI fields
            this.mPlotsDataGrid.RowHeight = plotHeight;
            foreach (Microsoft.Windows.Controls.DataGridColumn c in this.mPlotsDataGrid.Columns)
            {
                c.Width = plotWidth;
            }

            // set visibility, important for proper layout:
            if (needScrollY)
                this.mPlotsDataGrid.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
            else
                this.mPlotsDataGrid.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;

            if (needScrollX)
            {
                this.mPlotsDataGrid.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
            }
            else
            {
                this.mPlotsDataGrid.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;
            }
        }

        // Required to remove drop shadow
        int SizeForRenderWidth(double waWidth)
        {
            double borderSum = System.Windows.SystemParameters.ResizeFrameVerticalBorderWidth;
            // Takes the frame border off both sides plus 3 pixels. With a border of 4, a width of
            // 1000 gives 1000-8-3 = 989.
            return (int)(waWidth - 2 * borderSum - 3);
        }

        int SizeForRenderHeight(double waHeight)
        {
            double borderSum = System.Windows.SystemParameters.ResizeFrameHorizontalBorderHeight;
            // Also takes off the caption height, as the vertical axis includes the title bar.
            double titleSum = System.Windows.SystemParameters.CaptionHeight;
            // the drop shadow 3pixels have been calculated roughly here;
            return (int)(waHeight - titleSum - 2 * borderSum - 3);
        }
    }
}

#pragma warning restore 1591
