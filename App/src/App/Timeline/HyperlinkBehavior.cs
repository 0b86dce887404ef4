/*
 * Attached boolean property that, when set to true on a Hyperlink, makes its navigation requests
 * pass the target URI to Process.Start, and detaches that behaviour when set back to false. The
 * change callback subscribes or unsubscribes one shared static handler, so the property value
 * alone decides whether a link is opened this way.
 */
namespace App.Timeline
{
    using System.Windows;
    using System.Windows.Documents;

    using dorvoVio;

    public static class HyperlinkBehavior
    {
        /// <summary>
        /// The default is false, so links do nothing extra until the property is set. The callback
        /// runs only when the value actually changes, so setting true twice does not subscribe the
        /// handler twice.
        /// </summary>
        public static readonly DependencyProperty OpenInBrowserProperty =
            DependencyProperty.RegisterAttached(
            MyResourceProvider.OpenInBrowserStr,
                typeof(bool),
                typeof(HyperlinkBehavior),
                new PropertyMetadata(false, new PropertyChangedCallback(RegisterOpenLink)));
        public static bool GetOpenInBrowser(Hyperlink link)
        {
            if (link != null) return (bool)link.GetValue(OpenInBrowserProperty);
            else throw new System.ArgumentNullException(MyResourceProvider.OpenInBrowserStr);
        }
        public static void SetOpenInBrowser(Hyperlink link, bool value)
        {
            if (link != null) link.SetValue(OpenInBrowserProperty, value);
            else throw new System.ArgumentNullException(MyResourceProvider.OpenInBrowserStr1);
        }
        private static void RegisterOpenLink(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var link = sender as Hyperlink;
            // Targets that are not a Hyperlink are ignored silently.
            if (link == null) return;
            if ((bool)args.NewValue)
                RegisterLinkEvents(link);
            else
                UnRegisterLinkEvents(link);
        }
        private static void RegisterLinkEvents(Hyperlink link)
        {
            link.RequestNavigate += OpenAnyLink;
        }
        private static void UnRegisterLinkEvents(Hyperlink link)
        {
            link.RequestNavigate -= OpenAnyLink;
        }
        private static void OpenAnyLink(object sender, System.Windows.Navigation.RequestNavigateEventArgs args)
        {
            // Only absolute URIs are started. Relative or null ones fall through and nothing
            // happens.
            if (args.Uri != null && args.Uri.IsAbsoluteUri)
            {
                try
                {
                    System.Diagnostics.Process.Start(args.Uri.ToString());

                }
                catch (System.Exception Ex)
                {
                    // Any failure to start is written to Trace instead of propagating, so the
                    // navigation handler does not throw.
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(MyResourceProvider.CouldNotOpenThePage0Message1, args.Uri, Ex.Message));
                }
            }
        }
    }
}
