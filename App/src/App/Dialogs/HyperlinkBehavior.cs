/*
 * Lets a WPF Hyperlink open its target outside the application through an attached boolean flag.
 * Setting the flag true subscribes one shared static handler to the hyperlink's RequestNavigate
 * event, and setting it false unsubscribes it. The handler starts the absolute URI through
 * Process.Start and writes any failure to the trace output instead of throwing.
 */
using System;

namespace App.Dialogs
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Navigation;
    using System.Diagnostics;

    public static class HyperlinkBehavior
    {
        /// <summary>
        /// The default is false, so nothing is attached until the flag is set, and the callback
        /// runs only when the value actually changes, so setting true twice subscribes once.
        /// </summary>
        public static readonly DependencyProperty OpenInBrowserProperty = DependencyProperty.RegisterAttached(ResourceStrings.ljz(-98621006), typeof(bool), typeof(HyperlinkBehavior), new PropertyMetadata(false, new PropertyChangedCallback(OnOpenInBrowserChanged)));

        public static bool GetOpenInBrowser(Hyperlink hyperlink)
        {
            if (hyperlink == null)
                throw new ArgumentNullException(ResourceStrings.ljz(-98621026));

            return (bool)hyperlink.GetValue(OpenInBrowserProperty);
        }

        public static void SetOpenInBrowser(Hyperlink hyperlink, bool value)
        {
            if (hyperlink == null)
                throw new ArgumentNullException(ResourceStrings.ljz(-98621026));

            hyperlink.SetValue(OpenInBrowserProperty, value);
        }

        private static void OnOpenInBrowserChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Hyperlink hyperlink = d as Hyperlink;

            // The flag can land on elements that are not hyperlinks, and those are ignored.
            if (hyperlink == null)
                return;

            if ((bool)e.NewValue)
                Attach(hyperlink);
            else
                Detach(hyperlink);
        }

        private static void Attach(Hyperlink hyperlink)
        {
            // The handler is static and keeps no per-hyperlink state, so every hyperlink shares
            // it.
            hyperlink.RequestNavigate += OnRequestNavigate;
        }

        private static void Detach(Hyperlink hyperlink)
        {
            hyperlink.RequestNavigate -= OnRequestNavigate;
        }

        private static void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Missing or relative URIs are skipped, since there is no base to resolve them against
            // here.
            if (e.Uri != null && e.Uri.IsAbsoluteUri)
            {
                try
                {
                    // A failure to start the target is caught and traced, so a click never raises
                    // an exception into the UI.
                    Process.Start(e.Uri.ToString());

                } catch (Exception ex) { Trace.WriteLine(string.Format(ResourceStrings.ljz(-98621042), e.Uri, ex.Message)); }
            }
        }
    }
}
