/*
 * Lets the user pick a video layout for a frame of the given width and height, choosing first a
 * format, then a camera count, then a grid shown as its per-camera frame size. GetPossibleLayouts
 * generates the candidate grids, and FillBothCombo and FillResolutionCombo turn them into two
 * cascading combo boxes while keeping VideoLayout on a listed choice. The change handlers rerun
 * these fills or copy the chosen layout, and the caller reads VideoLayout after OK.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using evveTix.Video;

namespace dorvoVio
{
    /// <summary>
    /// Interaction logic for VideoLayoutSelector.xaml
    /// </summary>
    public partial class VideoLayoutSelector : Window
    {
        private readonly int width, height;

        public VideoLayout VideoLayout { get; protected set; }

        public VideoLayoutSelector(VideoLayout defaultVideoLayout, int width, int height)
        {
            InitializeComponent();

            VideoLayout = defaultVideoLayout;

            // Width and height are stored before Format.SelectedIndex is set, since a change there
            // can reach HandleFormatChanged, whose fill needs both values.
            this.width = width;
            this.height = height;

            Format.SelectedIndex = (int)defaultVideoLayout.Format;

            FillBothCombo();
        }

        private void FillBothCombo()
        {
            // Camera counts are listed in ascending order, one item per distinct count, with the
            // count kept in DataContext for FillResolutionCombo.
            var groups = GetPossibleLayouts().GroupBy(vl => vl.CamerasCount).OrderBy(gr => gr.Key);

            CamerasCount.Items.Clear();

            bool camerasFound = false;
            VideoLayout firstLayout = null;

            foreach (var group in groups)
            {
                if (firstLayout == null) firstLayout = group.First();

                CamerasCount.Items.Add(new ComboBoxItem
                {
                    Content = group.Key.ToString(CultureInfo.InvariantCulture),
                    DataContext = group.Key
                });

                if (group.Key == VideoLayout.CamerasCount)
                {
                    camerasFound = true;
                    CamerasCount.SelectedIndex = CamerasCount.Items.Count - 1;
                }
            }

            // If the current camera count has no applicable layout, the first layout of the
            // smallest count is used instead.
            if (!camerasFound && firstLayout != null)
            {
                VideoLayout = firstLayout;
                CamerasCount.SelectedIndex = 0;
            }
            
            FillResolutionCombo();
        }

        private void FillResolutionCombo()
        {
            var item = CamerasCount.SelectedItem as ComboBoxItem;
            // With no selected count, zero matches no layout, so the list stays empty and
            // VideoLayout is kept.
            int camerasCount = item != null ? (int)item.DataContext : 0;

            FrameSize.Items.Clear();

            // Most columns come first, so the fallback below picks the widest grid.
            var layouts = GetPossibleLayouts().Where(vl => vl.CamerasCount == camerasCount).OrderByDescending(vl => vl.ColumnsCount);

            bool resolutionFound = false;
            VideoLayout firstLayout = null;
            int frameWidth, frameHeight;

            foreach (var vl in layouts)
            {
                if (firstLayout == null) firstLayout = vl;

                vl.GetItemSize(width, height, out frameWidth, out frameHeight);

                FrameSize.Items.Add(new ComboBoxItem
                {
                    Content = String.Format(CultureInfo.InvariantCulture, "{0}x{1}", frameWidth, frameHeight),
                    DataContext = vl
                });

                // Only rows and columns are compared, so the listed instance replaces VideoLayout.
                if (vl.RowsCount == VideoLayout.RowsCount 
                    && vl.ColumnsCount == VideoLayout.ColumnsCount)
                {
                    resolutionFound = true;
                    FrameSize.SelectedIndex = FrameSize.Items.Count - 1;
                    VideoLayout = vl;
                }
            }

            if (!resolutionFound && firstLayout != null)
            {
                VideoLayout = firstLayout;
                FrameSize.SelectedIndex = 0;
            }
        }

        private IEnumerable<VideoLayout> GetPossibleLayouts()
        {
            // The range always covers at least 1 to 6 cameras and never drops the current count.
            int maxCamerasCount = Math.Max(6, VideoLayout.CamerasCount);

            for (int camerasCount = 1; camerasCount <= maxCamerasCount; camerasCount++)
            {
                for (int columns = 1; columns <= camerasCount; columns++)
                {
                    for (int rows = 1; rows <= camerasCount; rows++)
                    {
                        // The grid must hold every camera but leave less than a full row or column
                        // empty: for 5 cameras, 2x3 (1 empty cell, below 2) passes, 3x3 (4 empty
                        // cells, not below 3) fails, and so does 2x2.
                        if (columns * rows >= camerasCount 
                            && columns * rows  - camerasCount < Math.Min(columns, rows))
                        {
                            var vl = new VideoLayout(VideoLayout.Format, rows, columns, camerasCount);

                            if (vl.IsApplicableTo(width, height))
                            {
                                yield return vl;
                            }
                        }
                    }
                }
            }
        } 
        
        private void HandleFormatChanged(object sender, SelectionChangedEventArgs e)
        {
            // VideoLayout is null until the constructor assigns it, so an earlier selection change
            // is ignored.
            if (VideoLayout != null)
            {
                VideoFormat vf = (VideoFormat)Format.SelectedIndex;
                // The grid is kept and only the format changes, and then both lists are rebuilt
                // because layout checks and frame sizes use the format.
                VideoLayout = new VideoLayout(vf, VideoLayout.RowsCount, VideoLayout.ColumnsCount, VideoLayout.CamerasCount);
                FillBothCombo();
            }
        }

        private void HandleCamerasCountChanged(object sender, SelectionChangedEventArgs e)
        {
            FillResolutionCombo();
        }

        private void HandleFrameSizeChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = FrameSize.SelectedItem as ComboBoxItem;
            // Clearing FrameSize also raises this change with no selected item, so VideoLayout is
            // left alone then.
            if (item != null)
            {
                var vl = item.DataContext as VideoLayout;
                if (vl != null)
                {
                    VideoLayout = vl;
                }
            }
        }

        private void HandleOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
