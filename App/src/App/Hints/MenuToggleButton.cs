/*
 * A toggle button that drives a ContextMenu: checking it opens the menu and unchecking it closes
 * the menu. When the menu closes by itself, the button unchecks so the two stay in step. Replacing
 * the menu moves the Closed subscription from the old menu to the new one.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace App.Hints
{
	public sealed class MenuToggleButton : ToggleButton
	{
		/// <summary>
		/// The change callback moves the Closed handler between menus whenever Menu is set or
		/// cleared.
		/// </summary>
		public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(LookupStrings.kbz(-912008308), typeof(ContextMenu), typeof(MenuToggleButton), new PropertyMetadata(new PropertyChangedCallback(MenuToggleButton.OnMenuChanged)));
		public ContextMenu Menu
		{
			get
			{
				return (ContextMenu)GetValue(MenuToggleButton.MenuProperty);
			}
			set
			{
				SetValue(MenuToggleButton.MenuProperty, value);
			}
		}
		private static void OnMenuChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			MenuToggleButton button = (MenuToggleButton)sender;
			button.UpdateMenu(e.OldValue as ContextMenu, e.NewValue as ContextMenu);
		}
		private void UpdateMenu(ContextMenu oldMenu, ContextMenu newMenu)
		{
			// Unsubscribing keeps a replaced menu from unchecking this button when it later
			// closes.
			if (oldMenu != null)
			{
				oldMenu.Closed -= new RoutedEventHandler(this.OnMenuClosed);
			}
			if (newMenu != null)
			{
				newMenu.Closed += new RoutedEventHandler(this.OnMenuClosed);
				// A placement target that is already set is kept, and only an unset one is pointed
				// at this button.
				if (newMenu.PlacementTarget == null)
				{
					newMenu.PlacementTarget = this;
				}
			}
		}
		protected override void OnChecked(RoutedEventArgs e)
		{
			base.OnChecked(e);
			if (this.Menu != null)
			{
				this.Menu.IsOpen = true;
			}
		}
		protected override void OnUnchecked(RoutedEventArgs e)
		{
			base.OnUnchecked(e);
			if (this.Menu != null)
			{
				this.Menu.IsOpen = false;
			}
		}
		/// <summary>
		/// Setting IsChecked to false goes through OnUnchecked, which sets IsOpen to false on the
		/// menu that has already closed. If the button is already unchecked, nothing changes.
		/// </summary>
		private void OnMenuClosed(object sender, RoutedEventArgs e)
		{
			base.IsChecked = new bool?(false);
		}
	}
}
