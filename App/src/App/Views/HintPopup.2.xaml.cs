/*
 * Shows one hint window at a time, next to a target control. It picks a corner from the free space
 * around the target, or uses the corner it is given. Then it moves the window so a point tied to
 * the arrow polygon for that corner lines up with the target. The static current field links the
 * methods. ShowAt closes any earlier popup and records the new one. OnClosed clears the field only
 * while it still points to the closing window. The popup closes when it loses activation, on any
 * key press, or on the close button.
 */
namespace App.Views
{
    using evveTix.Hint;
    using zensaNix;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    public sealed partial class HintPopup : Window
    {
        /// <summary>
        /// The single open popup. ShowAt sets it, and OnClosed clears it.
        /// </summary>
        private static HintPopup current;

        public HintPopup()
        {
            this.InitializeComponent();
        }

        public static HintPopup GetCurrent() =>
            current;

        private static void SetCurrent(HintPopup popup)
        {
            current = popup;
        }

        /// <summary>
        /// The cast needs provider to be a Control, or it throws InvalidCastException. The header
        /// is always shown on this path.
        /// </summary>
        public static HintPopup Show(HintProvider provider) => 
            ShowAt((System.Windows.Controls.Control) provider, provider.Hint, provider.HintPosition, provider.HintWidth, true);

        public static HintPopup ShowAt(System.Windows.Controls.Control target, object hint, HintPosition hintPosition, double width, bool showHeader)
        {
            if (GetCurrent() != null)
            {
                GetCurrent().Close();
            }
            System.Windows.Rect rect = GetScreenBounds(target);
            HintPosition position = hintPosition;
            // A zero position means no corner was requested, so one is chosen from the target's
            // window bounds. If there is no window, the work area is used.
            if (position == 0)
            {
                position = ChoosePosition(rect, GetOwnerBounds(target));
            }
            HintPopup popup = new HintPopup();
            popup.Width = width;
            HintPopup arrowedPopup = popup;
            arrowedPopup.HintContent.Content = hint;
            arrowedPopup.HeaderBorder.Visibility = arrowedPopup.HeaderSeparator.Visibility = showHeader ? Visibility.Visible : Visibility.Collapsed;
            // The window is shown fully transparent first. PlaceArrow needs the arrow's
            // ActualHeight and screen mapping, which exist only after layout. The window then
            // moves into place before the saved opacity is restored.
            double num = arrowedPopup.Opacity;
            arrowedPopup.Opacity = 0.0;
            arrowedPopup.Show();
            arrowedPopup.PlaceArrow(rect, position);
            arrowedPopup.Opacity = num;
            SetCurrent(arrowedPopup);
            return arrowedPopup;
        }

        private static HintPosition ChoosePosition(System.Windows.Rect target, System.Windows.Rect bounds)
        {
            // Each test prefers the side with more room, and ties go to top or left. Example:
            // target from x 600 to 700 inside bounds 0 to 800 has 100 free on the right and 600 on
            // the left. If it also has more room below, the result is LeftBottom.
            bool flag = (bounds.Bottom - target.Bottom) > (target.Top - bounds.Top);
            bool flag2 = (bounds.Right - target.Right) > (target.Left - bounds.Left);
            return !flag ? (!flag2 ? HintPosition.LeftTop : HintPosition.RightTop) : (!flag2 ? HintPosition.LeftBottom : HintPosition.RightBottom);
        }

        private static System.Windows.Rect GetOwnerBounds(DependencyObject element)
        {
            Window window = Window.GetWindow(element);
            return ((window != null) ? GetScreenBounds(window) : SystemParameters.WorkArea);
        }

        private void PlaceArrow(System.Windows.Rect target, HintPosition position)
        {
            System.Windows.Shapes.Polygon arrow;
            // The anchor sits a quarter of the target height off the arrow. For top corners it is
            // below the arrow's bottom edge; otherwise it is above the arrow's top edge. That
            // anchor is placed on the target centre. Example: target height 40 in a bottom corner
            // puts the arrow top 10 below centre.
            double num = -target.Height / 4.0;
            switch (position)
            {
                case HintPosition.LeftTop:
                    arrow = this.LeftTopArrow;
                    num = arrow.ActualHeight - num;
                    break;

                case HintPosition.RightTop:
                    arrow = this.RightTopArrow;
                    num = arrow.ActualHeight - num;
                    break;

                case HintPosition.LeftBottom:
                    arrow = this.LeftBottomArrow;
                    break;

                case HintPosition.RightBottom:
                    arrow = this.RightBottomArrow;
                    break;

                default:
                    // ChoosePosition only returns the four handled corners. A non-zero value given
                    // to ShowAt that is none of these throws here.
                    throw new NotSupportedException();
            }
            arrow.Visibility = Visibility.Visible;
            // The anchor goes from arrow coordinates to screen and back to window coordinates.
            // Subtracting it from the target centre gives Left and Top.
            System.Windows.Point point = base.PointFromScreen(arrow.PointToScreen(new System.Windows.Point(arrow.ActualWidth / 2.0, num)));
            base.Left = ((target.Left + target.Right) / 2.0) - point.X;
            base.Top = ((target.Top + target.Bottom) / 2.0) - point.Y;
        }

        private static System.Windows.Rect GetScreenBounds(FrameworkElement element)
        {
            System.Windows.Point point = element.PointToScreen(new System.Windows.Point(0.0, 0.0));
            // PointToScreen returns device pixels. The origin is passed through
            // DpiHelper.PointFromDevice before it is paired with the ActualWidth and ActualHeight
            // size.
            System.Windows.Point point2 = DpiHelper.PointFromDevice(point);
            return new System.Windows.Rect(point2, new System.Windows.Size(element.ActualWidth, element.ActualHeight));
        }

        private void OnDeactivated(object sender, EventArgs e)
        {
            // Close is queued on the dispatcher, so it runs after the deactivation event finishes
            // rather than inside it.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.Close));
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Clearing the content detaches the hint object from this window. A WPF element can
            // have only one parent, so this lets a later popup show the same hint element.
            this.HintContent.Content = null;
            // A queued close can run after ShowAt has already recorded a newer popup. This check
            // keeps that newer reference intact.
            if (GetCurrent() == this)
            {
                SetCurrent(null);
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key closes the popup. The key is marked handled so it goes no further.
            this.Close();
            e.Handled = true;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
