/*
 * Lets callers read and replace the window's top, middle and bottom text blocks, and handles
 * hyperlink clicks. Web links go to the operating system through Process.Start, and local links
 * are resolved against the folder the assembly was loaded from.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace App.Ui {
public sealed partial class AboutWindow : Window {
    public string GetMiddleText() {
        return MiddleText.Text;
    }
    public void SetMiddleText(string text) {
        MiddleText.Text = text;
    }
    public string GetBottomText() {
        return BottomText.Text;
    }
    public void SetBottomText(string text) {
        BottomText.Text = text;
    }
    public string GetTopText() {
        return TopText.Text;
    }
    public void SetTopText(string text) {
        TopText.Text = text;
    }

    void Link_RequestNavigate(object sender, RequestNavigateEventArgs e) {
        var link = (Hyperlink)sender;
        string uri = link.NavigateUri.ToString();
        // Handled is set so the window itself does not also try to navigate to the link.
        Process.Start(new ProcessStartInfo(uri));
        e.Handled = true;
    }

    void LocalLink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
        // CodeBase is a file URI, so it is parsed as a Uri and LocalPath turns it into an ordinary
        // path whose folder anchors the relative link text.
        string exePath = new Uri(this.GetType().Assembly.CodeBase).LocalPath;
        string dir = Path.GetDirectoryName(exePath);
        Process.Start(Path.Combine(dir, e.Uri.OriginalString));
    }
}
}
