/*
 * A window shows a grid of OxyPlot plots built by PlotViewModel from bone channel arrays, with
 * each grid row a PlotViewRow and each column one model index within the rows. Create builds the
 * window and calls LoadPlots, while Reload first saves the current column order and series
 * visibility into the editor's PlotWinSettings and then loads the new data. LoadPlots binds the
 * model, hides columns that have no model, reapplies the saved settings and sizes the plots.
 * Position, size and maximize state are written back into PlotWinSettings as they change, and
 * closing the window saves the column settings and calls editor.StoreToRegistry. Sizing splits the
 * available area among the visible columns and the rows, enforces minimum plot sizes and turns on
 * scrollbars when a minimum is hit.
 */
namespace App.Views
{

    #region Namespaces.

    using cytaRia; using evveTix.Biomech.Editor; using ixmeDex.Biomech.Plot;
    using OxyPlot;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.Diagnostics;

    #endregion


    /// <summary>
    /// Interaction logic for PlotWindow.xaml
    /// </summary>
    public sealed partial class PlotWindow :
        Window
    {
        #region Fields.

        /// <summary>
        /// Stays null until the first successful LoadPlots, and Reload uses that null to skip
        /// saving settings that do not exist yet.
        /// </summary>
        internal PlotViewModel viewModel;

        /// <summary>
        /// Source of the bone metric values, current frame and character index, and owner of the
        /// PlotWinSettings that this window reads and writes.
        /// </summary>
        private BiomechEditor editor;

        #endregion


        #region Constructors and Destructors.

        public PlotWindow(
            BiomechEditor editor)
        {
            this.InitializeComponent();

            this.viewModel = null;
            this.editor = editor;

            // Subscribed here so that maximize and minimize changes are recorded in
            // PlotWinSettings.
            StateChanged += this.OnWindowStateChanged;
        }

        #endregion


        #region Other Methods.

        /// <summary>
        /// Counts only columns whose Visibility is Visible, so Collapsed and Hidden columns are
        /// excluded; the result is both the guard in UpdatePlotSizes and the divisor for column
        /// width in LayoutPlots.
        /// </summary>
        private int GetVisibleColumnCount()
        {
            int count = 0;
            foreach (DataGridColumn column
                in this.plotGrid.Columns)
            {
                if (column.Visibility != Visibility.Visible)
                {
                    continue;
                }

                count = count + 1;
            }

            return count;
        }

        private void OnRefreshClick(
            object sender, RoutedEventArgs e)
        {
            this.RefreshPlots();
        }

        public void RefreshPlots()
        {
            // The Boolean result of Reload is ignored, so if the new data yields no columns the
            // previous model stays bound, although its settings have already been saved.
            this.Reload(this.editor.GetBonesMetricValues(false));
            this.UpdateLayout();
        }

        private void OnHyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Returns null, with the window constructed but never shown, when LoadPlots rejects the
        /// data because it has no columns, so callers must check the result.
        /// </summary>
        public static PlotWindow Create(
            BoneChannelList[] channels,
            BiomechEditor editor)
        {
            PlotWindow window;
            window = new PlotWindow(editor);

            if (!window.LoadPlots(channels))
            {
                return null;
            }

            return window;
        }

        public bool Reload(BoneChannelList[] channels)
        {
            // StoreColumnSettings reads PlotRowsList[0] of the current model, so it can only run
            // once a model has been loaded.
            if (this.viewModel != null)
            {
                this.StoreColumnSettings();
            }

            return this.LoadPlots(channels);
        }

        public bool LoadPlots(BoneChannelList[] channels)
        {
            // The order of the steps below matters: viewModel must be set before
            // UpdateColumnVisibility and ApplyColumnSettings read it, and visibility must be
            // settled before UpdatePlotSizes counts the visible columns.
            int characterIndex = this.editor.GetCharacterIndex();
            PlotViewModel model;
            model = new PlotViewModel(channels, this.editor.MocapContext.CurrentFrame);
            // Bails out before touching DataContext, Title or viewModel, so a failed load leaves
            // the window exactly as it was.
            if (model.NumberOfColumns <= 0)
            {
                return false;
            }

            this.DataContext = model;
            // The title is a resource-string prefix followed by the one-based character number, so
            // character index 0 shows as 1.
            this.Title = ResourceStrings4.GetString(-194596160)
                + (characterIndex + 1);
            this.viewModel = model;

            this.UpdateColumnVisibility();

            this.ApplyColumnSettings();

            // Rows are bound only after the columns are configured, so the new models appear with
            // the saved series visibility.
            this.plotGrid.ItemsSource = model.PlotRowsList;

            this.UpdatePlotSizes(this.Width, this.Height);

            return true;
        }

        private void OnWindowStateChanged(
            object sender, EventArgs e)
        {
            // In any state other than Normal (maximized or minimized), RestoreBounds is stored
            // instead of the current geometry, so the saved size and position stay those of the
            // normal window.
            this.editor.PlotWinSettings.SetIsMaximized(
                WindowState == WindowState.Maximized);

            if (WindowState != WindowState.Normal)
            {
                this.editor.PlotWinSettings.SetLeft(this.RestoreBounds.Left);
                this.editor.PlotWinSettings.SetTop(this.RestoreBounds.Top);
                this.editor.PlotWinSettings.SetWidth(this.RestoreBounds.Width);
                this.editor.PlotWinSettings.SetHeight(this.RestoreBounds.Height);
            }
        }

        private void UpdateColumnVisibility()
        {
            // Requires at least one row, because the last row decides which columns have data. For
            // example, if that row holds models only at indexes 0 and 1, a third grid column is
            // collapsed.
            PlotViewRow lastRow = this.viewModel.PlotRowsList[
                this.viewModel.PlotRowsList.Count - 1];

            int index = 0;

            foreach (DataGridColumn column
                in this.plotGrid.Columns)
            {
                if (lastRow.GetModelByIndex(index++)
                    == null)
                {
                    column.Visibility = Visibility.Collapsed;
                    continue;
                }

                column.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// assumes plotGrid is initialized with models and others
        /// </summary>
        private void ApplyColumnSettings()
        {

            // For each grid column this walks the rows and applies the saved FrameFlags for the
            // column's metric type to every model. The saved frame becomes both the plot index and
            // the column DisplayIndex, which restores the user's column order, and each flag sets
            // one series' visibility. The options and DisplayIndex are set again for every row,
            // with the same values each time.
            int seriesIndex;
            int columnIndex = 0;
            for (; columnIndex
                < this.plotGrid.Columns.Count; columnIndex += 1)
            {
                int rowIndex = 0;
                for (; rowIndex
                    < this.viewModel.PlotRowsList.Count; rowIndex += 1)
                {
                    PlotModel model
                        = this.viewModel.PlotRowsList[rowIndex]
                        .GetModelByIndex(columnIndex);

                    if (model == null)
                    {
                        // Stops scanning this column at the first row that lacks a model, so rows
                        // below that gap keep their default series visibility.
                        break;
                    }

                    PlotVisibilityState options
                        = this.viewModel.ColumnOptions[columnIndex];

                    FrameFlags settings = this.editor.PlotWinSettings.GetMetrics()[
                        options.GetSession().GetMetricType()];

                    options.SetPlotIndex(settings.GetFrame());
                    this.plotGrid.Columns[columnIndex].DisplayIndex = settings.GetFrame();

                    bool[] flags = settings.Flags;
                    // The loop runs over the length of the saved flags array, so each model and
                    // visibility list must have at least that many series.
                    for (seriesIndex = 0; seriesIndex
                        < flags.Length; seriesIndex = seriesIndex + 1)
                    {
                        model.Series[seriesIndex].IsVisible
                            = flags[seriesIndex];

                        options.VisibilityItems[
                            seriesIndex].IsVisible
                            = flags[seriesIndex];
                    }
                }
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Re-lays out the plots on every render size change, using the new size rather than
            // the Width and Height properties.
            this.UpdatePlotSizes(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
        }

        private void StoreColumnSettings()
        {
            // This is the inverse of ApplyColumnSettings, but only the first row's models are
            // read, and their series visibility is taken as that of the whole column.
            PlotViewRow firstRow = this.viewModel.PlotRowsList[0];

            int index = 0;

            foreach (DataGridColumn column in this.plotGrid.Columns)
            {
                PlotModel model
                    = firstRow.GetModelByIndex(index);
                // The index advances for every grid column, so ColumnOptions is counted over all
                // grid columns, as in ApplyColumnSettings.
                if (model == null)
                {
                    index++;
                    continue;
                }

                PlotVisibilityState options
                    = this.viewModel.ColumnOptions[index++];

                FrameFlags settings = this.editor.PlotWinSettings.GetMetrics()[
                    options.GetSession().GetMetricType()];
                // Saving DisplayIndex as the frame is what lets a column dragged to a new position
                // keep that position after a reload or reopen.
                settings.SetFrame(column.DisplayIndex);

                // The visibility values are written into the array returned by Flags.
                bool[] opts = settings.Flags;
                int seriesIndex;
                for (seriesIndex = 0; seriesIndex < opts.Length; seriesIndex = seriesIndex + 1)
                {
                    opts[seriesIndex] = model.Series[
                        seriesIndex].IsVisible;
                }
            }
        }

        private void OnWindowClosed(
            object sender, EventArgs e)
        {
            // Column settings are saved first so that they are part of what StoreToRegistry
            // persists.
            this.StoreColumnSettings();
            this.editor.StoreToRegistry();
        }

        private void OnWindowLocationChanged(
            object sender, EventArgs e)
        {
            // Position is recorded only in the Normal state; for other states OnWindowStateChanged
            // saves RestoreBounds instead.
            if (WindowState == System.Windows.WindowState.Normal)
            {
                this.editor.PlotWinSettings.SetTop(this.Top);
                this.editor.PlotWinSettings.SetLeft(
                this.Left);
            }
        }

        private void UpdatePlotSizes(double width, double height)
        {
            // These two checks throw ApplicationException before LayoutPlots can divide by zero
            // visible columns or zero rows.
            if (this.GetVisibleColumnCount() <= 0)
            {
                throw new ApplicationException(
                    ResourceStrings4.GetString(-194596131));
            }

            if (this.viewModel.PlotRowsList.Count <= 0)
            {
                throw new ApplicationException(
                    ResourceStrings4.GetString(-194596102));
            }

            // Both flags start false, and LayoutPlots corrects them by iterating.
            bool needsVerticalScrollbar = false;
            bool needsHorizontalScrollbar = false;

            this.LayoutPlots(width, height, ref needsVerticalScrollbar, ref needsHorizontalScrollbar);

            // The stored values are the window's Width and Height properties, not the width and
            // height passed in.
            this.editor.PlotWinSettings.SetWidth(this.Width);
            this.editor.PlotWinSettings.SetHeight(this.Height);

            this.plotGrid.UpdateLayout();
        }

        private void LayoutPlots(double width, double height, ref bool needsVerticalScrollbar, ref bool needsHorizontalScrollbar)
        {
            // The flags passed in are assumptions about which scrollbars exist. This pass computes
            // sizes under those assumptions; if the computed flags differ, it recurses with the
            // new flags, and only a pass that confirms its own assumptions writes any sizes.
            bool oldVScroll = needsVerticalScrollbar; bool oldHScroll = needsHorizontalScrollbar;

            double rowHeaderWidth
                = this.plotGrid.RowHeaderWidth;

            // A vertical scrollbar takes width away from the plots, so it is counted alongside the
            // row header.
            if (needsVerticalScrollbar)
            {
                rowHeaderWidth
                    += SystemParameters.VerticalScrollBarWidth;
            }

            // Example: available width 989 minus a 40 row header leaves 949, and across 3 visible
            // columns that gives 316 after truncation to int.
            int viewWidth = (int)((this.GetAvailableWidth(width) - rowHeaderWidth) / this.GetVisibleColumnCount());

            if (viewWidth < PlotViewModel.MinimumPlotWidthRecommended)
            {
                viewWidth
                    = ixmeDex.Biomech.Plot
                    .PlotViewModel.MinimumPlotWidthRecommended;

                // Columns are clamped to the minimum width, so their total overflows and needs
                // horizontal scrolling.
                needsHorizontalScrollbar = true;
            }
            else
            {
                needsHorizontalScrollbar = false;
            }

            double headerHeight
                = this.plotGrid.ColumnHeaderHeight;

            // A horizontal scrollbar takes height away from the rows, which may in turn force the
            // vertical scrollbar on the next pass.
            if (needsHorizontalScrollbar)
            {
                headerHeight
                    += SystemParameters.HorizontalScrollBarHeight;
            }

            int viewHeight
                = (int)((this.GetAvailableHeight(height) - headerHeight) / this.viewModel.PlotRowsList.Count);

            if (viewHeight < PlotViewModel.MinimumPlotHeightRecommended)
            {
                viewHeight
                    = ixmeDex.Biomech.Plot
                    .PlotViewModel.MinimumPlotHeightRecommended;

                needsVerticalScrollbar = true;
            }
            else
            {
                needsVerticalScrollbar = false;
            }

            if ((needsVerticalScrollbar != oldVScroll) || (needsHorizontalScrollbar != oldHScroll))
            {
                // Recurses with the updated flags and returns, so this pass applies nothing.
                this.LayoutPlots(width, height, ref needsVerticalScrollbar, ref needsHorizontalScrollbar);
                return;
            }

            // All rows get the same height and all columns the same width, hidden columns
            // included.
            this.plotGrid.RowHeight = viewHeight;

            foreach (DataGridColumn column
                in this.plotGrid.Columns)
            {
                column.Width = viewWidth;
            }

            if (needsVerticalScrollbar)
            {
                this.plotGrid.VerticalScrollBarVisibility
                    = ScrollBarVisibility.Visible;
            }
            else
            {
                // Disabled rather than Auto, because the sizes above were chosen to fit without
                // scrolling.
                this.plotGrid.VerticalScrollBarVisibility
                    = ScrollBarVisibility.Disabled;
            }

            if (needsHorizontalScrollbar)
            {
                this.plotGrid.HorizontalScrollBarVisibility
                    = ScrollBarVisibility.Visible;
                return;
            }

            this.plotGrid.HorizontalScrollBarVisibility
                = ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// Subtracts both vertical resize borders plus a 3-pixel margin; for example, a size of 800
        /// with 4-pixel borders gives 800 - 8 - 3 = 789.
        /// </summary>
        private int GetAvailableWidth(double size)
        {
            double resizeFrameVerticalBorderWidth
                = SystemParameters.ResizeFrameVerticalBorderWidth;

            return (int)(size - (2.0
                        * resizeFrameVerticalBorderWidth) - 3.0);
        }

        /// <summary>
        /// Also removes the caption bar; for example, 600 with a 23-pixel caption and 4-pixel
        /// borders gives 600 - 23 - 8 - 3 = 566.
        /// </summary>
        private int GetAvailableHeight(double size)
        {
            double resizeFrameHorizontalBorderHeight
                = SystemParameters.ResizeFrameHorizontalBorderHeight;

            double captionHeight = SystemParameters.CaptionHeight;

            return (int)(size - captionHeight
                - (2.0 * resizeFrameHorizontalBorderHeight) - 3.0);
        }

        private void OnScrollToCurrentFrameClick(
            object sender, RoutedEventArgs e)
        {
            // Scrolling is delegated to the view model, which presumably knows the current frame
            // passed in at construction.
            this.viewModel.ScrollPlotsToCurrentFrame();
        }
        #endregion
    }
}
