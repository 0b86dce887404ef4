using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;

namespace App.Ui
{
	public sealed class ColorMenuItem : MenuItem
	{
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateIndicator()));

		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set
			{
				SetValue(ColorProperty, value);
				UpdateIndicator();
			}
		}

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateIndicator()));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set
			{
				SetValue(TextProperty, value);
				UpdateIndicator();
			}
		}

		readonly Rectangle _indicator;
		readonly AccessText _accessText;

		public ColorMenuItem()
		{
			_indicator = new Rectangle { Width = 40, Margin = new Thickness(4, 1, 6, 1) };
			_accessText = new AccessText();
			Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { _indicator, _accessText } };
			Loaded += HandleColorPickerItemLoaded;
		}

		void UpdateIndicator()
		{
			_indicator.Fill = new SolidColorBrush(Color);
			_accessText.Text = Text;
		}

		/// <summary>
		/// Values applied by bindings, styles or SetValue bypass the Color and Text setters and
		/// refresh the swatch and caption through the properties' changed callback; the item
		/// refreshes them again once it loads.
		/// </summary>
		void HandleColorPickerItemLoaded(object sender, RoutedEventArgs e)
		{
			UpdateIndicator();
		}
	}
}
