/*
 * Adds an attached boolean property for Hyperlink elements that opens their link outside the
 * application. Setting it true subscribes one shared static handler to RequestNavigate, and
 * setting it false removes it. The handler passes absolute URIs to Process.Start, and it logs any
 * failure to the trace output instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace App.Hints
{
    /// <summary>
    /// This class is used by the Hyperlink control to open their URI in a new browser window
    /// </summary>
    public static class HyperlinkBrowserExtensions
    {
        /// <summary>
        /// The default is false, and WPF runs the change callback only when the value actually
        /// changes, so setting true twice subscribes the handler once.
        /// </summary>
        public static readonly DependencyProperty OpenInBrowserProperty = DependencyProperty.RegisterAttached("OpenInBrowser",
                                                                                            typeof(bool), typeof(HyperlinkBrowserExtensions),
                                                                                            new PropertyMetadata(false, OnOpenInBrowserChanged));

        public static bool GetOpenInBrowser(Hyperlink source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            return (bool)source.GetValue(OpenInBrowserProperty);
        }

        public static void SetOpenInBrowser(Hyperlink source, bool value)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            source.SetValue(OpenInBrowserProperty, value);
        }

        private static void OnOpenInBrowserChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On any element that isn't a Hyperlink, the value is stored but has no effect.
            Hyperlink source = d as Hyperlink;
            if (source == null)
                return;

            if ((bool)e.NewValue)
                Attach(source);
            else
                Detach(source);
        }

        private static void Attach(Hyperlink source)
        {
            source.RequestNavigate += OnRequestNavigate;
        }

        private static void Detach(Hyperlink source)
        {
            source.RequestNavigate -= OnRequestNavigate;
        }

        private static void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Relative or null URIs are ignored.
            if (e.Uri != null && e.Uri.IsAbsoluteUri)
            {
                try
                {
                    Process.Start(e.Uri.ToString());
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, so a failed launch does nothing
                    // visible.
                    Trace.WriteLine(string.Format("Can't open URI '{0}', the exception '{1}'", e.Uri, ex.Message));
                }
            }
        }
    }
}
