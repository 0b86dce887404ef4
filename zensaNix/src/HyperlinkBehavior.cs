/*
 * Adds an attached OpenInBrowser flag for Hyperlink elements that, when true, passes absolute
 * navigation targets to Process.Start. Changing the flag subscribes or unsubscribes one shared
 * static handler on the hyperlink's RequestNavigate event.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Diagnostics;

namespace zensaNix
{
    public static class HyperlinkBehavior
    {
        public static readonly DependencyProperty OpenInBrowserProperty = 
            DependencyProperty.RegisterAttached(
            "OpenInBrowser", 
            typeof(bool), 
            typeof(HyperlinkBehavior), 
            new PropertyMetadata(false, OnOpenInBrowserPropertyChanged));

        public static bool GetOpenInBrowser(Hyperlink hyperlink)
        {
            if (hyperlink == null)
                throw new ArgumentNullException("hyperlink");

            return (bool)hyperlink.GetValue(OpenInBrowserProperty);
        }

        public static void SetOpenInBrowser(Hyperlink hyperlink, bool value)
        {
            if (hyperlink == null)
                throw new ArgumentNullException("hyperlink");

            hyperlink.SetValue(OpenInBrowserProperty, value);
        }

        private static void OnOpenInBrowserPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var hyperlink = o as Hyperlink;
            if (hyperlink == null)
                return;

            // The callback fires only when the value actually changes, so setting true twice does
            // not subscribe the handler twice; objects other than Hyperlink are ignored above.
            if ((bool)args.NewValue == true)
                AttachHandlers(hyperlink);
            else
                DetachHandlers(hyperlink);
        }

        private static void AttachHandlers(Hyperlink hyperlink)
        {
            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
        }

        private static void DetachHandlers(Hyperlink hyperlink)
        {
            // Because the handler is a static method, removing it matches the delegate added in
            // AttachHandlers.
            hyperlink.RequestNavigate -= Hyperlink_RequestNavigate;
        }

        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Missing or relative URIs are skipped, since there is no absolute target to pass to
            // Process.Start.
            if (e.Uri != null && e.Uri.IsAbsoluteUri)
            {
                try
                {
                    Process.Start(e.Uri.ToString());
                }
                catch (Exception ex)
                {
                    // A failure to start the target is only written to the trace, so the exception
                    // does not propagate out of the navigation event.
                    Trace.WriteLine(string.Format(
                       "Could not navigate to '{0}':\r\n{1}", e.Uri, ex.Message));
                }
            }
        }
    }
}
