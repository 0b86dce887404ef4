/*
 * Fixed-size lavender panel. Hyperlink navigation in its content can be routed to
 * OnRequestNavigate, which passes the URI to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

internal class HelpPanel : UserControl
{
    public HelpPanel()
    {
        Height = 320;
        Width = 600;
        Background = Brushes.Lavender;
        FontSize = 14;
        Padding = new Thickness(6);
    }

    protected void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        var url = e.Uri.ToString();
        // Any launch failure is ignored. Handled is still set afterwards, so the host does not
        // navigate on its own.
        try
        {
            Process.Start(new ProcessStartInfo(url));
        }
        catch (Exception)
        {
        }
        e.Handled = true;
    }
}
