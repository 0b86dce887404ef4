/*
 * A menu item whose header is a colour swatch followed by access-key text. Changing Color or Text
 * runs UpdateUI, which repaints the swatch and label. The item also refreshes once when it is
 * loaded.
 */
using System.Windows; 
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
 

namespace dorvoVio
{
	public class ColorMenuItem:MenuItem
	{
		/// <summary>
		/// Both change callbacks call UpdateUI, so a value set by a binding or a style also
		/// repaints the header.
		/// </summary>
		public static readonly DependencyProperty ColorProperty= DependencyProperty.Register("Color", typeof(Color), typeof(ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateUI()));
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateUI()));

		public ColorMenuItem()
		{
			// The rectangle is the colour swatch. It is 40 units wide, and its height follows the
			// header panel.
			rect = new Rectangle() { Width=40, Margin=new Thickness(4, 1, 6, 1)};
			// AccessText is used so an underscore in Text marks the menu's access key.
			label = new AccessText();
			Header = new StackPanel(){ Orientation=Orientation.Horizontal, Children = {rect,label}};
			Loaded+= (s, e) =>
				{
					UpdateUI();
				};
		}


		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			// Bindings and styles call SetValue directly and skip this setter; the property's
			// changed callback runs UpdateUI for them.
			set { SetValue(ColorProperty, value); UpdateUI(); }
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); UpdateUI(); }
		}

		void UpdateUI()
		{
			// A new brush is built on each update from the current Color.
			rect.Fill = new SolidColorBrush(Color);
			label.Text = Text;
		}

		void OnLoaded(object s, RoutedEventArgs e)
		{
			UpdateUI();
		}

		private readonly Rectangle rect;
		private readonly AccessText label;
	}
}
