using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Windows.Controls;

using dorvoVio.Biomech.Plot;
using OxyPlot;
using evveTix.Biomech.Editor;


namespace App.Views
{
    public sealed partial class PlotWindow : Window
    {
        /// <summary>
        /// Null until the first successful LoadData; handlers that dereference it assume a load has
        /// happened.
        /// </summary>
        internal PlotViewModel ViewModel;
        private BiomechEditor editor;

        public PlotWindow(BiomechEditor a)
        {
            InitializeComponent();
            ViewModel = null;
            editor = a;

            // While maximized or minimized the live bounds are not the user's chosen size, so
            // RestoreBounds is stored instead and Normal-state moves are recorded by
            // OnLocationChanged.
            this.StateChanged += delegate
            {
                editor.PlotWinSettings.vic(WindowState == WindowState.Maximized);
                if (WindowState != WindowState.Normal)
                {
                    editor.PlotWinSettings.vii(this.RestoreBounds.Left);
                    editor.PlotWinSettings.vik(this.RestoreBounds.Top);
                    editor.PlotWinSettings.vie(this.RestoreBounds.Width);
                    editor.PlotWinSettings.vig(this.RestoreBounds.Height);
                }
            };
        }

        private int CountVisibleColumns()
        {
            int c = 0;
            foreach (var column in this.PlotGrid.Columns)
            {
                if (column.Visibility == Visibility.Visible) c++;
            }
            return c;
        }

        private void OnScrollToCurrentFrameClick(object a, RoutedEventArgs b)
        {
            ViewModel.ScrollPlotsToCurrentFrame();
        }

        private void OnRefreshClick(object a, RoutedEventArgs b)
        {
            Refresh();
        }

        private void OnClosed(object a, EventArgs b)
        {
            SaveColumnSettings();
            editor.StoreToRegistry();
        }

        private void OnHyperlinkRequestNavigate(object a, RequestNavigateEventArgs b)
        {
            Process.Start(b.Uri.ToString());
        }

        public void Refresh()
        {
            Reload(editor.GetBonesMetricValues(false));

            this.UpdateLayout();
        }

        /// <summary>
        /// Returns null and discards the window when the data yields no columns, so callers never
        /// get an empty window.
        /// </summary>
        public static PlotWindow TryCreate(MetricsSource[] a, BiomechEditor b)
        {
            var window = new PlotWindow(b);
            if (window.LoadData(a)) return window;
            return null;
        }

        public bool Reload(MetricsSource[] a)
        {
            // Settings are saved only when an earlier load exists, because SaveColumnSettings
            // reads the current view model's first row.
            if(ViewModel != null) SaveColumnSettings();
            return LoadData(a);
        }

        /// <summary>
        /// Returns false and leaves the current view model, data context and title untouched when
        /// the new data has no columns.
        /// </summary>
        public bool LoadData(MetricsSource[] a)
        {
            int b = editor.GetCharacterIndex();

            var viewModel = new PlotViewModel(a, editor.MocapContext.CurrentFrame);
            if (viewModel.NumberOfColumns <= 0) return false;

            this.DataContext = viewModel;
            // The title shows the character index one-based, so index 0 displays as 1.
            Title = StringTable.pxg(1110991443) + (b + 1);
            ViewModel = viewModel;

            // Visibility must be set before ResizePlots, which throws when no column is visible
            // and divides the width by the visible count.
            UpdateColumnVisibility();
            ApplyColumnSettings();
            this.PlotGrid.ItemsSource = viewModel.PlotRowsList;

            ResizePlots(Width, Height);

            return true;
        }

