/// <summary>
/// Event data carrying one WPF media Color, set at construction and readable or replaceable through
/// GetColor and SetColor.
/// </summary>
public sealed class ColorChangedEventArgs : System.EventArgs
{
    private System.Windows.Media.Color color;

    public ColorChangedEventArgs(System.Windows.Media.Color color)
    {
        SetColor(color);
    }

    public System.Windows.Media.Color GetColor()
    {
        return color;
    }

    public void SetColor(System.Windows.Media.Color value)
    {
        color = value;
    }
}
