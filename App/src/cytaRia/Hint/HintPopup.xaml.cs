/*
 * A single-instance popup window that shows a HintProvider's hint element beside it. Show closes
 * any current popup and takes the provider's screen rectangle. It resolves Auto toward the side
 * with more room inside the provider's window, or the work area if the root is not a Window. It
 * then shows the popup at zero opacity so it can place the pointing appendix on the provider's
 * centre before it becomes visible. The popup closes on deactivation or any key press; on close it
 * detaches the hint and clears Current.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace cytaRia.Hint
{
public enum HintPosition
{
Auto,LeftTop,LeftBottom,RightTop,RightBottom,
}
public partial class HintPopup : Window
{
private static HintPopup current =null;
public static HintPopup
Current
{get { return current; }private set { current = value; }}
public static HintPopup
Show(HintProvider source)
{
if (source == null)
throw new ArgumentNullException(ResourceStrings.GetString(885925998));
if (Current != null)
Current.Close();
Rect srcRect =
new Rect(
source.PointToScreen(new Point(0, 0)),
new Size(source.ActualWidth, source.ActualHeight));
HintPosition position = source.HintPosition;
if (position == HintPosition.Auto)
position = GetAutoPosition(srcRect, GetWorkRect(source));
HintPopup w =
new HintPopup()
{
Width = source.HintWidth,
};
if (source.Hint != null)
w.MainPanel.Children.Add(source.Hint);
double opacity = w.Opacity;
// The window must be shown and laid out before the appendix's ActualHeight and PointToScreen give
// real values.
w.Opacity = 0;
w.Show();
w.Position(srcRect, position);
w.Opacity = opacity;
Current = w;
return w;
}
private static HintPosition
GetAutoPosition(Rect srcRect, Rect workRect)
{
// More room below than above gives a Bottom position, and more room to the right gives a Right
// one.
bool isVerticalUp = workRect.Bottom - srcRect.Bottom > srcRect.Top - workRect.Top;
bool isHorizontalRight = workRect.Right - srcRect.Right > srcRect.Left - workRect.Left;
if (isVerticalUp)
return isHorizontalRight
? HintPosition.RightBottom
: HintPosition.LeftBottom;
else
return isHorizontalRight
? HintPosition.RightTop
: HintPosition.LeftTop;
}
private static Rect
GetWorkRect(
DependencyObject source)
{
Window window =
GetVisualTreeRoot(source) as Window;
return window == null
? SystemParameters.WorkArea
: new Rect(
window.PointToScreen(new Point(0, 0)),
new Size(window.ActualWidth, window.ActualHeight));
}
private static DependencyObject
GetVisualTreeRoot(
DependencyObject source)
{
// Follows visual parents for Visual or Visual3D nodes and logical parents otherwise, returning the
// last non-null ancestor.
DependencyObject par = source, res = source;
while (par != null)
{
res = par;
if (par is System.Windows.Media.Visual || par is System.Windows.Media.Media3D.Visual3D)
par = System.Windows.Media.VisualTreeHelper.GetParent(par);
else
par = System.Windows.LogicalTreeHelper.GetParent(par);
}
return res;
}
private void
Position(Rect srcRect, HintPosition position)
{
// For a source 40 high the anchor sits 10 above the appendix top; in the Top cases it becomes
// appendix height plus 10. The window is then moved so that point lands on the source's centre.
double verticalOffset = -srcRect.Height / 4;
Polygon appendix;
switch (position)
{
case HintPosition.LeftTop:
appendix = RightBottomAppendix;
verticalOffset = appendix.ActualHeight - verticalOffset;
break;
case HintPosition.RightTop:
appendix = LeftBottomAppendix;
verticalOffset = appendix.ActualHeight - verticalOffset;
break;
case HintPosition.LeftBottom:
appendix = RightTopAppendix;
break;
case HintPosition.RightBottom:
appendix = LeftTopAppendix;
break;
default:
// Auto is resolved in Show, so it does not reach here.
throw new NotSupportedException();
}
appendix.Visibility = System.Windows.Visibility.Visible;
Point offset =
this.PointFromScreen(
appendix.PointToScreen(new Point(appendix.ActualWidth / 2, verticalOffset)));
Left = (srcRect.Left + srcRect.Right) / 2 - offset.X;
Top = (srcRect.Top + srcRect.Bottom) / 2 - offset.Y;
}
private void
Window_Deactivated(object sender, EventArgs e)
{
// Close is queued on the dispatcher instead of being called inside the Deactivated handler.
Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(Close));
}
private void
Window_Closed(object sender, EventArgs e)
{
MainPanel.Children.Clear();
if (Current == this)
Current = null;
}
private void
Window_PreviewKeyDown(object sender, KeyEventArgs e)
{
Close();
e.Handled = true;
}
}
}
