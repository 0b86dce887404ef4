using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace App.Views
{
	public sealed class ContextMenuToggleButton : ToggleButton
	{
		public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("Menu", typeof(ContextMenu), typeof(ContextMenuToggleButton), new PropertyMetadata(new PropertyChangedCallback(OnMenuChanged)));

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

		public ContextMenuToggleButton()
		{
			IsTabStop = false;
		}

		private static void OnMenuChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			((ContextMenuToggleButton)target).OnMenuChanged(e.OldValue as ContextMenu, e.NewValue as ContextMenu);
		}

		private void OnMenuChanged(ContextMenu oldMenu, ContextMenu newMenu)
		{
			if (oldMenu != null)
			{
				oldMenu.Closed -= OnMenuClosed;
			}
			if (newMenu != null)
			{
				newMenu.Closed += OnMenuClosed;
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
			IsChecked = false;
		}
	}
}