        private void UpdateColumnVisibility()
        {
            // A column is shown only when the last row has a model for it; Last throws if the row
            // list is empty.
            var lastRow = ViewModel.PlotRowsList.Last();

            int c = 0;
            foreach (var column in this.PlotGrid.Columns)
            {
                column.Visibility = lastRow.GetModelByIndex(c++) == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void ApplyColumnSettings()
        {
            for (int b = 0; b < PlotGrid.Columns.Count; b++)
            {
                for (int rowIndex = 0; rowIndex < ViewModel.PlotRowsList.Count; rowIndex++)
                {
                    var plotRow = ViewModel.PlotRowsList[rowIndex];

                    var m = plotRow.GetModelByIndex(b);
                    // Rows are scanned until the first one lacking a model for this column; every
                    // row before that reapplies the same settings to its own model.
                    if (m == null) break;

                    var columnOption = ViewModel.ColumnOptions[b];
                    var columnSettings = editor.PlotWinSettings.vil()[columnOption.eon().abgv()];

                    columnOption.eoq(columnSettings.xbm());
                    PlotGrid.Columns[b].DisplayIndex = columnSettings.xbm();

                    var seriesVisibility = columnSettings.xbj;
                    // The stored visibility array drives the loop, so each model must have at
                    // least that many series.
                    for (int i = 0; i < seriesVisibility.Length; i++)
                    {
                        m.Series[i].IsVisible = seriesVisibility[i];
                        columnOption.dje_qR37NF4SX3ZDF79UTX6PGV5JQH3_ejd[i].IsVisible = seriesVisibility[i];
                    }
                }
            }
        }

        /// <summary>
        /// Rescales the grid to the new window size so the plots keep filling it.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo a)
        {
            ResizePlots(a.NewSize.Width, a.NewSize.Height);
        }

        private void SaveColumnSettings()
        {
            var firstRow = ViewModel.PlotRowsList[0];

            // The column index advances for every grid column, as in ApplyColumnSettings.
            int c = 0;
            foreach (var column in this.PlotGrid.Columns)
            {
                var m = firstRow.GetModelByIndex(c++);
                if (m != null)
                {
                    var columnOption = ViewModel.ColumnOptions[c - 1];
                    var columnSettings = editor.PlotWinSettings.vil()[columnOption.eon().abgv()];
                    columnSettings.xbn(column.DisplayIndex);
                    var seriesVisibility = columnSettings.xbj;
                    for (int i = 0; i < seriesVisibility.Length; i++)
                    {
                        seriesVisibility[i] = m.Series[i].IsVisible;
                    }
                }
            }
        }

        /// <summary>
        /// Only Normal-state positions are stored; the StateChanged handler keeps the restore
        /// position for other states.
        /// </summary>
        private void OnLocationChanged(object a, EventArgs b)
        {
            if (this.WindowState != WindowState.Normal)
            {
                return;
            }
            editor.PlotWinSettings.vik(Top);
            editor.PlotWinSettings.vii(Left);
        }

        /// <summary>
        /// Throws when there are no visible columns or no rows, which also guards the divisions in
        /// ComputePlotSizes.
        /// </summary>
        private void ResizePlots(double a, double b)
        {
            if (CountVisibleColumns() <= 0)
            {
                throw new ApplicationException(StringTable.pxg(1110991392));
            }

            if (ViewModel.PlotRowsList.Count <= 0)
            {
                throw new ApplicationException(StringTable.pxg(1110991421));
            }

            bool verticalScroll = false;
            bool horizontalScroll = false;
            ComputePlotSizes(a, b, ref verticalScroll, ref horizontalScroll);

            editor.PlotWinSettings.vie(this.Width);
            editor.PlotWinSettings.vig(this.Height);
            PlotGrid.UpdateLayout();
        }

        /// <summary>
        /// Reserving a scrollbar shrinks the space for plots, which can change whether the other
        /// scrollbar is needed, so the method calls itself until both flags stop changing. Example:
        /// 1000 px client, 40 px row header, 4 columns gives 240 px per plot; if that is below the
        /// minimum, the width is clamped and a horizontal scrollbar is reserved before the height
        /// is computed.
        /// </summary>
        private void ComputePlotSizes(double a, double b, ref bool verticalScroll, ref bool horizontalScroll)
        {
            bool previousVerticalScroll = verticalScroll;
            bool previousHorizontalScroll = horizontalScroll;

            double reservedWidth = this.PlotGrid.RowHeaderWidth;
            if (verticalScroll) reservedWidth += SystemParameters.VerticalScrollBarWidth;

            // The integer cast truncates, so columns may be up to a pixel narrower than an exact
            // share.
            int plotWidth = (int)((GetClientWidth(a) - reservedWidth) / CountVisibleColumns());
            if (plotWidth < PlotViewModel.MinimumPlotWidthRecommended)
            {
                plotWidth = PlotViewModel.MinimumPlotWidthRecommended;
                horizontalScroll = true;
            }
            else
            {
                horizontalScroll = false;
            }

            double reservedHeight = this.PlotGrid.ColumnHeaderHeight;
            if (horizontalScroll) reservedHeight += SystemParameters.HorizontalScrollBarHeight;

            int plotHeight = (int)((GetClientHeight(b) - reservedHeight) / ViewModel.PlotRowsList.Count);
            if (plotHeight < PlotViewModel.MinimumPlotHeightRecommended)
            {
                plotHeight = PlotViewModel.MinimumPlotHeightRecommended;
                verticalScroll = true;
            }
            else
            {
                verticalScroll = false;
            }

            if (verticalScroll != previousVerticalScroll || horizontalScroll != previousHorizontalScroll)
            {
                ComputePlotSizes(a, b, ref verticalScroll, ref horizontalScroll);
                return;
            }

            this.PlotGrid.RowHeight = plotHeight;
            foreach (var column in this.PlotGrid.Columns)
            {
                column.Width = plotWidth;
            }

            if (verticalScroll) this.PlotGrid.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
            else this.PlotGrid.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;

            if (horizontalScroll) this.PlotGrid.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
            else this.PlotGrid.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// Subtracts both resize borders plus a 3 px margin from the window width.
        /// </summary>
        private int GetClientWidth(double a)
        {
            double border = SystemParameters.ResizeFrameVerticalBorderWidth;
            return (int)(a - 2d * border - 3d);
        }

        /// <summary>
        /// Subtracts the caption, both resize borders and a 3 px margin from the window height.
        /// </summary>
        private int GetClientHeight(double a)
        {
            double border = SystemParameters.ResizeFrameHorizontalBorderHeight;
            double caption = SystemParameters.CaptionHeight;
            return (int)(a - caption - 2d * border - 3d);
        }
    }
}
