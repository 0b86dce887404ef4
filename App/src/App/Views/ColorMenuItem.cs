/*
 * A menu item whose header shows a 40-wide colour swatch followed by access text. The Color and
 * Text dependency properties both redraw the header through UpdateVisuals. That method runs from
 * the property-changed callbacks, from the CLR setters and once on Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace App.Views {
    public sealed class ColorMenuItem : MenuItem {
        /// <summary>
        /// The callback fires only when the value actually changes. Values set by bindings or
        /// styles reach the header only through it.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(ResourceStrings4.GetString(1111051050), typeof (Color), typeof (ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem) d).UpdateVisuals()));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(ResourceStrings4.GetString(1110992031), typeof (string), typeof (ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem) d).UpdateVisuals()));

        readonly Rectangle colorRectangle;
        readonly AccessText accessText;

        public ColorMenuItem() {
            colorRectangle = new Rectangle { Width = 40, Margin = new Thickness(4, 1, 6, 1) };
            // AccessText lets an underscore in Text mark the menu access key.
            accessText = new AccessText();
            Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { colorRectangle, accessText } };
            Loaded += OnLoaded;
        }

        /// <summary>
        /// The setter updates the visuals directly; bindings and styles bypass it and update them
        /// through the property's changed callback.
        /// </summary>
        public Color Color {
            get { return (Color) GetValue(ColorProperty); }
            set {
                SetValue(ColorProperty, value); UpdateVisuals();
            }
        }

        public string Text {
            get { return (string) GetValue(TextProperty); }
            set {
                SetValue(TextProperty, value); UpdateVisuals();
            }
        }

        void UpdateVisuals() {
            // Each update allocates a new brush rather than mutating the old one.
            colorRectangle.Fill = new SolidColorBrush(Color);
            accessText.Text = Text;
        }

        void OnLoaded(object a, System.Windows.RoutedEventArgs b) {
            // Change callbacks do not fire for default values, so without this call an untouched
            // item would show an empty swatch and no text.
            UpdateVisuals();
        }
    }
}
