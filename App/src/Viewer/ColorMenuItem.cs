using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
namespace Viewer
{
    public sealed class ColorMenuItem : MenuItem
    {
        #region Dependency property registration

        /// <summary>
        /// Registered with no default value, so Color defaults to transparent black and Text to null
        /// until set.
        /// </summary>
        public static readonly DependencyProperty ColorProperty
            = DependencyProperty.Register(ResourceStrings4.GetString(1188187441),
            typeof(System.Windows.Media.Color), typeof(ColorMenuItem),
            new PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateContent()));

        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register(ResourceStrings4.GetString(1188209656),
            typeof(string), typeof(ColorMenuItem),
            new PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateContent()));

        #endregion Dependency property registration

        #region Public properties

        /// <summary>
        /// Values set from XAML, styles or bindings go through SetValue directly and skip these
        /// setters; the swatch and caption pick them up when the properties' changed callback calls
        /// UpdateContent.
        /// </summary>
        public System.Windows.Media.Color Color
        {
            get { return (System.Windows.Media.Color)GetValue(ColorMenuItem.ColorProperty); }
            set { SetValue(ColorMenuItem.ColorProperty, value); UpdateContent(); }
        }

        public string Text
        {
            get { return (string)GetValue(ColorMenuItem.TextProperty); }
            set { SetValue(ColorMenuItem.TextProperty, value); UpdateContent(); }
        }

        #endregion Public properties

        #region Private fields

        private readonly Rectangle colorRectangle;
        private readonly AccessText accessText;

        #endregion Private fields

        public ColorMenuItem()
        {
            colorRectangle = new Rectangle { Width = 40, Margin = new Thickness(4, 1, 6, 1) };
            accessText = new AccessText();
            Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { colorRectangle, accessText } };
            Loaded += OnLoaded;
        }

        #region Private methods
        /// <summary>
        /// Rebuilds both visuals from the current property values, creating a new brush on every
        /// call.
        /// </summary>
        private void UpdateContent()
        {
            // update rect fill
            colorRectangle.Fill = new SolidColorBrush(this.Color);
            // update text
            accessText.Text = this.Text;
        }

        #endregion Private methods
    
        #region Event handlers

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateContent();
        }

        #endregion Event handlers
    }
}
