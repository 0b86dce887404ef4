/*
 * Shows one floating hint window at a time next to a host control, with an arrow pointing at the
 * host. Show closes any open hint and turns Auto into the side with more room inside the host's
 * window, or the work area if there is none. It then shows the window invisibly so its layout and
 * screen mapping exist, and moves it so the chosen arrow lands near the host's center. The static
 * current field holds the open hint, and OnClosed clears it only when the closing window is still
 * the one registered. Losing focus, any key press or the close button closes the hint.
 */
using evveTix.Hint;
using zensaNix;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace App.Views
{
    public sealed partial class HintPopup : Window
    {
        /// <summary>
        /// The one hint currently open, or null.
        /// </summary>
        static HintPopup current;

        public HintPopup()
        {
            InitializeComponent();
        }

        public static HintPopup GetCurrent() => current;

        static void SetCurrentHintWindow(HintPopup hintWindow)
        {
            current = hintWindow;
        }

        public static HintPopup Show(HintProvider HintHost)
        {
            return Show(HintHost, HintHost.Hint, HintHost.HintPosition, HintHost.HintWidth);
        }

        public static HintPopup Show(Control HintHost, object Content, HintPosition HintPosition, double Width, bool ShowTitleBar = true)
        {
            // Only one hint stays open, so the previous one is closed before the new one is built.
            current?.Close();

            Rect rHost = GetRect(HintHost);
            if (HintPosition == HintPosition.Auto)
            {
                HintPosition = GetAutoHintPosition(rHost, GetHostScreenRect(HintHost));
            }

            HintPopup HintWindow = new HintPopup { Width = Width };
            HintWindow.PART_HintContent.Content = Content;
            HintWindow.PART_TitleBar.Visibility = HintWindow.PART_TitleSeparator.Visibility = ShowTitleBar ? Visibility.Visible : Visibility.Collapsed;

            // Opacity stays at 0 while the window is shown and positioned, because
            // SwitchHintPosition maps points to and from the screen, which needs a shown window,
            // and the hint must not flash at its default place.
            double hintOpacity = HintWindow.Opacity;
            HintWindow.Opacity = 0;
            HintWindow.Show();
            HintWindow.SwitchHintPosition(rHost, HintPosition);
            HintWindow.Opacity = hintOpacity;
            SetCurrentHintWindow(HintWindow);
            return HintWindow;
        }

        static HintPosition GetAutoHintPosition(Rect rHostRect, Rect rScreenRect)
        {
            // Compares the free space on each side within rScreenRect. With a screen from 0 to
            // 1000 and a host spanning 250 to 300, there are 700 below against 250 above, so a
            // bottom position is chosen. Ties go to top and left because the tests are strict.
            bool isBottom = rScreenRect.Bottom - rHostRect.Bottom > rHostRect.Top - rScreenRect.Top;
            bool isRight = rScreenRect.Right - rHostRect.Right > rHostRect.Left - rScreenRect.Left;
            if (isBottom)
            {
                return isRight ? HintPosition.RightBottom : HintPosition.LeftBottom;
            }
            else
            {
                return isRight ? HintPosition.RightTop : HintPosition.LeftTop;
            }
        }

        static Rect GetHostScreenRect(DependencyObject HintHost)
        {
            Window hostWindow = Window.GetWindow(HintHost);
            // Without a host window, the desktop work area bounds the choice.
            return hostWindow == null ? SystemParameters.WorkArea : GetRect(hostWindow);
        }

        void SwitchHintPosition(Rect RHost, HintPosition position)
        {
            // Vertical anchor inside the arrow, a quarter of the host height. With a 40-high host
            // and a 12-high arrow, bottom positions anchor at -10, which is 10 above the arrow's
            // top. Top positions anchor at 22, which is 10 below the arrow's bottom. Auto must be
            // resolved before this call.
            double adjust = -RHost.Height / 4;
            Polygon triangle;
            switch (position)
            {
                case HintPosition.LeftTop:
                    triangle = leftTopArrow;
                    adjust = triangle.ActualHeight - adjust;
                    break;
                case HintPosition.RightTop:
                    triangle = rightTopArrow;
                    adjust = triangle.ActualHeight - adjust;
                    break;
                case HintPosition.LeftBottom:
                    triangle = leftBottomArrow;
                    break;
                case HintPosition.RightBottom:
                    triangle = PART_TriangleTL;
                    break;
                default:
                    throw new NotSupportedException();
            }
            triangle.Visibility = Visibility.Visible;
            // Maps the anchor point from arrow coordinates to window coordinates, then moves the
            // window so that point sits on the host's center.
            Point pTriangle = this.PointFromScreen(triangle.PointToScreen(new Point(triangle.ActualWidth / 2, adjust)));
            Left = (RHost.Left + RHost.Right) / 2 - pTriangle.X;
            Top = (RHost.Top + RHost.Bottom) / 2 - pTriangle.Y;
        }

        static Rect GetRect(FrameworkElement element)
        {
            // Takes the top-left screen point, passes it through DpiHelper.PointFromDevice, and
            // pairs it with the element's actual size.
            var lt = DpiHelper.PointFromDevice(element.PointToScreen(new Point()));
            return new Rect(lt, new Size(element.ActualWidth, element.ActualHeight));
        }

        void OnDeactivated(object sender, EventArgs e)
        {
            // The close is queued on the dispatcher rather than run inside the deactivation
            // handler.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(Close));
        }

        void OnClosed(object sender, EventArgs e)
        {
            // Drops the content so the closed window no longer references it. The check below
            // keeps a late close of an older hint from clearing a newer one.
            PART_HintContent.Content = null;
            if (GetCurrent() == this)
            {
                SetCurrentHintWindow(null);
            }
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Any key closes the hint, and the key is marked handled.
            Close();
            e.Handled = true;
        }

        void OnCloseHint(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
