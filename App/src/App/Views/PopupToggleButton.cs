using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace App.Views
{
	public sealed class PopupToggleButton : ToggleButton
	{
		public static readonly DependencyProperty PopupProperty = DependencyProperty.Register("Popup", typeof(Popup), typeof(PopupToggleButton), new PropertyMetadata(new PropertyChangedCallback(OnPopupChanged)));

		public Popup Popup
		{
			get
			{
				return (Popup)GetValue(PopupProperty);
			}
			set
			{
				SetValue(PopupProperty, value);
			}
		}

		public PopupToggleButton()
		{
			IsTabStop = false;
		}

		private static void OnPopupChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			((PopupToggleButton)target).OnPopupChanged(e.OldValue as Popup, e.NewValue as Popup);
		}

		private void OnPopupChanged(Popup oldPopup, Popup newPopup)
		{
			if (oldPopup != null)
			{
				oldPopup.Closed -= OnPopupClosed;
			}
			if (newPopup != null)
			{
				newPopup.Closed += OnPopupClosed;
				if (newPopup.PlacementTarget == null)
				{
					newPopup.PlacementTarget = this;
				}
			}
		}

		protected override void OnChecked(RoutedEventArgs e)
		{
			base.OnChecked(e);
			if (Popup != null)
			{
				Popup.IsOpen = true;
			}
		}

		protected override void OnUnchecked(RoutedEventArgs e)
		{
			base.OnUnchecked(e);
			if (Popup != null)
			{
				Popup.IsOpen = false;
			}
		}

		private void OnPopupClosed(object sender, EventArgs e)
		{
			if (!IsPressed)
			{
				IsChecked = false;
			}
		}
	}
}
