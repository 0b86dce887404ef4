using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ActorSetupWizard {
    public sealed class ColorMenuItem : MenuItem
    {
        public static readonly DependencyProperty ColorProperty;

        public static readonly DependencyProperty TextProperty;

        private readonly Rectangle _colorGlyph = new Rectangle
        {
            Width = 40,
            Margin = new Thickness(4, 1, 6, 1)
        };

        private readonly AccessText _text = new AccessText();

        static ColorMenuItem()
        {
            ColorProperty = DependencyProperty.Register(
                ResourceStrings4.GetString(-1721297787), typeof (Color),
                typeof (ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem) d).UpdateHeader()));
            TextProperty = DependencyProperty.Register(
                ResourceStrings4.GetString(-1721317154), typeof (string),
                typeof (ColorMenuItem), new PropertyMetadata((d, e) => ((ColorMenuItem) d).UpdateHeader()));
        }

        public ColorMenuItem()
        {
            Header = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = {_colorGlyph, _text}
            };

            Loaded += OnLoaded;
        }

        public Color Color
        {
            get { return (Color) GetValue(ColorProperty); }
            set
            {
                SetValue(ColorProperty, value);
                UpdateHeader();
            }
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                UpdateHeader();
            }
        }

        private void UpdateHeader()
        {
            _colorGlyph.Fill = new SolidColorBrush(Color);
            _text.Text = Text;
        }

        private void OnLoaded(object sender,
            RoutedEventArgs e)
        {
            UpdateHeader();
        }
    }
}
