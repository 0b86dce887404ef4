/*
 * Content control that exposes a Menu dependency property. Once loaded, it finds the template part
 * named "bar" and binds that Border's Background to the BorderBrush of an ancestor. Nothing is
 * bound if there is no template or no Border named bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;

namespace dorvoVio
{
	public class SplitButtonContent : ContentControl
	{
		public static readonly DependencyProperty MenuProperty =
			DependencyProperty.Register(
				"Menu",
				typeof(ContextMenu),
				typeof(SplitButtonContent));

		public ContextMenu Menu
		{
			get { return (ContextMenu)GetValue(MenuProperty); }
			set { SetValue(MenuProperty, value); }
		}

		public SplitButtonContent()
		{
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs args)
		{
			// Bind our border's background to the border brush of the enclosing element
			if (Template != null)
			{
				var border = Template.FindName("bar", this) as Border;
				if (border != null)
				{
					var binding = new Binding {Path = new PropertyPath("BorderBrush")};
					// Parent is the logical parent; when it is a Button, the nearest Border
					// ancestor supplies the brush instead of the nearest ButtonBase.
					if (Parent is Button)
					{
						binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
						{
							AncestorType = typeof(Border)
						};
					}
					else
					{
						binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
						{
							AncestorType = typeof(ButtonBase)
						};
					}
					border.SetBinding(Border.BackgroundProperty, binding);
				}
			}
		}
	}
}
