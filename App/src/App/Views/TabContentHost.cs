namespace App.Views
{
    /// <summary>
    /// Written from its only user, MainWindow2's scene tab, which hosts it and calls nothing on it:
    /// the content holder of that tab.
    /// </summary>
    public sealed class TabContentHost : System.Windows.Controls.ContentControl
    {
    }
}
