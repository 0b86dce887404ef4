using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace App.Views;

public sealed class StudioMenuItem : MenuItem
{
    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194548379), typeof(Color), typeof(StudioMenuItem), new PropertyMetadata((d, e) => ((StudioMenuItem)d).UpdateContent()));

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194589567), typeof(string), typeof(StudioMenuItem), new PropertyMetadata((d, e) => ((StudioMenuItem)d).UpdateContent()));

    private readonly Rectangle colorRect = new Rectangle
    {
        Width = 40.0,
        Margin = new Thickness(4.0, 1.0, 6.0, 1.0)
    };

    private readonly AccessText accessTextCtrl = new AccessText();

    public Color Color
    {
        get
        {
            return (Color)GetValue(ColorProperty);
        }
        set
        {
            SetValue(ColorProperty, value);
            // The header updates here, and through the property's changed callback when the
            // value is set another way.
            UpdateContent();
        }
    }

    public string Text
    {
        get
        {
            return (string)GetValue(TextProperty);
        }
        set
        {
            SetValue(TextProperty, value);
            UpdateContent();
        }
    }

    public StudioMenuItem()
    {
        // The header is built once. UpdateContent only swaps the rectangle's fill and the access
        // text, so the layout is kept.
        base.Header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { colorRect, accessTextCtrl }
        };
        // Bindings, styles and XAML can set Color and Text through SetValue without calling these
        // wrappers; the properties' changed callback refreshes the swatch and text for them, and
        // they are refreshed once more when the item loads.
        base.Loaded += LocalLoadEvent;
    }

    private void UpdateContent()
    {
        colorRect.Fill = new SolidColorBrush(Color);
        accessTextCtrl.Text = Text;
    }

    private void LocalLoadEvent(object sender, RoutedEventArgs e)
    {
        UpdateContent();
    }
}
