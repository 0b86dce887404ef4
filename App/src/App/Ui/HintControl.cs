/*
 * Shows a hint element in a popup. Clicking the link opens a HintPopup for this control and
 * remembers it. A press on the hint button closes that popup only if it is still the current one.
 * HintPosition and HintWidth are plain dependency properties with type defaults.
 */
using System.Windows;
using System.Windows.Input;

namespace App.Ui
{
	/// <summary>
	/// Interaction logic for HintControl.xaml
	/// </summary>
	public sealed partial class HintControl : System.Windows.Controls.UserControl
	{
		public UIElement Hint { get { return (UIElement)GetValue(HintProperty); } set { SetValue(HintProperty, value); } }
		public evveTix.Hint.HintPosition HintPosition { get { return (evveTix.Hint.HintPosition)GetValue(HintPositionProperty); } set { SetValue(HintPositionProperty, value); } }
		public int HintWidth { get { return (int)GetValue(HintWidthProperty); } set { SetValue(HintWidthProperty, value); } }
		
		public static readonly System.Windows.DependencyProperty HintProperty = System.Windows.DependencyProperty.Register(
			"Hint", typeof(UIElement), typeof(HintControl));

		public static readonly DependencyProperty HintPositionProperty = DependencyProperty.Register(
			"HintPosition", typeof(evveTix.Hint.HintPosition), typeof(HintControl));

		public static readonly DependencyProperty HintWidthProperty = DependencyProperty.Register(
			"HintWidth", typeof(int), typeof(HintControl));

		#region Fields

		/// <summary>
		/// Popup opened by this control; it is set by the link click and cleared when the button
		/// closes it.
		/// </summary>
		private HintPopup _hintPopup;

		#endregion Fields

		#region Construction

		public HintControl()
		{
			InitializeComponent();
		}

		#endregion Construction

		#region Methods

		private void HyperlinkHint_OnClick(object sender, RoutedEventArgs e)
		{
			_hintPopup =
				HintPopup.Show(this);
		}

		private void HintButton_OnPreviewMouseDown(object sender, MouseButtonEventArgs args)
		{
			// Both checks are needed: with no popup open, both sides are null and would compare
			// equal. If another popup has replaced this one, the press is left alone.
			if (_hintPopup == HintPopup.GetCurrent() &&
				HintPopup.GetCurrent()!=null)
			{
				_hintPopup.Close();
				_hintPopup = null;
				args.Handled = true;
			}
		}

		#endregion Methods
	}
}
