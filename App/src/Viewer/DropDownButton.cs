/*
 * Provides a toggle button that opens its attached ContextMenu when checked and closes it when
 * unchecked. When the menu closes on its own, the button is unchecked again so the two stay in
 * step. Assigning the Menu property moves the Closed handler from the old menu to the new one.
 */
namespace Viewer
{
	public sealed class DropDownButton : System.Windows.Controls.Primitives.ToggleButton
	{
		/// <summary>
		/// The registered property name comes from ResourceStrings4; the change callback keeps the
		/// Closed subscription on the current menu.
		/// </summary>
		public static readonly System.Windows.DependencyProperty MenuProperty = System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(1188224479), typeof(System.Windows.Controls.ContextMenu), typeof(DropDownButton), new System.Windows.PropertyMetadata(new System.Windows.PropertyChangedCallback(OnMenuChanged)));

		public System.Windows.Controls.ContextMenu Menu
		{
			get
			{
				return (System.Windows.Controls.ContextMenu)GetValue(MenuProperty);
			}
			set
			{
				SetValue(MenuProperty, value);
			}
		}

		private static void OnMenuChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			DropDownButton button = (DropDownButton)sender;
			button.AttachMenu(e.OldValue as System.Windows.Controls.ContextMenu, e.NewValue as System.Windows.Controls.ContextMenu);
		}

		/// <summary>
		/// The old menu is detached first so it no longer unchecks this button, but its
		/// PlacementTarget is left as it is.
		/// </summary>
		private void AttachMenu(System.Windows.Controls.ContextMenu oldMenu, System.Windows.Controls.ContextMenu newMenu)
		{
			if (oldMenu != null)
			{
				oldMenu.Closed -= new System.Windows.RoutedEventHandler(OnMenuClosed);
			}
			if (newMenu == null)
			{
				return;
			}
			newMenu.Closed += new System.Windows.RoutedEventHandler(OnMenuClosed);
			// An existing PlacementTarget is kept; the menu is anchored to this button only when
			// it has none.
			if (newMenu.PlacementTarget != null)
			{
				return;
			}
			newMenu.PlacementTarget = this;
		}

		protected override void OnChecked(System.Windows.RoutedEventArgs e)
		{
			base.OnChecked(e);
			// With no menu, the button just stays checked and nothing opens.
			if (Menu == null)
			{
				return;
			}
			Menu.IsOpen = true;
		}

		protected override void OnUnchecked(System.Windows.RoutedEventArgs e)
		{
			base.OnUnchecked(e);
			if (Menu == null)
			{
				return;
			}
			Menu.IsOpen = false;
		}

		/// <summary>
		/// Setting IsChecked to false runs OnUnchecked, which sets IsOpen to false on a menu that
		/// is already closed.
		/// </summary>
		private void OnMenuClosed(object sender, System.Windows.RoutedEventArgs e)
		{
			IsChecked = false;
		}
	}
}
