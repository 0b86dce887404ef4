/*
 * A menu item whose header shows a colored rectangle followed by access-key text, kept in step
 * with its Color and Text dependency properties. The property wrappers, the change callbacks and
 * the Loaded handler all call UpdateSwatch, which builds a new brush from Color and copies Text
 * into the header, so the defaults show even if neither property is ever set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace App.Hints
{
    public sealed class ColorMenuItem : MenuItem
    {
        /// <summary>
        /// Any change to either property, whether it comes from a binding, a style or SetValue,
        /// reaches the instance's UpdateSwatch through this callback.
        /// </summary>
        public static readonly DependencyProperty ColorProp = DependencyProperty.Register("Color", typeof(Color), typeof(ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateSwatch()));
        public static readonly DependencyProperty TextProp = DependencyProperty.Register("Text", typeof(string), typeof(ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateSwatch()));

        /// <summary>
        /// Values set through SetValue or bindings bypass these wrappers and refresh the swatch
        /// through the properties' changed callback.
        /// </summary>
        public Color Color { get { return (Color)GetValue(ColorProp); } set { SetValue(ColorProp, value); UpdateSwatch(); } }
        public string Text { get { return (string)GetValue(TextProp); } set { SetValue(TextProp, value); UpdateSwatch(); } }

        readonly Rectangle _swatch;
        readonly AccessText _header;

        public ColorMenuItem()
        {
            // Only the width is fixed; the margins separate the rectangle from the menu edge and
            // from the text that follows it.
            _swatch = new Rectangle { Width = 40, Margin = new Thickness(4, 1, 6, 1) };
            _header = new AccessText();
            // An AccessText header lets an underscore in Text mark the menu item's access key.
            Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { _swatch, _header } };
            Loaded += Color_Header_Loaded;
        }

        void UpdateSwatch()
        {
            _swatch.Fill = new SolidColorBrush(Color);
            _header.Text = Text;
        }

        private void Color_Header_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateSwatch();
        }
    }
}
