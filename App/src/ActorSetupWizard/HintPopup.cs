/*
 * Shows a single floating hint window beside a target control. Show closes any open hint and
 * measures the target and its window in screen coordinates. When no position is given, it picks
 * the side with more room. It then shows the window invisibly, moves it so its arrow lines up with
 * the target and records it as the current hint. The hint closes on losing activation, on any key
 * press or on the close button.
 */
using evveTix.Hint;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ActorSetupWizard
{
    public sealed partial class HintPopup : System.Windows.Window
    {
        private static HintPopup current;

        public HintPopup()
        {
            this.InitializeComponent();
        }

        public static HintPopup GetCurrent()
        {
            return HintPopup.current;
        }

        private static void SetCurrent(HintPopup popup)
        {
            HintPopup.current = popup;
        }

        public static HintPopup Show(HintProvider provider)
        {
            // The provider itself is the target and supplies the content, position and width, and
            // the header is always shown.
            return HintPopup.Show(provider, provider.Hint, provider.HintPosition, provider.HintWidth, true);
        }

        public static HintPopup Show(System.Windows.Controls.Control target, object content, HintPosition position, double width, bool showHeader)
        {
            if (HintPopup.GetCurrent() != null)
            {
                HintPopup.GetCurrent().Close();
            }
            System.Windows.Rect targetArea = HintPopup.GetScreenRect(target);
            HintPosition hintPosition = position;
            if (hintPosition == HintPosition.Default)
            {
                hintPosition = HintPopup.ChoosePosition(targetArea, HintPopup.GetWindowArea(target));
            }
            HintPopup popup = new HintPopup();
            popup.Width = width;
            popup.contentPresenter.Content = content;
            popup.headerBorder.Visibility = (popup.headerSeparator.Visibility = (showHeader ? Visibility.Visible : Visibility.Collapsed));
            double opacity = popup.Opacity;
            // The window is shown before PlaceArrow because PointToScreen and PointFromScreen need
            // it on screen, and the arrow needs a laid-out ActualHeight. Opacity 0 hides it until
            // it has been moved, and then the original opacity comes back.
            popup.Opacity = 0.0;
            popup.Show();
            popup.PlaceArrow(targetArea, hintPosition);
            popup.Opacity = opacity;
            HintPopup.SetCurrent(popup);
            return popup;
        }

        private static HintPosition ChoosePosition(System.Windows.Rect target, System.Windows.Rect area)
        {
            // Ties go to the top or left side because the comparisons are strict. Example: with an
            // area from 0 to 1000 and a target from 100 to 200, there is 800 below against 100
            // above, so a Bottom position is chosen.
            bool below = area.Bottom - target.Bottom > target.Top - area.Top;
            bool toRight = area.Right - target.Right > target.Left - area.Left;
            if (toRight)
            {
                if (below)
                {
                    return HintPosition.RightBottom;
                }
                return HintPosition.RightTop;
            }
            else
            {
                if (below)
                {
                    return HintPosition.LeftBottom;
                }
                return HintPosition.LeftTop;
            }
        }

        private static System.Windows.Rect GetWindowArea(DependencyObject element)
        {
            System.Windows.Window window = System.Windows.Window.GetWindow(element);
            if (window != null)
            {
                return HintPopup.GetScreenRect(window);
            }
            return SystemParameters.WorkArea;
        }

        private void PlaceArrow(System.Windows.Rect target, HintPosition position)
        {
            // For a target 40 high, the offset is -10. For bottom positions the anchor point sits
            // 10 above the polygon. For top positions it sits at the polygon height plus 10, which
            // is below it. Placing that point on the target's centre leaves the arrow edge a
            // quarter of the target's height from the centre.
            double offset = (double)(-(double)target.Height) / 4.0;
            System.Windows.Shapes.Polygon polygon;
            switch (position)
            {
                case HintPosition.LeftTop:
                    polygon = this.topLeftArrow;
                    offset = polygon.ActualHeight - offset;
                    break;
                case HintPosition.RightTop:
                    polygon = this.topRightArrow;
                    offset = polygon.ActualHeight - offset;
                    break;
                case HintPosition.LeftBottom:
                    polygon = this.bottomLeftArrow;
                    break;
                case HintPosition.RightBottom:
                    polygon = this.bottomRightArrow;
                    break;
                default:
                    // Show never passes Default here, because it replaces Default with the result
                    // of ChoosePosition first.
                    throw new System.NotSupportedException();
            }
            polygon.Visibility = System.Windows.Visibility.Visible;
            System.Windows.Point point = this.PointFromScreen(polygon.PointToScreen(new System.Windows.Point((double)polygon.ActualWidth / 2.0, offset)));
            this.Left = (target.Left + target.Right) / 2.0 - point.X;
            this.Top = (target.Top + target.Bottom) / 2.0 - point.Y;
        }

        private static System.Windows.Rect GetScreenRect(System.Windows.FrameworkElement element)
        {
            // The screen origin, after zensaNix.DpiHelper.PointFromDevice, is paired with
            // ActualWidth and ActualHeight as the size.
            System.Windows.Point point = zensaNix.DpiHelper.PointFromDevice(element.PointToScreen(new System.Windows.Point(0.0, 0.0)));
            return new System.Windows.Rect(point, new System.Windows.Size(element.ActualWidth, element.ActualHeight));
        }

        private void OnDeactivated(object sender, System.EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.Close));
        }

        private void OnClosed(object sender, System.EventArgs e)
        {
            this.contentPresenter.Content = null;
            // The shared reference is cleared only when it still points at this window, so closing
            // any other hint leaves the current one recorded.
            if (HintPopup.GetCurrent() == this)
            {
                HintPopup.SetCurrent(null);
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key closes the hint, and marking the key handled stops it from reaching the
            // hint's content.
            this.Close();
            e.Handled = true;
        }

        private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
