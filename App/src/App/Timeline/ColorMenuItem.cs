/*
 * Menu item whose header shows a color swatch beside a text label, both driven by two dependency
 * properties. The property setters, the changed callbacks and the Loaded event all call Update,
 * which rebuilds the swatch brush and copies the label text.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace App.Timeline
{
    public sealed class ColorMenuItem : MenuItem
    {
        /// <summary>
        /// Values set by bindings or styles reach Update through this callback. The cast holds
        /// because the property is registered only for this type.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem)d).Update()));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem)d).Update()));

        private readonly Rectangle _colorRectangle;
        private readonly AccessText _accessText;

        public ColorMenuItem()
        {
            this._colorRectangle = new Rectangle { Width = 40, Margin = new Thickness(4, 1, 6, 1) };
            this._accessText = new AccessText();
            this.Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { this._colorRectangle, this._accessText } };
            this.Loaded += ColorMenuItem_Loaded;
        }


        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set
            {
                SetValue(ColorProperty, value);

                // SetValue with a new value already raises the changed callback, so this repeats
                // the same refresh.
                this.Update();
            }
        }


        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);

                this.Update();
            }
        }


        /// <summary>
        /// Copies both properties onto the swatch and label. Values set through bindings or styles
        /// skip these CLR setters and get here through the properties' changed callback.
        /// </summary>
        private void Update()
        {
            this._colorRectangle.Fill = new SolidColorBrush(Color);
            this._accessText.Text = Text;
        }

        private void ColorMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshes once the item loads, so an item whose properties never changed still shows
            // its defaults.
            this.Update();
        }
    }
}
