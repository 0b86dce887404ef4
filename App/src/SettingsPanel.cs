/// <summary>
/// A 650 by 320 user control with a lavender background, font size 14 and padding of 6.
/// </summary>
public class SettingsPanel : System.Windows.Controls.UserControl
{
    public SettingsPanel()
    {
        this.Height = 320d;
        this.Width = 650d;
        this.Background = System.Windows.Media.Brushes.Lavender;
        this.FontSize = 14d;
        this.Padding = new System.Windows.Thickness(6d);
    }
}
