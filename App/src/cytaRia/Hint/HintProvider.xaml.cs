/*
 * A user control that carries a hint element, position and width as dependency properties and
 * passes itself to HintPopup.Show when its button is clicked. It remembers the popup it opened. A
 * mouse press while that popup is still current closes the popup and marks the press handled, so
 * the button doesn't reopen it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace cytaRia.Hint
{
public partial class HintProvider : UserControl
{
public static readonly DependencyProperty
HintProperty
= DependencyProperty.Register(ResourceStrings.GetString(885925930), typeof(UIElement), typeof(HintProvider));
public UIElement
Hint
{get { return (UIElement)GetValue(HintProperty); }set { SetValue(HintProperty, value); }}
public static readonly DependencyProperty
HintPositionProperty
= DependencyProperty.Register(ResourceStrings.GetString(885925927), typeof(HintPosition), typeof(HintProvider));
public HintPosition
HintPosition
{get { return (HintPosition)GetValue(HintPositionProperty); }set { SetValue(HintPositionProperty, value); }}
public static readonly DependencyProperty
HintWidthProperty
= DependencyProperty.Register(ResourceStrings.GetString(885926088), typeof(int), typeof(HintProvider));
public int
HintWidth
{get { return (int)GetValue(HintWidthProperty); }set { SetValue(HintWidthProperty, value); }}
private HintPopup lastShown = null;
private void
Button_Click(object sender, RoutedEventArgs e)
{
lastShown = HintPopup.Show(this);
}
private void
Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
{
// Comparing with Current skips a popup that was already closed or replaced by another provider's.
if (lastShown == HintPopup.Current && HintPopup.Current != null)
{
lastShown.Close();
lastShown = null;
e.Handled = true;
}
}
}
}
