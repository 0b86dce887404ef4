#pragma warning disable
#region Using directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

#endregion


namespace MotionCapture.Ui
{
    /// <summary>
    /// A MenuItem that shows a color swatch together with a text.
    /// </summary>
    public sealed class ColorMenuItem : System.Windows.Controls.MenuItem
    {
        /// <summary>
        /// Color property.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(ResourceStrings4.GetString(-2063333340), typeof(System.Windows.Media.Color), typeof(ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateContent()));
        /// <summary>
        /// Color property.
        /// </summary>
        public System.Windows.Media.Color Color
        {
            get { return (System.Windows.Media.Color)GetValue(ColorProperty); }
            // Values set through bindings, styles or XAML skip this setter; the property's
            // changed callback runs UpdateContent for them.
            set { SetValue(ColorProperty, value); UpdateContent(); }
        }

        /// <summary>
        /// Text property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(ResourceStrings4.GetString(-2063294819), typeof(string), typeof(ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateContent()));
        /// <summary>
        /// Text property.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); UpdateContent(); }
        }
 
        /// <summary>
        /// Rectangle for displaying the color.
        /// </summary>
        private readonly System.Windows.Shapes.Rectangle colorRectangle;
        /// <summary>
        /// Label for displaying the text.
        /// </summary>
        private readonly System.Windows.Controls.AccessText textLabel;

        public ColorMenuItem()
        {
            colorRectangle = new System.Windows.Shapes.Rectangle { Width = 40, Margin = new Thickness(4, 1, 6, 1) };
            textLabel = new System.Windows.Controls.AccessText();
            Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { colorRectangle, textLabel } };
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Sets the color and the text.
        /// </summary>
        private void UpdateContent()
        {
            // A new brush is created on every call rather than changing the existing fill.
            colorRectangle.Fill = new SolidColorBrush(Color);
            // AccessText treats an underscore in the text as an access-key marker, and a null Text
            // leaves the label empty.
            textLabel.Text = Text;
        }

        /// <summary>
        /// Re-syncs the swatch and label on load, picking up values that were set without going
        /// through the property setters.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateContent();
        }
    }
}
