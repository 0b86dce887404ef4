using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace App.Ui
{
    /// <summary>
    /// A custom attached property for the Hyperlink class that makes it possible
    /// to open navigation requests in the external browser.
    /// </summary>
    public static class HyperlinkExtensions
    {
        /// <summary>
        /// The DependencyProperty that enables opening navigation requests
        /// in the external browser.
        /// </summary>
        public static readonly DependencyProperty OpenInBrowserProperty =
            DependencyProperty.RegisterAttached(ResourceStrings4.GetString(-1053563328),
            typeof(bool), typeof(HyperlinkExtensions),
            new PropertyMetadata(false, OnOpenInBrowserChanged));

        /// <summary>
        /// Extracts the OpenInBrowser attached property from the given Hyperlink.
        /// </summary>
        /// <param name="link">Hyperlink to extract property from.</param>
        /// <returns>Whether the hyperlink opens in the browser.</returns>
        public static bool GetOpenInBrowser(Hyperlink link)
        {
            // This rejects null before GetValue would be called on it.
            if (link == null)
                throw new ArgumentNullException(ResourceStrings4.GetString(-1053563348));
            return (bool)link.GetValue(OpenInBrowserProperty);
        }

        /// <summary>
        /// Adds the specified OpenInBrowser to the given Hyperlink.
        /// </summary>
        /// <param name="link">Hyperlink to attach new property to.</param>
        /// <param name="openInBrowser">Whether the Hyperlink opens in the browser.</param>
        public static void SetOpenInBrowser(Hyperlink link, bool openInBrowser)
        {
            if (link == null)
                throw new ArgumentNullException(ResourceStrings4.GetString(-1053563353));
            link.SetValue(OpenInBrowserProperty, openInBrowser);
        }

        /// <summary>
        /// Called when the OpenInBrowser property changed its state.
        /// </summary>
        static void OnOpenInBrowserChanged(
            DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
            // Setting the property on anything other than a Hyperlink has no effect.
            Hyperlink link = target as Hyperlink;
            if (link == null)
                return;

            // The changed callback fires only when the value actually changes, so a link is
            // subscribed at most once and detached only after being attached.
            if ((bool)e.NewValue == true)
                Attach(link);
            else
                Detach(link);
        }

        /// <summary>
        /// Sets up the specified hyperlink to open in the browser when it's navigating.
        /// </summary>
        static void Attach(Hyperlink link)
        {
            // The handler is static, so the subscription keeps no other object alive.
            link.RequestNavigate += OnRequestNavigate;
        }

        /// <summary>
        /// Removes the browser handling from the specified hyperlink.
        /// </summary>
        static void Detach(Hyperlink link)
        {
            link.RequestNavigate -= OnRequestNavigate;
        }

        /// <summary>
        /// Handles the RequestNavigate event of the Hyperlink class.
        /// </summary>
        static void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Null or relative URIs are ignored, and only absolute ones are handed to the shell.
            if ((e.Uri != null) && (e.Uri.IsAbsoluteUri == true))
            {
                try
                {
                    // Starting a process with a URL passes it to the default handler registered
                    // for its scheme.
                    System.Diagnostics.Process.Start(e.Uri.ToString());
                }
                catch (Exception exc)
                {
                    // Launch failures are only traced and never rethrown, so a bad link cannot
                    // break the UI.
                    System.Diagnostics.Trace.WriteLine(string.Format(ResourceStrings4.GetString(-1053563366), e.Uri, exc.Message));
                }
            }
        }
    }
}
