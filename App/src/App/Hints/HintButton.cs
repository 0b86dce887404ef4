/*
 * A user control that stores hint content, position and width in dependency properties and, on
 * click, opens a HintPopup for itself through HintPopup.ShowFor. It keeps the popup it opened, so
 * a later press on the same button can close that popup instead of showing it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evveTix.Hint;
namespace App.Hints
{
	public sealed partial class HintButton : UserControl
	{
		public static readonly DependencyProperty HintProperty;
		public static readonly DependencyProperty HintPositionProperty;
		public static readonly DependencyProperty HintWidthProperty;
		private HintPopup popup;
		static HintButton()
		{
			// These are registered without metadata, so an unset HintWidth reads 0 and is passed
			// to the popup as its Width, and an unset Hint leaves the popup's panel empty.
			HintButton.HintProperty = DependencyProperty.Register(LookupStrings.kbz(-912023085), typeof(UIElement), typeof(HintButton));
			HintButton.HintPositionProperty = DependencyProperty.Register(LookupStrings.kbz(-912023092), typeof(HintPosition), typeof(HintButton));
			HintButton.HintWidthProperty = DependencyProperty.Register(LookupStrings.kbz(-912023503), typeof(int), typeof(HintButton));
		}
		public UIElement Hint
		{
			get
			{
				return (UIElement)GetValue(HintButton.HintProperty);
			}
			set
			{
				SetValue(HintButton.HintProperty, value);
			}
		}
		public HintPosition HintPosition
		{
			get
			{
				return (HintPosition)GetValue(HintButton.HintPositionProperty);
			}
			set
			{
				SetValue(HintButton.HintPositionProperty, value);
			}
		}
		public int HintWidth
		{
			get
			{
				return (int)GetValue(HintButton.HintWidthProperty);
			}
			set
			{
				SetValue(HintButton.HintWidthProperty, value);
			}
		}
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.popup = HintPopup.ShowFor(this);
		}
		/// <summary>
		/// This runs before Click. The popup's own Deactivated handler only queues its close, so
		/// this button's popup can still be current here. Closing it and marking the press handled
		/// keeps Click from opening it again, so a second press toggles the hint off.
		/// </summary>
		private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (this.popup == HintPopup.Current() && HintPopup.Current() != null)
			{
				this.popup.Close();
				this.popup = null;
				e.Handled = true;
			}
		}
	}
}
