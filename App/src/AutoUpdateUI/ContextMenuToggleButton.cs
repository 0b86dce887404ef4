/*
 * Links a toggle button to a ContextMenu so that checking the button opens the menu and unchecking
 * closes it. When the menu closes on its own, its Closed handler unchecks the button, so the two
 * stay in step. Assigning a new Menu moves the Closed subscription from the old menu to the new
 * one.
 */
using System.Windows;
using System.Windows.Controls;

namespace AutoUpdateUI
{
	public sealed class ContextMenuToggleButton : System.Windows.Controls.Primitives.ToggleButton
	{
	    public ContextMenuToggleButton()
	    {
	        // Keeps the button out of keyboard Tab navigation.
	        this.IsTabStop = false;
	    }

		public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(ResourceStrings4.GetString(-1817314084), typeof(ContextMenu), typeof(ContextMenuToggleButton), new PropertyMetadata(new PropertyChangedCallback(OnMenuChanged)));
	    public ContextMenu Menu
	    {
	        get
	        {
	            return (ContextMenu)GetValue(MenuProperty);
	        }
	        set
	        {
	            SetValue(MenuProperty, value);
	        }
	    }

		private static void OnMenuChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
	    {
	        ((ContextMenuToggleButton)sender).OnMenuChanged(e.OldValue as ContextMenu, e.NewValue as ContextMenu);
	    }

		private void OnMenuChanged(ContextMenu oldMenu, ContextMenu newMenu)
	    {
	        if (oldMenu != null)
	        {
	            // Unsubscribing stops a replaced menu from still unchecking this button when it
	            // closes.
	            oldMenu.Closed -= new System.Windows.RoutedEventHandler(OnMenuClosed);
	        }

	        if (newMenu != null)
	        {
	            newMenu.Closed += new System.Windows.RoutedEventHandler(OnMenuClosed);
	            // A placement target that is already set is kept; otherwise the menu opens
	            // relative to this button.
	            if (newMenu.PlacementTarget == null)
	            {
	                newMenu.PlacementTarget = this;
	            }
	        }
	    }

		protected override void OnChecked(RoutedEventArgs e)
	    {
	        base.OnChecked(e);
	        if (Menu != null)
	        {
	            Menu.IsOpen = true;
	        }
	    }

		protected override void OnUnchecked(RoutedEventArgs e)
	    {
	        base.OnUnchecked(e);
	        if (Menu != null)
	        {
	            Menu.IsOpen = false;
	        }
	    }

		private void OnMenuClosed(object sender, RoutedEventArgs e)
	    {
	        // Closing the menu some other way unchecks the button, so the next click checks it and
	        // opens the menu again.
	        IsChecked = false;
	    }
	}

}
