/*
 * A toggle button tied to a Popup: checking opens it, unchecking closes it, and a close from
 * elsewhere unchecks the button unless the button is pressed. Setting the Popup property moves the
 * Closed subscription from the old popup to the new one. It also makes the button the placement
 * target when the popup has none.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace App.Views
{
	//=====================================================================================================================
	public sealed class PopupToggleButton : ToggleButton
	{
		public static readonly DependencyProperty PopupProperty = DependencyProperty.Register(
			StringTable.pxg(1111000398), typeof(Popup), typeof(PopupToggleButton),
			new PropertyMetadata(OnPopupChanged));

		//-----------------------------------------------------------
		public PopupToggleButton()
		{
			IsTabStop = false;
		}

		//-----------------------------------------------------------
		public Popup Popup
		{
			get { return (Popup)GetValue(PopupProperty); }
			set { SetValue(PopupProperty, value); }
		}

		//-----------------------------------------------------------
		private static void OnPopupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PopupToggleButton)d).OnPopupChanged(e.OldValue as Popup, e.NewValue as Popup);
		}
		private void OnPopupChanged(Popup oldPopup, Popup newPopup)
		{
			// Detaching the old popup stops it from unchecking this button after it has been
			// replaced.
			if (oldPopup != null)
				oldPopup.Closed -= Popup_Closed;

			if (newPopup != null)
			{
				newPopup.Closed += Popup_Closed;

				// A placement target that is already set is kept.
				if (newPopup.PlacementTarget == null)
					newPopup.PlacementTarget = this;
			}
		}

		//-----------------------------------------------------------
		protected override void OnChecked(RoutedEventArgs e)
		{
			base.OnChecked(e);

			if (Popup != null)
				Popup.IsOpen = true;
		}
		protected override void OnUnchecked(RoutedEventArgs e)
		{
			base.OnUnchecked(e);

			if (Popup != null)
				Popup.IsOpen = false;
		}

		//-----------------------------------------------------------
		private void Popup_Closed(object sender, EventArgs e)
		{
			// While the button is pressed, the click in progress toggles IsChecked itself;
			// clearing it here as well would let that click turn it back on and reopen the popup.
			if (!IsPressed)
				IsChecked = false;
		}
	}
}
